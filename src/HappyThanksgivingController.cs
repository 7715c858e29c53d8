/*
 * Adds no behavior; gesture matching and showing or hiding are inherited from GestureObject.
 */
using UnityEngine;
using DG.Tweening;

public class HappyThanksgivingController : GestureObject
{
	public HappyThanksgivingController()
	{

	}
}
