/*
 * Uses GestureObject as is, with interactions and filters configured in the inspector.
 */
using UnityEngine;

public class FallingRosesController : GestureObject
{
	public FallingRosesController()
	{

	}

}
