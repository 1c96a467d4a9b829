using System;
using UnityEngine;
using UnityEngine.UI;

namespace FenmeLin.UI {
	/// <summary>
	/// A HUD button its host script listens to through OnClick. The toggle is only a look: the
	/// button's Image is tinted pressedColor while toggled on.
	/// </summary>
	public class UiCustomButton : MonoBehaviour {
		public Color pressedColor = Color.gray;

		public event Action OnClick;

		private Image _image;
		private Color _normalColor;

		void Awake() {
			_image = GetComponent<Image>();
			if (_image) _normalColor = _image.color;
		}

		// Called by the pointer click on the button.
		public void Click() {
			if (OnClick != null) OnClick();
		}

		public void SetToggle(bool on) {
			if (_image) _image.color = on ? pressedColor : _normalColor;
		}
	}
}
