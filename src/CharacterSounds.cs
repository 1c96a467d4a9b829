using UnityEngine;

/// <summary>
/// The sounds of a character. Also works when added at run time: the AudioSource is taken from
/// the object, or added, when a sound plays.
/// </summary>
public class CharacterSounds : MonoBehaviour {
	public AudioClip audioDie;

	public void PlayDieSound() {
		if (audioDie == null) return;
		AudioSource source = GetComponent<AudioSource>();
		if (source == null) source = gameObject.AddComponent<AudioSource>();
		source.PlayOneShot(audioDie);
	}
}
