using System;
using UnityEngine;

namespace FenmeLin.MultiTag.Internal
{
	/// <summary>
	/// MultiTag Tag Definition.
	/// </summary>
	[Serializable] // These are used as inspector-based data defs, so need to be serializeable 
	public class Tag
	{
		/// <summary>
		/// One tag definition: a display name, a numeric id and a reference colour, all edited in
		/// the inspector.
		/// </summary>
		public string TagFriendly;
		public int TagID;
		public Color ReferenceColor;
	}
}
