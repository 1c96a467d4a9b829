// Stand-in for Camera Filter Pack's night vision camera effect. NightVision only switches it on and
// off (Behaviour.enabled); no image is filtered.
using UnityEngine;

public class CameraFilterPack_NightVisionFX : MonoBehaviour {}
