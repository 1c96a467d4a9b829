// Stand-in for the Unity engine's audio: clips and sources. Nothing is heard. A source plays its
// clip from Play until Stop, or until the clip's length has passed when not looping (audio time
// runs unscaled, as in Unity); a one-shot plays for its clip's length. Disabling a source stops it.
namespace UnityEngine {
	public class AudioClip : Object {
		float _length;
		AudioClip() { }
		public float length { get { return _length; } }
		/// <summary>A silent clip of lengthSamples samples at frequency per second.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, _length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
		}
	}

	public class AudioSource : Behaviour {
		float _volume = 1, played, oneShotLeft;
		bool playing;

		public AudioClip clip;
		public bool loop;
		public float volume {
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}
		public bool isPlaying { get { return isActiveAndEnabled && (playing || oneShotLeft > 0); } }

		bool Playable() {
			if (isActiveAndEnabled) return true;
			Debug.LogWarning("Can not play a disabled audio source");
			return false;
		}
		public void Play() {
			if (clip == null || !Playable()) return;
			playing = true;
			played = 0;
		}
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) {
			if (clip == null || !Playable()) return;
			oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
		}
		public void Stop() {
			playing = false;
			oneShotLeft = 0;
		}

		void OnDisable() { Stop(); }
		internal override Component Copy() {
			var a = (AudioSource)base.Copy();
			a.Stop();
			return a;
		}

		internal override void EngineUpdate() {
			float dt = Time.unscaledDeltaTime;
			oneShotLeft -= dt;
			if (!playing || loop) return;
			played += dt;
			if (clip == null || played >= clip.length) playing = false;
		}
	}
}
