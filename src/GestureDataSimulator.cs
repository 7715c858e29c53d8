/*
 * Keeps simulated gesture data in arrays reachable through a static instance.
 */
using UnityEngine;

public class GestureDataSimulator : MonoBehaviour {
    public static GestureDataSimulator Instance = null;
    public GestureDataSimulator() {
        Instance = this;
    }

    public GameObject[] SimulatedGestureDataInput;
    public DetectedGesture[] SimulatedGestureDataArray;

    private void Awake() {
        // Deactivates its own GameObject on wake.
        this.gameObject.SetActive(false);
    }
}
