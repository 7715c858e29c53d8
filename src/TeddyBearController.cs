using DetectedGesture;
using UnityEngine;

public class TeddyBearController : GestureObject
{

}
