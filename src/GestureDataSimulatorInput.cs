using UnityEngine;

/// <summary>
/// Keeps the simulated hand on the z=0 plane; only x and y carry data.
/// </summary>
public class GestureDataSimulatorInput : MonoBehaviour {
	public GestureDataSimulatorInput()
	{

	}
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// always zero, since xy is normalized
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
	}
}
