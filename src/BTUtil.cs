using UnityEngine;
using BehaviorDesigner.Runtime;

/// <summary>
/// Sets a behavior tree's runtime variables ("m.character", "m.source", ...) before it runs. A
/// tree without a variable of that name and type is left alone.
/// </summary>
public static class BTUtil {
	public static void SetGameObject(BehaviorTree bt, string name, GameObject value) {
		Set(bt, name, value);
	}

	public static void SetVector3(BehaviorTree bt, string name, Vector3 value) {
		Set(bt, name, value);
	}

	public static void SetString(BehaviorTree bt, string name, string value) {
		Set(bt, name, value);
	}

	static void Set<T>(BehaviorTree bt, string name, T value) {
		SharedVariable<T> v = bt.GetVariable(name) as SharedVariable<T>;
		if (v != null) v.Value = value;
	}
}
