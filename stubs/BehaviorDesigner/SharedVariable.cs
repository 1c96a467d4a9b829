// Stand-in for Behavior Designer's shared variables: values a task reads and writes, which become
// the tree's variable of the same Name when the tree runs, so tasks share them.
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	public abstract class SharedVariable {
		public string Name;
		// True once bound to a tree variable.
		public bool IsShared;

		internal SharedVariable Clone() { return (SharedVariable)MemberwiseClone(); }
	}

	public abstract class SharedVariable<T> : SharedVariable {
		public T Value { get; set; }
	}

	public class SharedBool : SharedVariable<bool> { public static implicit operator SharedBool(bool value) { return new SharedBool { Value = value }; } }
	public class SharedInt : SharedVariable<int> { public static implicit operator SharedInt(int value) { return new SharedInt { Value = value }; } }
	public class SharedFloat : SharedVariable<float> { public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; } }
	public class SharedString : SharedVariable<string> { public static implicit operator SharedString(string value) { return new SharedString { Value = value }; } }
	public class SharedVector3 : SharedVariable<Vector3> { public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { Value = value }; } }
	public class SharedColor : SharedVariable<Color> { public static implicit operator SharedColor(Color value) { return new SharedColor { Value = value }; } }
	public class SharedGameObject : SharedVariable<GameObject> { public static implicit operator SharedGameObject(GameObject value) { return new SharedGameObject { Value = value }; } }
	public class SharedObject : SharedVariable<Object> { public static implicit operator SharedObject(Object value) { return new SharedObject { Value = value }; } }
}
