// Stand-in for the Unity engine's Camera and Screen: a plain perspective projection (vertical
// field of view, screen pixels from the bottom left) that draws nothing.
using System;

namespace UnityEngine {
	public static class Screen {
		public static int width = 1280, height = 720;
	}

	public class Camera : Behaviour {
		public int cullingMask = -1;
		public float fieldOfView = 60, nearClipPlane = 0.3f;

		/// <summary>The first active, enabled camera tagged "MainCamera".</summary>
		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>The ray from the near plane through a screen pixel.</summary>
		public Ray ScreenPointToRay(Vector3 p) {
			var local = new Vector3((2 * p.x / Screen.width - 1) * TanHalf * Aspect, (2 * p.y / Screen.height - 1) * TanHalf, 1);
			return new Ray(transform.position + transform.rotation * (local * nearClipPlane), transform.rotation * local);
		}

		/// <summary>The pixel a world point shows at; z is its depth in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((l.x / (l.z * TanHalf * Aspect) + 1) * 0.5f * Screen.width, (l.y / (l.z * TanHalf) + 1) * 0.5f * Screen.height, l.z);
		}
	}
}
