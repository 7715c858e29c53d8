/*
 * An empty GestureObject subclass; all behaviour is inherited.
 */
using static DetectedGesture;
using UnityEngine;

public class TeddyBearController : GestureObject
{

}
