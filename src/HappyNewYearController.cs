/*
 * Inherits GestureObject without changes, so all gesture handling comes from the base class.
 */
using UnityEngine;

public class HappyNewYearController : GestureObject
{
	public HappyNewYearController()
	{

	}
}
