/*
 * Adds nothing beyond GestureObject; gesture events drive the object through base logic.
 */
using UnityEngine;

public class FudaiController : GestureObject
{
	public FudaiController()
	{

	}
}
