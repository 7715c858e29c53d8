/*
 * Opens a pair of mask objects with a two-hand gesture. Interaction_Move converts both hand
 * positions to world space and stores them sorted by x, and Update reads those stored positions
 * each frame in a three-state machine. The machine arms when both hands show the first
 * interaction's gesture close together. It then spreads GestureGameObject[1] left and [2] right as
 * the hands part, centres [0] between them and tilts this transform along the hand line. Once both
 * masks pass 3.5 it waits five seconds and resets.
 */
using static DetectedGesture;
using UnityEngine;

public class PictureMaskController : GestureObject
{
    private enum StateEnum
    {
        NotBegan = 0,
        InMoving,
        Done
    }

    private StateEnum m_State = StateEnum.NotBegan;

    private Vector3 m_LeftHandPos;
    private Vector3 m_RightHandPos;
    private Vector3 m_LeftHandStart;
    private Vector3 m_RightHandStart;
    private float coolDownTimer = 0f;
    private Vector3 MaskLeftInitialPos;
    private Vector3 MaskRightInitialPos;
    private float m_MaskValue = 2.35f;
    Vector3 m_Direction;
    Vector3 m_DirectionRight = new Vector3(1, 0, 0);

    // Use this for initialization
    void Start()
    {
        // Cached so the reset after Done can put the masks back; GestureGameObject needs at least
        // three entries.
        MaskLeftInitialPos = GestureGameObject[1].transform.localPosition;
        MaskRightInitialPos = GestureGameObject[2].transform.localPosition;
    }

    /// <summary>
    /// When HideIfNotTriggered is set this override does nothing, so it neither hides nor shows the
    /// objects.
    /// </summary>
    protected override void _determineIfHideObject()
    {
        if (!HideIfNotTriggered)
        {
            _ActiveAllGameObjects(true);
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GarviNiaColorGesture.FirstGesture.Exists
            && GarviNiaColorGesture.FirstGesture.Title == AllInteractions[0].Gesture
            && GarviNiaColorGesture.SecondGesture.Exists
            && GarviNiaColorGesture.SecondGesture.Title == AllInteractions[0].Gesture
            && GarviNiaColorGesture.IsHandValid(GarviNiaColorGesture.FirstGesture.PosInScreen, GarviNiaColorGesture.SecondGesture.PosInScreen))
        {
            switch (m_State)
            {
                case StateEnum.NotBegan:
                    {
                        // Arms only when the hands are within 100 screen pixels. The stored world
                        // positions at that moment become the reference points for the spread.
                        if (Vector2.Distance(GarviNiaColorGesture.FirstGesture.PosInScreen, GarviNiaColorGesture.SecondGesture.PosInScreen) < 100.0f)
                        {
                            m_LeftHandStart = m_LeftHandPos;
                            m_RightHandStart = m_RightHandPos;
                            m_State = StateEnum.InMoving;
                        }
                        break;
                    }
                case StateEnum.InMoving:
                    {
                        // Offsets are measured from the armed start, not from the last frame, so
                        // the mask keeps moving every frame while the hand stays outward. The
                        // target lies distance units further out, and Lerp's factor is that same
                        // distance over 10, clamped to 1. A hand 2 units left of start gives
                        // distance 3, factor 0.3 and a step of 0.9 this frame.
                        if (m_LeftHandPos.x < m_LeftHandStart.x)
                        {
                            float distance = Mathf.Abs(m_LeftHandPos.x - m_LeftHandStart.x) * 1.5f;
                            Vector3 targetPositionLeft = new Vector3(GestureGameObject[1].transform.localPosition.x - distance, GestureGameObject[1].transform.localPosition.y, GestureGameObject[1].transform.localPosition.z);
                            GestureGameObject[1].transform.localPosition = Vector3.Lerp(GestureGameObject[1].transform.localPosition, targetPositionLeft, Vector3.Distance(GestureGameObject[1].transform.localPosition, targetPositionLeft) / 10.0f);
                        }
                        if (m_RightHandPos.x > m_RightHandStart.x)
                        {
                            float distance = Mathf.Abs(m_RightHandPos.x - m_RightHandStart.x) * 1.5f;
                            Vector3 targetPositionRight = new Vector3(GestureGameObject[2].transform.localPosition.x + distance, GestureGameObject[2].transform.localPosition.y, GestureGameObject[2].transform.localPosition.z);
                            GestureGameObject[2].transform.localPosition = Vector3.Lerp(GestureGameObject[2].transform.localPosition, targetPositionRight, Vector3.Distance(GestureGameObject[2].transform.localPosition, targetPositionRight) / 10.0f);
                        }

                        // Logic about centric gesture
                        GestureGameObject[0].transform.position = (m_LeftHandPos + m_RightHandPos) / 2.0f;

                        //Logic about rotation
                        m_Direction = m_RightHandPos - m_LeftHandPos;
                        m_Direction.Normalize();
                        // Vector3.Angle is unsigned, from 0 to 180, so the sign comes from whether
                        // the right hand sits higher than the left: a line rising at 45 degrees
                        // gives +45 around z, a falling one -45.
                        float angle = Vector3.Angle(m_DirectionRight, m_Direction);
                        if (m_Direction.y > m_DirectionRight.y)
                        {
                            transform.localRotation = Quaternion.Euler(0, 0, angle);
                        }
                        else
                        {
                            transform.localRotation = Quaternion.Euler(0, 0, -angle);
                        }
                        
                        //Logic about finish/mask
                        if (GestureGameObject[1].transform.localPosition.x < -3.5f)
                        {
                            if (GestureGameObject[2].transform.localPosition.x > 3.5f)
                            {
                                m_State = StateEnum.Done;
                                coolDownTimer = Time.time;
                            }
                        }
                        break;
                    }
            }
        }
        // Checked outside the gesture test so the reset also happens after the hands leave. The
        // switch has no Done case, so the masks stay put until then.
        if (m_State == StateEnum.Done)
        {
            // rest for 5 second
            if ((Time.time - coolDownTimer) > 5.0f)
            {
                GestureGameObject[1].transform.localPosition = MaskLeftInitialPos;
                GestureGameObject[2].transform.localPosition = MaskRightInitialPos;
                m_State = StateEnum.NotBegan;
            }
        }
    }

    /// <summary>
    /// Only dual-hand calls update the stored positions; otherwise Update keeps using the last
    /// ones.
    /// </summary>
    public override void Interaction_Move(SingleInteraction singleInteraction, Hand hand)
    {
        if (hand != Hand.DualHands)
        {
            return;
        }

        if (GarviNiaColorGesture.FirstGesture.Exists
            && GarviNiaColorGesture.SecondGesture.Exists
            && GarviNiaColorGesture.IsHandValid(GarviNiaColorGesture.FirstGesture.PosInScreen, GarviNiaColorGesture.SecondGesture.PosInScreen))
        {
            // ScreenToWorldPoint takes z as the distance in front of the camera, so both hands
            // land on the plane at CameraImagePositionZ.
            Vector3 LeftHandPos = new Vector3(GarviNiaColorGesture.FirstGesture.PosInScreen.x, GarviNiaColorGesture.FirstGesture.PosInScreen.y, GarviNiaColorGesture.CameraImagePositionZ);
            LeftHandPos = Camera.main.ScreenToWorldPoint(LeftHandPos);

            Vector3 RightHandPos = new Vector3(GarviNiaColorGesture.SecondGesture.PosInScreen.x, GarviNiaColorGesture.SecondGesture.PosInScreen.y, GarviNiaColorGesture.CameraImagePositionZ);
            RightHandPos = Camera.main.ScreenToWorldPoint(RightHandPos);
            if (LeftHandPos.x < RightHandPos.x)
            {
                m_LeftHandPos = LeftHandPos;
                m_RightHandPos = RightHandPos;
            }
            else
            {
                m_LeftHandPos = RightHandPos;
                m_RightHandPos = LeftHandPos;
            }
        }
    }
}
