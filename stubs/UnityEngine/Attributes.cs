// Stand-in for the Unity engine's inspector attributes: markers only, as nothing shows an
// inspector. Behavior Designer's stand-in has its own Tooltip; the game's task files name it from
// inside BehaviorDesigner.Runtime.Tasks, where that one is found first.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute {
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute {
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public sealed class SerializeField : Attribute { }

	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName, int order = 0) { }
	}
}
