// Stand-in for the game engine (UnityEngine): audio. Nothing is heard: an AudioSource keeps its clip,
// volume, loop and mute as the engine's does, and records what it plays (isPlaying and a log line).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool mute;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			if (clip == null) return;
			isPlaying = true;
			Debug.Log("AudioSource; Play; " + clip.name + (mute ? " (muted)" : string.Empty));
		}

		public void Stop() { isPlaying = false; }
	}
}
