// Stand-in for the Unity engine's Mecanim animation: Animator, controllers (the editor asset, the
// override controller) and clips. No pose is computed and no transition runs by itself: an
// Animator keeps its parameters and, per layer, the state last started by Play/CrossFade (at
// once, no blend) with its normalized time, advanced each frame by Time.deltaTime * speed / the
// length of the state's clip (1 s without one). The host builds a controller in code
// (AnimatorController: layers, parameters with defaults, states with their clips); a parameter
// set without being declared is kept too. As in Unity 5, the animator is rebound (states and
// parameters back to their defaults) when it is enabled, when its controller is assigned and when
// a clip of its override controller changes. GetBoneTransform finds the descendant named like the
// bone ("Head", "RightHand", ...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	// Unity's numbering; only the bones the game asks for.
	public enum HumanBodyBones {
		Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5,
		RightFoot = 6, Spine = 7, Head = 10, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15,
		RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4 }

	public class AnimatorControllerParameter {
		public string name = "";
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		internal object Default {
			get {
				switch (type) {
				case AnimatorControllerParameterType.Float: return defaultFloat;
				case AnimatorControllerParameterType.Int: return defaultInt;
				default: return defaultBool;
				}
			}
		}
	}

	public class AnimationClip : Object {
		float _length;
		public AnimationClip() { }
		/// <summary>Stand-in: a clip of that name lasting length seconds (Unity derives it from the curves).</summary>
		public AnimationClip(string name, float length) {
			this.name = name;
			_length = length;
		}
		public float length { get { return _length; } }
	}

	/// <summary>A controller asset: layers, parameters and states, read by the Animator.</summary>
	public abstract class RuntimeAnimatorController : Object {
		internal sealed class State {
			public string name;
			public int layer;
			public AnimationClip clip;
		}
		// Animators using this controller, rebound when it changes.
		internal readonly List<Animator> users = new List<Animator>();

		internal RuntimeAnimatorController() { }
		internal abstract bool Valid { get; }
		internal abstract IList<string> Layers { get; }
		internal abstract IList<AnimatorControllerParameter> Parameters { get; }
		internal abstract IList<State> States { get; }
		internal virtual AnimationClip ClipOf(State s) { return s.clip; }

		internal void Changed() {
			users.RemoveAll(a => !a);
			foreach (Animator a in users.ToArray()) if (a.runtimeAnimatorController == this) a.Rebind();
		}
		internal State FindState(int layer, string name) {
			foreach (State s in States) if (s.layer == layer && s.name == name) return s;
			return null;
		}
	}

	/// <summary>
	/// Stand-in for the editor's controller asset, built by the host in code. Layer 0 is "Base
	/// Layer"; the first state added to a layer is its default state.
	/// </summary>
	public class AnimatorController : RuntimeAnimatorController {
		readonly List<string> layers = new List<string> { "Base Layer" };
		readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
		readonly List<State> states = new List<State>();

		public AnimatorController() { }
		public AnimatorController(string name) { this.name = name; }

		/// <summary>Declares a parameter; its default can be set on the returned object.</summary>
		public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type) {
			var p = new AnimatorControllerParameter { name = name, type = type };
			parameters.RemoveAll(x => x.name == name);
			parameters.Add(p);
			Changed();
			return p;
		}
		/// <summary>Adds a state playing clip (its length is the state's); an override controller replaces the clip by its name.</summary>
		public void AddState(string name, AnimationClip clip = null, int layer = 0) {
			if (layer < 0 || layer >= layers.Count) throw new ArgumentOutOfRangeException(nameof(layer));
			states.RemoveAll(s => s.layer == layer && s.name == name);
			states.Add(new State { name = name, layer = layer, clip = clip });
			Animator.Register(layers[layer], name);
			Changed();
		}

		internal override bool Valid { get { return true; } }
		internal override IList<string> Layers { get { return layers; } }
		internal override IList<AnimatorControllerParameter> Parameters { get { return parameters; } }
		internal override IList<State> States { get { return states; } }
	}

	/// <summary>Wraps a controller, replacing its clips by their original names.</summary>
	public class AnimatorOverrideController : RuntimeAnimatorController {
		static readonly State[] noStates = new State[0];
		RuntimeAnimatorController _base;
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return _base; }
			set {
				_base = value;
				Changed();
			}
		}

		/// <summary>The clip played in place of the original clip of that name (the original when none).</summary>
		public AnimationClip this[string name] {
			get {
				if (overrides.TryGetValue(name, out AnimationClip c)) return c;
				foreach (State s in States) if (s.clip != null && s.clip.name == name) return _base.ClipOf(s);
				return null;
			}
			set {
				if (value == null) overrides.Remove(name);
				else overrides[name] = value;
				Changed();
			}
		}

		internal override bool Valid { get { return _base != null && _base.Valid; } }
		internal override IList<string> Layers { get { return Valid ? _base.Layers : new string[0]; } }
		internal override IList<AnimatorControllerParameter> Parameters {
			get { return Valid ? _base.Parameters : new AnimatorControllerParameter[0]; }
		}
		internal override IList<State> States { get { return Valid ? _base.States : noStates; } }
		internal override AnimationClip ClipOf(State s) {
			if (s.clip != null && overrides.TryGetValue(s.clip.name, out AnimationClip c)) return c;
			return _base.ClipOf(s);
		}
	}

	public struct AnimatorStateInfo {
		internal string shortName, fullName;
		internal float _length, _normalizedTime;

		/// <summary>Seconds of the state's clip (1 without one).</summary>
		public float length { get { return _length; } }
		/// <summary>Played time over length; its integer part counts the loops.</summary>
		public float normalizedTime { get { return _normalizedTime; } }
		public int fullPathHash { get { return fullName == null ? 0 : Animator.StringToHash(fullName); } }
		public bool IsName(string name) { return name != null && (name == shortName || name == fullName); }
	}

	public class Animator : Behaviour {
		sealed class Layer {
			public string state;
			public float time;
		}

		static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

		RuntimeAnimatorController _controller;
		Dictionary<string, object> values = new Dictionary<string, object>();
		// Parameters set without being declared by the controller, with the type they were set as.
		Dictionary<string, AnimatorControllerParameterType> undeclared = new Dictionary<string, AnimatorControllerParameterType>();
		List<Layer> layers = new List<Layer>();

		public float speed = 1;
		public bool applyRootMotion = true;

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return _controller; }
			set {
				_controller?.users.Remove(this);
				_controller = value;
				if (value != null && !value.users.Contains(this)) value.users.Add(this);
				Rebind();
			}
		}

		/// <summary>True while active and enabled with a usable controller.</summary>
		public bool isInitialized { get { return isActiveAndEnabled && _controller != null && _controller.Valid; } }
		public int layerCount { get { return _controller == null ? 0 : _controller.Layers.Count; } }

		public AnimatorControllerParameter[] parameters {
			get {
				var list = new List<AnimatorControllerParameter>();
				if (_controller != null)
					foreach (AnimatorControllerParameter p in _controller.Parameters)
						list.Add(new AnimatorControllerParameter { name = p.name, type = p.type, defaultFloat = p.defaultFloat, defaultInt = p.defaultInt, defaultBool = p.defaultBool });
				foreach (var u in undeclared)
					if (Declared(u.Key) == null) list.Add(new AnimatorControllerParameter { name = u.Key, type = u.Value });
				return list.ToArray();
			}
		}

		public void SetBool(string name, bool value) { Set(name, value, AnimatorControllerParameterType.Bool); }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { Set(name, value, AnimatorControllerParameterType.Int); }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetFloat(string name, float value) { Set(name, value, AnimatorControllerParameterType.Float); }
		public float GetFloat(string name) { return Get<float>(name); }

		AnimatorControllerParameter Declared(string name) {
			if (_controller == null) return null;
			foreach (AnimatorControllerParameter p in _controller.Parameters) if (p.name == name) return p;
			return null;
		}
		void Set(string name, object value, AnimatorControllerParameterType type) {
			AnimatorControllerParameter p = Declared(name);
			if (p != null && p.type != type) {
				Debug.LogWarning("Parameter type mismatch: '" + name + "' is " + p.type + ", set as " + type + ".");
				return;
			}
			if (p == null) undeclared[name] = type;
			values[name] = value;
		}
		T Get<T>(string name) {
			if (values.TryGetValue(name, out object v) && v is T t) return t;
			AnimatorControllerParameter p = Declared(name);
			return p != null && p.Default is T d ? d : default(T);
		}

		public static int StringToHash(string name) {
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			int hash = (int)h;
			lock (hashNames) hashNames[hash] = name;
			return hash;
		}
		internal static void Register(string layer, string state) {
			StringToHash(state);
			StringToHash(layer + "." + state);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			if (layerIndex < 0 || layerIndex >= layerCount) {
				Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
				return default(AnimatorStateInfo);
			}
			Layer l = LayerAt(layerIndex);
			if (l.state == null) return default(AnimatorStateInfo);
			string layerName = _controller.Layers[layerIndex];
			Register(layerName, l.state);
			return new AnimatorStateInfo {
				shortName = l.state,
				fullName = layerName + "." + l.state,
				_length = Length(layerIndex, l.state),
				_normalizedTime = l.time
			};
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			Go(stateName, layer, normalizedTime);
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			string name;
			lock (hashNames) hashNames.TryGetValue(stateNameHash, out name);
			if (name == null) {
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			if (_controller != null)
				for (int i = 0; i < _controller.Layers.Count; i++) {
					string prefix = _controller.Layers[i] + ".";
					if (!name.StartsWith(prefix, StringComparison.Ordinal) || (layer != -1 && layer != i)) continue;
					Go(name.Substring(prefix.Length), i, normalizedTime);
					return;
				}
			Go(name, layer, normalizedTime);
		}
		/// <summary>Switches to the state at once (no blend); the duration is not used.</summary>
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			Go(stateName, layer, normalizedTime);
		}

		/// <summary>Advances the states by deltaTime seconds at speed.</summary>
		public void Update(float deltaTime) { Advance(deltaTime * speed); }

		public Transform GetBoneTransform(HumanBodyBones humanBoneId) {
			return FindDescendant(transform, humanBoneId.ToString());
		}
		static Transform FindDescendant(Transform t, string name) {
			foreach (Transform child in t) {
				if (child.name == name) return child;
				Transform found = FindDescendant(child, name);
				if (found != null) return found;
			}
			return null;
		}

		void Go(string stateName, int layer, float normalizedTime) {
			if (!isInitialized) {
				Debug.LogWarning("Animator is not playing an AnimatorController");
				return;
			}
			if (layer == -1) {
				layer = 0;
				foreach (RuntimeAnimatorController.State s in _controller.States)
					if (s.name == stateName) { layer = s.layer; break; }
			}
			if (layer < 0 || layer >= layerCount) {
				Debug.LogError("Invalid Layer Index '" + layer + "'");
				return;
			}
			Layer l = LayerAt(layer);
			if (float.IsNegativeInfinity(normalizedTime)) {
				if (l.state == stateName) return;
				normalizedTime = 0;
			}
			l.state = stateName;
			l.time = normalizedTime;
		}

		float Length(int layer, string state) {
			RuntimeAnimatorController.State s = _controller.FindState(layer, state);
			AnimationClip clip = s == null ? null : _controller.ClipOf(s);
			return clip != null ? clip.length : 1f;
		}

		Layer LayerAt(int i) {
			while (layers.Count <= i) {
				int n = layers.Count;
				RuntimeAnimatorController.State first = _controller?.States.FirstOrDefault(s => s.layer == n);
				layers.Add(new Layer { state = first?.name });
			}
			return layers[i];
		}

		void Advance(float dt) {
			if (!isInitialized || dt == 0) return;
			for (int i = 0; i < layerCount; i++) {
				Layer l = LayerAt(i);
				if (l.state == null) continue;
				float length = Length(i, l.state);
				if (length > 0) l.time += dt / length;
			}
		}

		// States and parameters back to the controller's defaults.
		internal void Rebind() {
			values.Clear();
			undeclared.Clear();
			layers.Clear();
		}

		void OnEnable() { Rebind(); }

		internal override void EngineUpdate() { Advance(Time.deltaTime * speed); }

		internal override Component Copy() {
			var a = (Animator)base.Copy();
			a.values = new Dictionary<string, object>(values);
			a.undeclared = new Dictionary<string, AnimatorControllerParameterType>(undeclared);
			a.layers = layers.Select(l => new Layer { state = l.state, time = l.time }).ToList();
			_controller?.users.Add(a);
			return a;
		}
	}
}
