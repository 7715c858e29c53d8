using UnityEngine;

/// <summary>
/// Uses the base GestureObject behaviour unchanged.
/// </summary>
public class NewYearBlessingController : GestureObject
{
	public NewYearBlessingController()
	{

	}
}
