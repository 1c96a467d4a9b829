/*
 * Keeps one menu music player alive across scene loads. The first instance registers itself in a
 * static field and survives, later copies destroy themselves, and playback starts 0.7 seconds
 * after the first instance starts.
 */
using System.Collections;
using UnityEngine;

public class MenuMusicManager : MonoBehaviour {
	AudioSource _as;

	static MenuMusicManager theOne;

	// Use this for initialization
	void Start () {
        if (theOne == null) {
			theOne = this;
			DontDestroyOnLoad (this.gameObject);

			_as = GetComponent<AudioSource> ();

            StartCoroutine(_startMusic());
        }
        else {
			Destroy (gameObject);
		}
	}

    /// <summary>
    /// The smooth path fades the volume by 0.5 per second, so full volume 1.0 takes about two
    /// seconds before the object is destroyed. Both paths clear theOne so that a later instance can
    /// take over.
    /// </summary>
    public void DestoyMusic(bool smooth = true) {
        if (smooth) {
            StartCoroutine(_stopMusicSmooth());
        } else {
            Destroy(this.gameObject);
            theOne = null;
        }
    }

    IEnumerator _startMusic() {
        yield return new WaitForSeconds(0.7f);
        _as.Play();
    }

    IEnumerator _stopMusicSmooth() {
        AudioSource audioS = _as;

        if (audioS != null) {
            while (audioS.volume > 0) {
                audioS.volume -= 0.5f * Time.deltaTime;

                if (audioS.volume <= 0) {
                    audioS.volume = 0;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        Destroy(this.gameObject);

        theOne = null;
    }
}
