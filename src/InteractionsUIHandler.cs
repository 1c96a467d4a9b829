/*
 * Fills a fixed row of button GameObjects in order with interaction entries, cancel-interaction
 * entries or a plain cancel entry, and shows each one with a delayed grow-in animation. The three
 * Add methods share addHere, the next free slot, and ClearUI hides every button and sets it back
 * to zero, so a new set is built by clearing first and then adding. The show delay is half of the
 * InputManager double-tap time, which Start reads once. Update shows the stop button only while it
 * reports active and the game is neither paused nor over.
 */
using UnityEngine;
using System.Collections;

public class InteractionsUIHandler : MonoBehaviour {
	public GameObject[] interactionsUI;
	public StopDragButton stopInteractionUI;

	ObjectInteraction[] interactions;
	/// <summary>
	/// Next free slot index, shared by interactionsUI and interactions; adds past the last button
	/// are dropped.
	/// </summary>
	int addHere=0;
	private int activeCount=0;

	float waitShowUI=0;

	void Start()
	{
		ClearUI();
		InputManager im = FindObjectOfType<InputManager>();
		waitShowUI = im.doubleTapTime;
	}

	void Update()
	{
		if(stopInteractionUI)
		{
			// Hidden first on every frame, so the button stays visible only on frames where all
			// the checks below pass.
			stopInteractionUI.gameObject.SetActive(false);
			if(stopInteractionUI.CheckForActive())
			{
				if(!GameManager.instance.IsPaused() && !GameManager.instance.IsGameOver())
				{
					stopInteractionUI.gameObject.SetActive(true);
				}
			}
		}
	}

	public void DoDefaultInteraction()
	{
		if(interactions!=null)
		{
			// Only slot 0 can be triggered this way, and only if its interaction allows default
			// activation.
			if(interactions.Length>0 && interactions[0].allowDefaultActivation)
			{
				interactionsUI[0].SendMessage("DoInteraction");
			}
		}
	}

	/// <summary>
	/// Waits half the double-tap time, then grows the scale from 0 by 0.2 per step, one step every
	/// fifth of that wait; e.g. doubleTapTime 0.4 gives a 0.2 s pause, then steps 0.04 s apart. The
	/// clamp keeps float rounding from leaving the scale above one.
	/// </summary>
	IEnumerator ShowButtonDelayed(GameObject uiObject)
	{
		yield return new WaitForSeconds(waitShowUI*0.5f);
		float time = waitShowUI*0.5f*0.2f;
		uiObject.transform.localScale = Vector3.zero;
		Vector3 size = Vector3.zero;
		while(size.x<1)
		{
			size += new Vector3(0.2f,0.2f,0.2f);
			if(size.z>1)
			{
				size = Vector3.one;
			}
			uiObject.transform.localScale = size;
			yield return new WaitForSeconds(time);
		}
	}

	public void AddInteractionItem(ObjectInteraction oi, GameObject source, Vector3 pos)
	{
		if(interactions==null)
		{
			// Created lazily with the same length as the buttons so both arrays share slot
			// indices.
			interactions = new ObjectInteraction[interactionsUI.Length];
		}
		if(addHere>=interactions.Length)
		{
			return;
		}
		InteractionButtonUI ibUI = interactionsUI[addHere].GetComponent<InteractionButtonUI>();
		if(ibUI)
		{
			ibUI.SetInteraction(oi, source, pos);
		}

		// Scale is zeroed before activation so the button stays invisible during the coroutine's
		// initial wait.
		interactionsUI[addHere].transform.localScale = Vector3.zero;
		interactionsUI[addHere].SetActive(true);
		StartCoroutine(ShowButtonDelayed(interactionsUI[addHere]));
		interactions[addHere] = oi;
		addHere++;
	}

	public void AddInteractionCancel(ObjectInteraction oi)
	{
		if(interactions==null)
		{
			interactions = new ObjectInteraction[interactionsUI.Length];
		}
		if(addHere>=interactions.Length)
		{
			return;
		}
		InteractionButtonUI ibUI = interactionsUI[addHere].GetComponent<InteractionButtonUI>();
		if(ibUI)
		{
			ibUI.SetCancelInteraction(oi);
		}
		interactionsUI[addHere].transform.localScale = Vector3.zero;
		interactionsUI[addHere].SetActive(true);
		StartCoroutine(ShowButtonDelayed(interactionsUI[addHere]));
		interactions[addHere] = oi;
		addHere++;
	}

	/// <summary>
	/// interactions is only created by the other Add methods, so one of them must run before this;
	/// the interactions entry for this slot is left as it was.
	/// </summary>
	public void AddCancelUI()
	{
		if(addHere>=interactions.Length)
		{
			return;
		}
		InteractionButtonUI ibUI = interactionsUI[addHere].GetComponent<InteractionButtonUI>();
		if(ibUI)
		{
			ibUI.SetCancelUI();
		}
		interactionsUI[addHere].transform.localScale = Vector3.zero;
		interactionsUI[addHere].SetActive(true);
		StartCoroutine(ShowButtonDelayed(interactionsUI[addHere]));
		addHere++;
	}

	public void ClearUI()
	{
		foreach(GameObject ui in interactionsUI)
		{
			ui.SetActive(false);
		}
		addHere = 0;
		activeCount=0;
		// Clearing also tells the InputManager, by message, to drop its current selection.
		FindObjectOfType<InputManager>().SendMessage("_ClearSelection");
	}
}
