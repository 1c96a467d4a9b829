/*
 * Builds a hidden minimap layer at startup and shows it by switching to a dedicated map camera.
 * Awake gathers every MiniMapSceneItem under a new root: static scenery is cloned onto layer 9
 * with a shared material, and other items are moved there directly. ShowMap toggles the root and
 * switches cameras through CameraManager. While zooming in, it lends the map's culling mask to the
 * transition camera until ResetTransitionCam restores the saved mask.
 */
using UnityEngine;
using System.Collections;
using FenmeLin.MultiTag;
using System.Collections.Generic;

public class MiniMapManager : MonoBehaviour 
{
    const float ZOOMSPEED = 0.5f;

	public Camera mapCamera;

    private bool _isShowing;
    private CameraManager _camManager;

    private GameObject _rootContent;
    private Coroutine _resetTransCam;
    private int _cullMaskOrig;

    public Material defaultItemMaterial;

    void Awake()
    {
        _camManager = FindObjectOfType<CameraManager>();

        //Create root object and add all minimap items
        _rootContent = new GameObject();
        _rootContent.transform.parent = this.transform;
        _rootContent.name = "[root-items]";

        InitMiniMapItems();
    }

    void Update() 
    {
	}

    void InitMiniMapItems()
    {
        MiniMapSceneItem[] items = FindObjectsOfType<MiniMapSceneItem>();
        foreach (MiniMapSceneItem item in items)
        {
            if (item.staticScenery)
            {
                MiniMapSceneItem clone;
                clone = Instantiate(item);

                clone.gameObject.layer = 9;
                clone.transform.parent = _rootContent.transform;
            
                if (clone.GetComponent<Renderer>())
                {
                    clone.GetComponent<Renderer>().material = defaultItemMaterial;
                }
            }
            else
            {
                item.transform.parent = _rootContent.transform;
            }

            // For static scenery this deactivates the scene original; its clone was made earlier
            // and stays active.
            if (item.startDisabled)
            {
                item.gameObject.SetActive(false);
            }
        }

        // The whole minimap stays hidden until ShowMap(true).
        _rootContent.SetActive(false);
    }

    public void ShowMap(bool showOn)
    {
        // Calls that repeat the current state do nothing.
        if (showOn != _isShowing)
        {
            _isShowing = showOn;
            _rootContent.SetActive(_isShowing);

            if (_isShowing)
            {
                // The original mask is saved only when no reset is pending; otherwise the camera
                // still holds the map mask, and saving that would leave the map mask in place for
                // good.
                Camera transCam = _camManager.GetTransitionCamera();
                // The transition camera borrows the map culling mask during the zoom and gets its
                // own back after ZOOMSPEED seconds, also when shown again before then.
                if (_resetTransCam != null) StopCoroutine(_resetTransCam);
                else _cullMaskOrig = transCam.cullingMask;
                transCam.cullingMask = mapCamera.cullingMask;

                _camManager.SwitchToCam(mapCamera, ZOOMSPEED);

                _resetTransCam = StartCoroutine(ResetTransitionCam(_cullMaskOrig, ZOOMSPEED));
            }
            else
            {
                _camManager.SwitchToPrevCam(0f, false);
            }
        }
    }

    IEnumerator ResetTransitionCam(int cmask, float delay)
    {
        yield return new WaitForSeconds(delay);

        Camera transCam = _camManager.GetTransitionCamera();
        transCam.cullingMask = cmask;
        // Clearing the handle tells ShowMap that the next zoom must save the mask again.
        _resetTransCam = null;
    }

    public bool IsShowing()
    {
        return _isShowing;
    }
}
