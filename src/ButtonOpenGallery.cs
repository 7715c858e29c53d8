using UnityEngine;

public class ButtonOpenGallery : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Delegates to GarviNiaColorGesture, which must already have an instance.
    /// </summary>
    public void OnButtonClicked()
    {
        GarviNiaColorGesture.Instance.OpenSystemGallery();
    }
}
