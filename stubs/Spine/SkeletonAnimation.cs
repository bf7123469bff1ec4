// Stand-in for the Spine runtime (Spine.Unity): the SkeletonAnimation component and its animation state.
// Nothing is drawn and, with no skeleton data, an animation has no length: the state records which
// animation each track plays, and a queued one follows once its delay has passed, so a screen or a test
// can read the current animation.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		readonly AnimationState _state = new AnimationState();

		public AnimationState state { get { return _state; } }

		void Update() { _state.Update(Time.deltaTime); }
	}
}

namespace Spine
{
	public class TrackEntry
	{
		public string animationName;
		public bool loop;
		public float delay;
	}

	public class AnimationState
	{
		/// <summary>Per track: the current entry first, then the queued ones.</summary>
		readonly Dictionary<int, List<TrackEntry>> _tracks = new Dictionary<int, List<TrackEntry>>();
		readonly Dictionary<int, float> _times = new Dictionary<int, float>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry { animationName = animationName, loop = loop };
			_tracks[trackIndex] = new List<TrackEntry> { entry };
			_times[trackIndex] = 0f;
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			if (!_tracks.ContainsKey(trackIndex)) return SetAnimation(trackIndex, animationName, loop);
			TrackEntry entry = new TrackEntry { animationName = animationName, loop = loop, delay = delay };
			_tracks[trackIndex].Add(entry);
			return entry;
		}

		public void ClearTracks() { _tracks.Clear(); _times.Clear(); }

		/// <summary>The entry the track plays now, or null.</summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			List<TrackEntry> track;
			return _tracks.TryGetValue(trackIndex, out track) ? track[0] : null;
		}

		internal void Update(float delta)
		{
			foreach (int index in new List<int>(_tracks.Keys))
			{
				List<TrackEntry> track = _tracks[index];
				_times[index] += delta;
				if (track.Count > 1 && _times[index] >= track[1].delay)
				{
					track.RemoveAt(0);
					_times[index] = 0f;
				}
			}
		}
	}
}
