// Stand-in for the camera image effect CameraFilterPack_Distortion_ShockWaveManual: it draws
// nothing; TriggerOnce runs the wave for its duration, then raises OnEffectFinished.
using System.Collections;
using UnityEngine;

public class CameraFilterPack_Distortion_ShockWaveManual : MonoBehaviour
{
    public delegate void EffectFinished();
    public static event EffectFinished OnEffectFinished;
    public float Duration = 1.0f;
    public bool InEffect { get; private set; }

    public void TriggerOnce()
    {
        StartCoroutine(_Wave());
    }

    private IEnumerator _Wave()
    {
        InEffect = true;
        yield return new WaitForSeconds(Duration);
        InEffect = false;
        if (OnEffectFinished != null) OnEffectFinished();
    }
}
