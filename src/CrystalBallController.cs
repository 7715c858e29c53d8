/*
 * Inherits GestureObject unchanged, so gesture matching, filtering and hiding follow the base
 * class.
 */
using UnityEngine;

public class CrystalBallController : GestureObject
{
	public CrystalBallController()
	{

	}
}
