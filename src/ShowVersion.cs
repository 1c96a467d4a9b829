/*
 * Writes the app version into this object's UI Text on start.
 */
using UnityEngine;

public class ShowVersion : MonoBehaviour {
    void Start() {
        GetComponent<UnityEngine.UI.Text>().text = "VERSION: " + LordaRel.CxApi.Settings.GetAppVersion();
    }
}
