using UnityEngine;

/// <summary>
/// 施加自选转动，可通过enabled选择转动
/// </summary>
public class GameObjectSelfRotate : MonoBehaviour {
    /// <summary>
    /// Nothing shown ever sets this to false, so the object always turns.
    /// </summary>
    bool m_Enabled = true;

	// Update is called once per frame
	void Update () {
        if (m_Enabled) {
            Quaternion rotation = transform.localRotation;
            // Spins 45 degrees per second about local Y, independent of frame rate.
            transform.localRotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y + Time.deltaTime * 45, rotation.eulerAngles.z);
        }
    }
}
