/*
 * Adds nothing to GestureObject; all behaviour is inherited from it.
 */
using static DetectedGesture;
using UnityEngine;

public class TrakerController : GestureObject
{

}
