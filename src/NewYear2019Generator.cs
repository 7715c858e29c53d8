using UnityEngine;

/// <summary>
/// Uses the base GestureObject behaviour unchanged.
/// </summary>
public class NewYear2019Generator : GestureObject
{
	public NewYear2019Generator()
	{

	}
}
