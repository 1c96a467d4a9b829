using UnityEngine;

/// <summary>
/// A shader look over an object and its children. While the component is enabled and an effect
/// is set, every renderer below shows a copy of its material with the effect's shader and colours;
/// disabling the component or setting None puts the original materials back. Heat vision turns
/// these components on and off.
/// </summary>
public class ObjectShaderFX : MonoBehaviour {
	public enum EffectHandler { None, SilhouetteDiffuse }

	public Color mainColor = Color.white;
	public Color outlineColor = Color.black;
	public float outlineWidth = 0.006f;

	private EffectHandler _effect;
	private Renderer[] _renderers;
	private Material[] _originals;

	public EffectHandler effect {
		get { return _effect; }
		set {
			_effect = value;
			Apply();
		}
	}

	void OnEnable() {
		Apply();
	}

	void OnDisable() {
		Restore();
	}

	private void Apply() {
		Restore();
		if (_effect == EffectHandler.None || !isActiveAndEnabled) return;
		Shader shader = Shader.Find("Outlined/Silhouetted Diffuse");
		_renderers = GetComponentsInChildren<Renderer>();
		_originals = new Material[_renderers.Length];
		for (int i = 0; i < _renderers.Length; i++) {
			Material org = _originals[i] = _renderers[i].sharedMaterial;
			Material fx = org != null ? new Material(org) : new Material(shader);
			fx.shader = shader;
			fx.color = mainColor;
			fx.SetColor("_OutlineColor", outlineColor);
			fx.SetFloat("_Outline", outlineWidth);
			_renderers[i].material = fx;
		}
	}

	private void Restore() {
		if (_renderers == null) return;
		for (int i = 0; i < _renderers.Length; i++) {
			if (_renderers[i]) _renderers[i].sharedMaterial = _originals[i];
		}
		_renderers = null;
	}
}
