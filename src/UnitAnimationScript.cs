using System.Collections;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Plays a unit's animations through its SkeletonAnimation (on it or a child, a pooled unit's too): idle, highlighted while
/// selected, a glow pulse, its appearance, and in the attack animation its part of the battle.
/// </summary>
public class UnitAnimationScript : MonoBehaviour
{
	private Spine.AnimationState State
	{
		get
		{
			return GetComponentInChildren<SkeletonAnimation>(true).state;
		}
	}

	/// <summary>
	/// Back to the rest pose, with nothing playing or waiting to play, so a pooled unit starts clean.
	/// </summary>
	public void SetToSetupPose()
	{
		StopAllCoroutines();
		State.ClearTracks();
	}

	public void SetToIdle()
	{
		State.SetAnimation(0, "idle", true);
	}

	public void HighlightPice()
	{
		State.SetAnimation(0, "highlight", true);
	}

	public void ShowGlowPulse()
	{
		State.SetAnimation(0, "glow", true);
	}

	public void AppearAnimation(float delay)
	{
		StartCoroutine(Appear(delay));
	}

	/// <summary>
	/// result: 0 neither side wins, 1 the initiator wins, 2 the other side wins. A bomb or a flag does
	/// not fight; a unit that loses against a bomb explodes.
	/// </summary>
	public void SetAnimation(int result, bool initiator, int myRank, int enemyRank)
	{
		bool won = (result == 1 && initiator) || (result == 2 && !initiator);
		string fight = myRank == StrategoPiece.BOMB || myRank == StrategoPiece.FLAG ? "idle" : (initiator ? "attack" : "defend");
		string end = won ? "win" : (enemyRank == StrategoPiece.BOMB ? "explode" : "die");
		State.SetAnimation(0, fight, false);
		State.AddAnimation(0, end, false, 0f);
	}

	private IEnumerator Appear(float delay)
	{
		yield return new WaitForSeconds(delay);
		State.SetAnimation(0, "appear", false);
		State.AddAnimation(0, "idle", true, 0f);
	}
}
