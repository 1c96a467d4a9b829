// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour, with coroutines and the
// yield instructions the game waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Components reach their GameObject through go and pass every lookup and message on to it,
	/// while Behaviour and MonoBehaviour hold the awoken, started and coroutine state that Engine
	/// reads and steps each frame.
	/// </summary>
	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		/// <summary>
		/// Here a tag that is not defined just compares false, unlike Unity, which logs an error
		/// for an undefined tag.
		/// </summary>
		public bool CompareTag(string t) { return go.tag == t; }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			go.SendMessage(methodName, value, options);
		}

		// Per-frame work of engine components (navigation, animation), run after Update.
		internal virtual void EngineUpdate() { }
		// A fresh copy for Instantiate: same field values, not yet attached or awoken.
		internal virtual Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component {
		bool _enabled = true;
		internal bool awoken, started;

		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (awoken && go.activeInHierarchy) Engine.Invoke(this, value ? "OnEnable" : "OnDisable", null, false);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && this && go.activeInHierarchy; } }
		internal override Component Copy() {
			var b = (Behaviour)base.Copy();
			b.awoken = b.started = false;
			return b;
		}
	}

	public class MonoBehaviour : Behaviour {
		internal List<Coroutine> coroutines = new List<Coroutine>();

		internal override Component Copy() {
			var mb = (MonoBehaviour)base.Copy();
			mb.coroutines = new List<Coroutine>();
			return mb;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
		// Only coroutines started by name can be stopped by name, as in Unity.
		public Coroutine StartCoroutine(string methodName) {
			return Begin((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null), methodName);
		}
		Coroutine Begin(IEnumerator routine, string methodName) {
			var co = new Coroutine(this, routine, methodName);
			coroutines.Add(co);
			Engine.Step(co);
			return co;
		}
		public void StopCoroutine(string methodName) {
			foreach (Coroutine co in coroutines.ToArray()) if (co.method == methodName) co.Stop();
		}
		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine co in coroutines.ToArray()) if (co.routine == routine) co.Stop();
		}
		public void StopCoroutine(Coroutine co) { co?.Stop(); }
		public void StopAllCoroutines() {
			foreach (Coroutine co in coroutines.ToArray()) co.Stop();
		}
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string method;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal object waiting;
		internal float resumeAt;
		internal int frame, phase;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method) {
			this.owner = owner;
			this.routine = routine;
			this.method = method;
		}
		internal void Stop() {
			done = true;
			owner.coroutines.Remove(this);
		}
	}
}
