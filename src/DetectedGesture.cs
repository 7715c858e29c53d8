/*
 * Serializable record of one hand gesture, filled either from the Android result or from simulated
 * data, holding its presence, confidence, type, size, raw position and converted screen position.
 */
using System;
using UnityEngine;

[Serializable]
public class DetectedGesture {
    /// <summary>
    /// Java gesture names are turned into these values with Enum.Parse, so each name must match an
    /// entry exactly.
    /// </summary>
    public enum GestureTitle{
        palm,
        beg,
        fheart,
        okay,
        yeah,
        hand2up,
        honor,
        heart,
        two_hand_palm,
        two_hand_beg,
        neg_palm,
        neg_beg,
        neg_fheart,
        neg_okay,
        neg_yeah,
        neg_hand2up,
        neg_honor,
        neg_heart,
    };

    public string 		Id;
    public bool 		Exists;
    public float 		Confidence;
    public GestureTitle Title;
    public float        Size;

    public float[]      PosFromAlgorithm = new float[2];
    public Vector2      PosInScreen = Vector2.zero;
}
