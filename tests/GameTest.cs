using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine world, and the log the game writes through Debug.
/// </summary>
public abstract class GameTest : IDisposable {
	protected readonly List<string> log = new List<string>();

	protected GameTest() {
		Engine.Reset();
		Application.logMessageReceived += OnLog;
	}

	public void Dispose() {
		Application.logMessageReceived -= OnLog;
		Engine.Reset();
	}

	void OnLog(string message, string stackTrace, LogType type) {
		log.Add(type + ": " + message);
	}

	/// <summary>A new object holding a new component of type T, under parent when given.</summary>
	protected static T Make<T>(string name, Transform parent = null) where T : Component {
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	/// <summary>Builds a scene with the builder, loads it and runs its first frame.</summary>
	protected static void Scene(string name, System.Action build) {
		Engine.RegisterScene(name, build);
		Engine.LoadScene(name);
		Engine.Frame();
	}

	protected void AssertNoErrors() {
		Assert.Empty(log.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")));
	}
}
