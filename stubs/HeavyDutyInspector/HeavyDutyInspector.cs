// Stand-in for Heavy-Duty Inspector: the inspector attributes the game puts on its fields. They
// only draw the editor inspector, so here they are plain markers.
using System;

namespace HeavyDutyInspector {
	public enum CommentType { None }

	public class ChangeCheckCallbackAttribute : Attribute {
		public ChangeCheckCallbackAttribute(string callbackName) {}
	}

	public class HideConditionalAttribute : Attribute {
		public HideConditionalAttribute(string conditionVariable, bool visibleState) {}
		public HideConditionalAttribute(string conditionVariable, int enumValue) {}
	}

	public class ButtonAttribute : Attribute {
		public ButtonAttribute(string buttonText, string buttonFunction, bool hideVariable = false) {}
	}

	public class CommentAttribute : Attribute {
		public CommentAttribute(string comment, CommentType messageType = CommentType.None, int order = 0) {}
	}
}
