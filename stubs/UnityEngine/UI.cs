// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems) and the assets
// it shows: plain components that keep what the game writes, drawing nothing.
using UnityEngine.EventSystems;

namespace UnityEngine {
	public class ScriptableObject : Object { }
	public class Sprite : Object { }
	public class RectTransform : Transform { }
}

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
	}
	public class Text : Graphic {
		public string text = "";
	}
	public class Image : Graphic {
		public Sprite sprite;
		public float fillAmount = 1;
	}
}

namespace UnityEngine.EventSystems {
	/// <summary>Whether the pointer is over UI is fed by the host through Engine.PointerOverUI.</summary>
	public class EventSystem : Behaviour {
		public static EventSystem current { get { return Object.FindObjectOfType<EventSystem>(); } }
		public bool IsPointerOverGameObject(int pointerId = -1) { return Input.overUI; }
	}
}
