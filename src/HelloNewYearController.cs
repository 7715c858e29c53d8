using UnityEngine;

/// <summary>
/// Uses the base GestureObject behaviour unchanged.
/// </summary>
public class HelloNewYearController : GestureObject
{
	public HelloNewYearController()
	{

	}
	
}
