using UnityEngine;
using System.Collections;
using Rewired;

public class UiPlayerStats : MonoBehaviour 
{
    public UnityEngine.UI.Image stealthBar;
    public UnityEngine.UI.Text txtStealth;
    public UnityEngine.UI.Text txtVisible;

    public Color colorVisible;
    public Color colorVisibleHigh;

    private GameManager _gm;

	// Use this for initialization
	void Start () 
    {
        _gm = GameManager.instance;
        StartCoroutine(FlashingStuff());
	}

    private bool flashOn;
    IEnumerator FlashingStuff()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (flashOn)
            {
                // When flashOn is set, the text toggles every 0.5 s; otherwise it is forced
                // visible.
                txtVisible.gameObject.SetActive(!txtVisible.gameObject.activeSelf);
            }
            else
            {
                txtVisible.gameObject.SetActive(true);
            }
        }
    }


	// Update is called once per frame
	void Update () 
    {
        CharacterControl player = _gm.GetCurrentPlayer();

        /*
        As vis level is not a linear scale, it's affecting the UI when moving in and out - to smooth it apear more linear
        the percent filled will diff based on the current level.
        */

        float percentFilled = player.visibilityModifier + 0.33f;
        // Example: visibility 0.5 gives 0.83 minus 0.165, 0.665; visibility 0 stays 0.33; 1 and
        // above clamp to full.
        if (percentFilled > 0.33f) percentFilled -= 0.165f;
        if (percentFilled > 1.0f) percentFilled = 1;

        stealthBar.fillAmount = percentFilled;
        stealthBar.color = Color.gray;

        // Only full fill, visibility 0.835 or more, uses the high colour and flashing.
        if (percentFilled >= 1.0f)
        {
            stealthBar.color = colorVisibleHigh;
            flashOn = true;
            //enable flashing
        }
        else if (percentFilled > 0.33f)
        {
            // vsible green
            stealthBar.color = colorVisible;
            flashOn = false;
        }
        else
        {
            
            //grey - not really visible...
            flashOn = false;
        }

        // Visibility of zero or less overrides flashing and marks the player hidden.
        if (player.visibilityModifier <= 0)
        {
            //Secret green, invisible
            txtStealth.color = Color.green;
            txtVisible.color = Color.grey;
            flashOn = false;
        }
        else
        {
            //nope - visible
            txtStealth.color = Color.grey;
            txtVisible.color = Color.green;
        }
         
	}
}
