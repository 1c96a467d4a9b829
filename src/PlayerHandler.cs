/*
 * Each frame derives the player's secondary visibility from the primary one. When a takedown is
 * pending and InitScenePersistence.kungFu is above zero, it prepares the takedown once: the next
 * animation and kill delay in rotation, the takedown sound as the victim's death audio, and the
 * victim's takeDownFar child as marker. takeDownIssued latches that setup until the takedown is
 * neither pending nor in progress.
 */
using UnityEngine;
using System.Collections;
using FenmeLin.MultiTag;
using System.Collections.Generic;

public class PlayerHandler : MonoBehaviour 
{
	public AnimationClip[] animKungFu;
	public float[] animKillDelay;
	public AudioClip takeDownAudio;
	
	private int animIndex = 0;
	private CharacterControl _player;

	private bool takeDownIssued = false;

	// Use this for initialization
    IEnumerator Start() 
    {
        _player = GetComponent<CharacterControl>();
        yield return new WaitForEndOfFrame();

	}

	void SetKungFuAnim()
	{
		// animKillDelay uses the same index, so it needs at least as many entries as animKungFu;
		// with three clips the index runs 0, 1, 2, 0.
		_player.takeDownVictimDieDelay = animKillDelay[animIndex];

		_player.OverrideAnimation("take-down", animKungFu[animIndex]);

		animIndex++;

		if (animIndex >= animKungFu.Length)
		{
			animIndex = 0;
		}
	}

	// Update is called once per frame
	void Update () 
	{
        
        float vis = _player.visibilityModifier;
        float invVis = 1.0f - vis;
        // Every frame the secondary visibility is set to 1 minus the primary, which stays as is.
        _player.SetVisibilityModifier(invVis, true);

		if (_player.IsTakeDownPending())
		{
			if (InitScenePersistence.kungFu > 0 && !takeDownIssued)
			{
				SetKungFuAnim();

				CharacterControl victim = _player.GetTakeDownTarget();
				if (victim)
				{
					//Set death for victim
					CharacterSounds soundComponent = victim.GetComponent<CharacterSounds>();
					if (soundComponent == null)
					{
						// A victim without CharacterSounds gets one, so the death audio can always
						// be assigned.
						soundComponent = victim.gameObject.AddComponent<CharacterSounds>();
					}
					
					soundComponent.audioDie = takeDownAudio;

					Transform effectTransform = victim.transform.FindChild("takeDownFar");
					_player.takeDownVictimMarker = effectTransform;



				}

				takeDownIssued = true;
			}

		}
		else if (takeDownIssued && !_player.IsTakingDown(false))
		{
			takeDownIssued = false;
		}
	}
}
