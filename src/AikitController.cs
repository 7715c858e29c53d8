/*
 * Adds nothing of its own; all gesture tracking and show-hide behavior comes from the inherited
 * GestureObject.
 */
using UnityEngine;

public class AikitController : GestureObject
{
	public AikitController()
	{
	}
}
