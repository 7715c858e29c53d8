using UnityEngine;

/// <summary>
/// Uses the base GestureObject behaviour unchanged.
/// </summary>
public class LoveBirdController : GestureObject
{
	public LoveBirdController()
	{

	}
}
