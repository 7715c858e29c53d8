/*
 * Shows a one-sprite-per-second countdown and, when it ends, starts a photo or a video capture
 * depending on ButtonMediaController's function mode. StartCountingDown seeds the counter field
 * and launches the coroutine, which steps that field down to zero before dispatching.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CountingDownManager : MonoBehaviour
{
    public static CountingDownManager Instance = null;

    [SerializeField]
    private UnityEngine.UI.Image m_ImageCountingDownNumber = null;
    [SerializeField]
    private Sprite[] m_ImageSources = null;
    private int m_CurrentCountingDownNumber = 0;
    private int m_MaxCountingDownNumber = 5;

    public CountingDownManager()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Without a target image the component disables itself, and the coroutine checks for null
        // before each use of the image.
        if (m_ImageCountingDownNumber == null)
        {
            enabled = false;
            return;
        }

        m_ImageCountingDownNumber.enabled = false;
    }

    public void StartCountingDown(int maxCountingNumber)
    {
        m_MaxCountingDownNumber = maxCountingNumber;
        // Counts from max-1 down to 0 so the value indexes m_ImageSources directly. For 3, the
        // sprites at 2, 1 and 0 show for one second each, so m_ImageSources needs at least max
        // entries. With 0 the loop is skipped and the capture starts at once.
        m_CurrentCountingDownNumber = m_MaxCountingDownNumber - 1;
        StartCoroutine(CountingDown());
    }

    private IEnumerator CountingDown()
    {
        if (m_ImageCountingDownNumber != null)
            m_ImageCountingDownNumber.enabled = true;
        while (m_CurrentCountingDownNumber >= 0)
        {
            if (m_ImageCountingDownNumber != null)
                m_ImageCountingDownNumber.sprite = m_ImageSources[m_CurrentCountingDownNumber];
            --m_CurrentCountingDownNumber;
            yield return new WaitForSeconds(1);
        }
        if (m_ImageCountingDownNumber != null)
            m_ImageCountingDownNumber.enabled = false;

        _OnCountingDownFinished();
    }

    private void _OnCountingDownFinished()
    {
        switch (ButtonMediaController.CurrentFunctionMode)
        {
            case ButtonMediaController.FunctionMode.Photo:
                {
                    PhotoManager.Instance.TriggerStartingTakePhoto();
                    break;
                }
            case ButtonMediaController.FunctionMode.Video:
                {
                    VideoManager.Instance.TriggerStartingVideoRecording();
                    break;
                }
        }
    }
}
