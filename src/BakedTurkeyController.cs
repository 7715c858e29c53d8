/*
 * Relies entirely on GestureObject; behavior is set through the inherited inspector fields.
 */
using UnityEngine;

public class BakedTurkeyController : GestureObject
{
	public BakedTurkeyController()
	{
	}

}
