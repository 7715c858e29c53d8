using DetectedGesture;
using UnityEngine;

public class TrakerController : GestureObject
{

}
