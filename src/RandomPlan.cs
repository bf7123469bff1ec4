/*
 * Adds random noise to each move: a uniform value from 0 to 1 divided by divider.
 */
using UnityEngine;

public class RandomPlan : Plan
{
	private double divider;

	public RandomPlan(AIStrategoBoard b, double divider)
	{
		this.divider = divider;
	}

	protected internal override void doBeforeMove(Move m)
	{
	}

	protected internal override double getMoveValue(Move m)
	{
		return Random.Range(0f, 1f) / divider;
	}
}
