/*
 * Locks the camera-switch button while the camera restarts. A click dims it, drops its runtime
 * click listeners and flips the camera. The camera-started event then restores full opacity and
 * the listener.
 */
using UnityEngine;

public class ButtonSwitchCamera : MonoBehaviour
{
    private bool m_InCooldown = false;
    public UnityEngine.UI.Button CameraButton;

    // Use this for initialization
    void Awake()
    {
        // Add callback for start correctly
        CameraImage.OnCameraStarted += CameraStartedCallback;
    }

    void OnDestroy()
    {
        CameraImage.OnCameraStarted -= CameraStartedCallback;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnButtonClicked()
    {
        if (!m_InCooldown)
        {
            // The flag also blocks clicks from listeners wired in the Inspector, which
            // RemoveAllListeners leaves in place.
            m_InCooldown = true;
            CameraButton.image.color = new Color(CameraButton.image.color.r, CameraButton.image.color.g, CameraButton.image.color.b, 0.4f);
            CameraButton.onClick.RemoveAllListeners();
            CameraImage.Instance.FlipCamera();
        }
    }

    public void CameraStartedCallback()
    {
        // While the component is inactive, the button stays dimmed and locked.
        if (isActiveAndEnabled)
        {
            m_InCooldown = false;
            CameraButton.image.color = new Color(CameraButton.image.color.r, CameraButton.image.color.g, CameraButton.image.color.b, 1.0f);
            CameraButton.onClick.AddListener(OnButtonClicked);
        }
    }
}
