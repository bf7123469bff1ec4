/*
 * Base for move-scoring plans: beforeMove either fixes a value early through EarlyValue or leaves
 * it unset, and moveValue then returns that early value or calls getMoveValue, so beforeMove must
 * run before each moveValue call.
 */
using UnityEngine;

public abstract class Plan 
{

	private double earlyValue;

	private bool valueIsAlreadySet;
	
	protected internal AIStrategoBoard board;


	protected Plan() {
	}

	protected internal double EarlyValue {
		set {
			earlyValue = value;
			valueIsAlreadySet = true;
		}
	}

	public void beforeMove(Move m) {
		valueIsAlreadySet = false;
		if (!Active) {
			EarlyValue = 0;
		} else {
			doBeforeMove(m);
		}
	}

	public virtual void Prepare() {
	}
	
	protected internal virtual void doBeforeMove(Move m) {
	}

	public double moveValue(Move m) {
		if (valueIsAlreadySet) {
			return earlyValue;
		} else {
			return getMoveValue(m);
		}
	}

	protected internal virtual double getMoveValue(Move m) {
		return 0;
	}
	public virtual void recalc() {
	}
	public virtual bool Active {
		get {
			return true;
		}
	}
}
