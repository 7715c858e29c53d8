/*
 * Moves a sparks effect to the point between two hands and drives three particle systems from the
 * hand spread. Each call scans the three gesture slots for a midpoint gesture and up to two
 * single-hand gestures, then derives a midpoint and a hand pair. The distance between the hands is
 * mapped to emission rate and start speed. m_LastValidDistance carries state between calls:
 * non-dual-hand calls clear it, and a call only changes the particles when the previous one left a
 * distance.
 */
using static DetectedGesture;
using UnityEngine;

public class SparksParticleController : GestureObject
{
    public ParticleSystem SparksA;
    public ParticleSystem SparksB;
    public ParticleSystem SparksC;

    public override void Interaction_ScaleAndMove(SingleInteraction singleInteraction, Hand hand)
    {
        if (m_GestureObjectTriggered == false)
        {
            return;
        }

        if (hand != Hand.DualHands)
        {
            m_LastValidDistance = 0.0f;
            return;
        }

        Vector3 midPoint = Vector3.zero;
        Vector3 handPos1 = Vector3.zero;
        Vector3 handPos2 = Vector3.zero;

        int handId = 0;
        for (int i = 0; i < 3; ++i)
        {
            // A slot without a hand keeps its last title and position, so it is skipped.
            if (!GarviNiaColorGesture.GestureList[i].Exists) continue;
            if (GarviNiaColorGesture.GestureList[i].Title == singleInteraction.Gesture)
            {
                midPoint = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, GarviNiaColorGesture.GestureList[i].PosInScreen.y, GarviNiaColorGesture.CameraImagePositionZ);
                midPoint = Camera.main.ScreenToWorldPoint(midPoint);
            }
            else if (GarviNiaColorGesture.GestureList[i].Title == singleInteraction.SingleGestureForDualHands)
            {
                // Vector3.zero marks an unfilled position; a second matching hand is accepted only
                // when IsHandValid approves it paired with the first.
                if (handPos1 == Vector3.zero)
                {
                    handPos1 = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, GarviNiaColorGesture.GestureList[i].PosInScreen.y, GarviNiaColorGesture.CameraImagePositionZ);
                    handPos1 = Camera.main.ScreenToWorldPoint(handPos1);
                    handId = i;
                }
                else
                {
                    if (GarviNiaColorGesture.IsHandValid(GarviNiaColorGesture.GestureList[handId].PosInScreen, GarviNiaColorGesture.GestureList[i].PosInScreen))
                    {
                        handPos2 = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, GarviNiaColorGesture.GestureList[i].PosInScreen.y, GarviNiaColorGesture.CameraImagePositionZ);
                        handPos2 = Camera.main.ScreenToWorldPoint(handPos2);
                    }
                }
            }
        }

        // Without a dedicated midpoint gesture, the midpoint is the average of the two hands.
        if (midPoint == Vector3.zero
            && handPos1 != Vector3.zero
            && handPos2 != Vector3.zero)
        {
            midPoint = new Vector3((handPos1.x + handPos2.x) / 2.0f
                                    , (handPos1.y + handPos2.y) / 2.0f
                                    , GarviNiaColorGesture.CameraImagePositionZ);
        }

        if (midPoint == Vector3.zero)
            return;

        // Lerp by Time.deltaTime * ObjectSpeed covers a fraction of the remaining gap each frame,
        // so the object eases toward the midpoint.
        GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, midPoint, Time.deltaTime * ObjectSpeed);

        if (handPos1 == Vector3.zero && handPos2 == Vector3.zero)
        {
            return;
        }

        // With one hand known, the other is mirrored through the midpoint: midpoint (0, 0) and a
        // hand at (-1.5, 0.5) give (1.5, -0.5).
        if (handPos2 == Vector3.zero)
        {
            handPos2 = new Vector3(2.0f * midPoint.x - handPos1.x, 2.0f * midPoint.y - handPos1.y, GarviNiaColorGesture.CameraImagePositionZ);
        }

        // Swapping keeps handPos1 as the left hand; the distance itself does not depend on order.
        if (handPos1.x > handPos2.x)
        {
            Vector3 tmp = handPos2;
            handPos2 = handPos1;
            handPos1 = tmp;
        }

        if (handPos1 != Vector3.zero && handPos2 != Vector3.zero)
        {
            float distance = Vector3.Distance(handPos1, handPos2);
            if (m_LastValidDistance != 0.0f)
            {
                float rateMin = 30.0f;
                float rateMax = 800.0f;

                // Distance maps linearly from 1 to 4 world units onto 30 to 800 particles per
                // second, clamped outside that range; a distance of 2.5 gives 1.5 / 3 * 770 + 30 =
                // 415.
                float emissionRate = (distance - 1.0f) / 3.0f * (rateMax - rateMin) + rateMin;
                if (emissionRate < rateMin)
                    emissionRate = rateMin;
                else if (emissionRate > rateMax)
                    emissionRate = rateMax;

                float speedMin = 1.0f;
                float speedMax = 4.0f;

                // The same mapping onto start speed 1 to 4, so a distance of 2.5 gives 2.5.
                float startSpeed = (distance - 1.0f) / 3.0f * (speedMax - speedMin) + speedMin;
                if (startSpeed < speedMin)
                    startSpeed = speedMin;
                else if (startSpeed > speedMax)
                    startSpeed = speedMax;

                // The emission and main modules are handles onto the particle system, so setting a
                // property on the local copy changes the effect.
                var emissionA = SparksA.emission;
                var mainA = SparksA.main;
                emissionA.rateOverTime = emissionRate;
                mainA.startSpeed = startSpeed;

                var emissionB = SparksB.emission;
                var mainB = SparksB.main;
                emissionB.rateOverTime = emissionRate;
                mainB.startSpeed = startSpeed;

                var emissionC = SparksC.emission;
                var mainC = SparksC.main;
                emissionC.rateOverTime = emissionRate;
                mainC.startSpeed = startSpeed;
            }

            m_LastValidDistance = distance;
        }

    }
}
