/*
 * A Unity property attribute with no members; its type alone is what matters.
 */
using UnityEngine;

namespace SubjectNerd.Utilities
{
	public class EditScriptableAttribute : PropertyAttribute
	{

	}
}
