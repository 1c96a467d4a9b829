// Stand-in for the Unity engine's rendering: lights, ambient settings, renderers with their
// materials and shaders, and gizmos. Nothing is drawn: the components and assets keep what the
// game writes, so the host can read it back.
using System.Collections.Generic;

namespace UnityEngine {
	public class Light : Behaviour {
		public float intensity = 1;
		public Color color = Color.white;
	}

	public static class RenderSettings {
		public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f);
		public static float ambientIntensity = 1;
	}

	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		Shader() { }
		/// <summary>The shader of that name (every name exists: there are no shader files).</summary>
		public static Shader Find(string name) {
			lock (shaders) {
				if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public class Material : Object {
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			properties = new Dictionary<string, object>(source.properties);
		}

		/// <summary>The "_Color" property, white until set.</summary>
		public Color color {
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
		public void SetFloat(string name, float value) { properties[name] = value; }
	}

	public class Renderer : Component {
		Material _material;
		bool own;

		public bool enabled = true;
		public Material sharedMaterial {
			get { return _material; }
			set { _material = value; own = false; }
		}
		/// <summary>This renderer's own material: as in Unity, reading it first copies a shared one.</summary>
		public Material material {
			get {
				if (_material != null && !own) {
					_material = new Material(_material) { name = _material.name + " (Instance)" };
					own = true;
				}
				return _material;
			}
			set { _material = value; own = true; }
		}
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
