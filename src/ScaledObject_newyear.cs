/*
 * An empty GestureObject subclass; every behaviour comes from the base.
 */
using static DetectedGesture;
using UnityEngine;

public class ScaledObject_newyear : GestureObject
{

}
