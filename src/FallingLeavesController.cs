/*
 * Adds no members; the GestureObject base handles detection, movement and show-hide filtering.
 */
using UnityEngine;

public class FallingLeavesController : GestureObject
{
	public FallingLeavesController()
	{

	}

}
