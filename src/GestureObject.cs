using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Base for gesture-driven effects: detection runs on the gesture event, and show/hide runs in
/// LateUpdate through per-hand detection filters.
/// </summary>
public abstract class GestureObject : MonoBehaviour
{

	#region data struct
	public enum Hand { FirstHand = 0, SecondHand = 1, 
					   DualHands = 2,           // both hands must make the gesture
					   DualHandsAverage = 3,    // as long as one hand make the gesture trigger
	};
	public enum Interaction { Move, Stay, ScaleAndMove, NumOfHand };
	
	[System.Serializable]
	public class DetectionFilter
	{
		/// <summary>
		/// Counts consecutive frames without the gesture; only entry 0 of DetectionFilterList is
		/// read by the base class.
		/// </summary>
		[HideInInspector] public int LostDetectionCounter = 0;
		/// <summary>
		/// Counts consecutive frames with the gesture; reset to 0 on any miss, so a single miss
		/// restarts the run.
		/// </summary>
		[HideInInspector] public int ValidDetectionCounter = 0;
		public bool LostDetectionFilter = true;
		/// <summary>
		/// The object hides only once the counter is strictly greater than this, so 5 means the
		/// sixth missed frame.
		/// </summary>
		public int LostDetectionThreshold = 5;
		public bool ValidDetectionFilter = true;
		/// <summary>
		/// The object shows only once the counter is strictly greater than this, so 5 means the
		/// sixth consecutive hit.
		/// </summary>
		public int ValidDetectionThreshold = 5;
	};

	[System.Serializable]
	public class SingleInteraction
	{
		public Hand hand;
		public DetectedGesture.GestureTitle Gesture;
		/// <summary>
		/// Gesture that two hands must both show for a DualHands interaction to fire when Gesture
		/// itself is absent.
		/// </summary>
		public DetectedGesture.GestureTitle SingleGestureForDualHands;
		public Interaction Interaction;
		/// <summary>
		/// Indices 0, 1 and 2 are first, second and third hand; allocated with length 3 in Awake.
		/// </summary>
		[HideInInspector] public bool[] Triggered;
		[Tooltip("Set it to 0 if you don't want to use confidence threshold")]
		public float ConfidenceThreshold;
	};
	#endregion


	#region data member
	[Tooltip("The GameObject to control")]
	public List<GameObject> GestureGameObject;
	/// <summary>
	/// Taken from the x scale of the first controlled object in Awake and used as the base for the
	/// clamp.
	/// </summary>
	protected float m_InitialScaleFactor;
	/// <summary>
	/// With an initial scale of 1, ScaleAndMove keeps the scale between 0.45 and 2.0.
	/// </summary>
	protected float m_MaximumScaleFactor = 2.0f;
	protected float m_MinimalScaleFactor = 0.45f;
	public List<DetectionFilter> DetectionFilterList;
	public bool HideIfNotTriggered = true;
	public float ObjectSpeed = 10.0f;
	public List<SingleInteraction> AllInteractions;
	protected Animation[] m_AnimationArray = null;
	/// <summary>
	/// Zero means no distance has been measured yet, so the first measured distance only primes the
	/// value and does not scale.
	/// </summary>
	protected float m_LastValidDistance = 0;
	/// <summary>
	/// ScaleAndMove moves and scales only while this is true; it is set in the DualHands show path,
	/// and always while HideIfNotTriggered is off.
	/// </summary>
	protected bool m_GestureObjectTriggered = false;


	// add cool down after camera switch
	private float m_CooldownTime = 1.0f;
	private float m_CooldownStartedTime = 0.0f;
	private bool m_InCooldown = false;
	#endregion


	#region MonoBehavior Function     
	/// <summary>
	/// Subscribes to static events; OnDestroy unsubscribes, so a destroyed object is not reached.
	/// </summary>
	void Awake()
	{
		// register event
		GarviNiaColorGesture.OnGestureProcessed += GestureProcessedCallback;

		// this way can avoid many (most) update instruction on GestureObject scripts, 
		// because if the object has no child, update instruction won't be executed
		if (null == GestureGameObject || GestureGameObject.Count == 0)
		{
			// Uses only the first child; with no children the script is disabled.
			GestureGameObject = new List<GameObject>();
			if (transform.childCount > 0)
				GestureGameObject.Add(transform.GetChild(0).gameObject);
			else
				enabled = false;
		}
		if (GestureGameObject.Count > 0)
			m_InitialScaleFactor = GestureGameObject[0].transform.localScale.x;
		foreach (SingleInteraction singleinteraction in AllInteractions)
			singleinteraction.Triggered = new bool[3];
		m_AnimationArray = GetComponentsInChildren<Animation>(true);
		CameraImage.OnCameraReadyToFlip += ResetGestureObject;
	}

	void OnDestroy()
	{
		GarviNiaColorGesture.OnGestureProcessed -= GestureProcessedCallback;
		CameraImage.OnCameraReadyToFlip -= ResetGestureObject;
	}

	// write your own OnEnable in children class
	protected virtual void OnEnable()
	{
		// InitializeAllGameObject
		_ActiveAllGameObjects(false);
	}

	/// <summary>
	/// During cooldown every frame forces the objects off, so a stale detection cannot show them.
	/// </summary>
	void LateUpdate()
	{
		if (!m_InCooldown)
		{
			_determineIfHideObject();
		}
		else
		{
			_ActiveAllGameObjects(false);
			// The cooldown ends only after more than one second.
			if (Time.time - m_CooldownStartedTime > m_CooldownTime)
			{
				m_InCooldown = false;
			}
		}

	}

	#endregion

	#region reset filter
	// reset gestureobject, when the camera is ready to flip
	public void ResetGestureObject()
	{
		_ActiveAllGameObjects(false);

		for (int i = 0; i < DetectionFilterList.Count; i++)
		{
			DetectionFilterList[i].ValidDetectionCounter = 0;
			// Starts the lost counter past its threshold so the next miss hides the object right
			// away, with no delay.
			DetectionFilterList[i].LostDetectionCounter = DetectionFilterList[i].LostDetectionThreshold + 1;
		}
		CooldownOnSwitchCamera();
	}

	public void CooldownOnSwitchCamera()
	{
		// add cool down after switch camera
		m_CooldownStartedTime = Time.time;
		m_InCooldown = true;
	}
	#endregion

	#region gesture object function

	// None SingleObject Version Function which needs to be override
	protected virtual void _determineIfHideObject()
	{
		// With hiding turned off, every object stays active and the filters are skipped.
		if (!HideIfNotTriggered)
		{
			_ActiveAllGameObjects(true);
			m_GestureObjectTriggered = true;
			return;
		}
		bool firsthand = false, secondhand = false, dualhands = false, hadhanddual = false;
		// Each pass adds its flags, so any triggered interaction counts.
		for (int i = 0; i < AllInteractions.Count; i++)
		{
			firsthand |= AllInteractions[i].Triggered[0];
			secondhand |= AllInteractions[i].Triggered[1];
			dualhands |= AllInteractions[i].Triggered[2];
			hadhanddual |= (AllInteractions[i].hand == Hand.DualHands);
		}

		if (!hadhanddual)
		{
			if (firsthand)
			{
				DetectionFilterList[0].LostDetectionCounter = 0;
				DetectionFilterList[0].ValidDetectionCounter++;

				if (DetectionFilterList[0].ValidDetectionFilter &&
					DetectionFilterList[0].ValidDetectionCounter > DetectionFilterList[0].ValidDetectionThreshold)
				{
					if (!GestureGameObject[0].activeSelf)
						GestureGameObject[0].SetActive(true);
				}
			}
			else
			{
				// lost detection
				DetectionFilterList[0].ValidDetectionCounter = 0;
				DetectionFilterList[0].LostDetectionCounter++;

				if (DetectionFilterList[0].LostDetectionFilter &&
					DetectionFilterList[0].LostDetectionCounter > DetectionFilterList[0].LostDetectionThreshold)
				{
					if (GestureGameObject[0].activeSelf)
					{
						// Rewinds and samples so the animations restart from their first frame the
						// next time the object is shown.
						foreach (Animation a in m_AnimationArray)
						{
							a.Rewind();
							a.Sample();
						}
						GestureGameObject[0].SetActive(false);
					}
				}
			}
		}
		else
		{
			// logical OR
			if (firsthand || secondhand || dualhands)
			{
				DetectionFilterList[0].LostDetectionCounter = 0;
				DetectionFilterList[0].ValidDetectionCounter++;

				if (DetectionFilterList[0].ValidDetectionFilter &&
					DetectionFilterList[0].ValidDetectionCounter > DetectionFilterList[0].ValidDetectionThreshold)
				{
					if (!GestureGameObject[0].activeSelf)
						GestureGameObject[0].SetActive(true);
					m_GestureObjectTriggered = true;
				}
			}
			else
			{
				// lost detection
				DetectionFilterList[0].ValidDetectionCounter = 0;
				DetectionFilterList[0].LostDetectionCounter++;

				if (DetectionFilterList[0].LostDetectionFilter &&
					DetectionFilterList[0].LostDetectionCounter > DetectionFilterList[0].LostDetectionThreshold)
				{
					if (GestureGameObject[0].activeSelf)
					{
						foreach (Animation a in m_AnimationArray)
						{
							a.Rewind();
							a.Sample();
						}
						GestureGameObject[0].SetActive(false);
					}
					// Clearing the distance makes the next ScaleAndMove re-prime before it scales.
					m_GestureObjectTriggered = false;
					m_LastValidDistance = 0;
				}
			}
		}
	}

	protected void _ActiveAllGameObjects(bool flag)
	{
		for (int i = 0; i < GestureGameObject.Count; i++)
			GestureGameObject[i].SetActive(flag);
	}
	#endregion

	#region override GestureProcessed to avoid issue
	/// <summary>
	/// A static event reaches every instance, so inactive ones have to return here themselves.
	/// </summary>
	public void GestureProcessedCallback()
	{
		// avoid to mess up with other GestureObject when it's disabled
		if (!isActiveAndEnabled)
			return;

		OnGestureDetected();
	}
	#endregion







	#region gesture detection&interaction
	public virtual void OnGestureDetected()
	{
		for (int i = 0; i < AllInteractions.Count; i++)
		{
			// Clears the flags each pass so a gesture from an earlier frame is not counted again.
			AllInteractions[i].Triggered[0] = false;
			AllInteractions[i].Triggered[1] = false;
			AllInteractions[i].Triggered[2] = false;

			switch (AllInteractions[i].hand)
			{
				case Hand.FirstHand:
				default:
					// The confidence must be strictly greater than the threshold; a threshold of 0
					// still rejects a confidence of 0.
					if (GarviNiaColorGesture.FirstGesture.Exists &&
						GarviNiaColorGesture.FirstGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.FirstGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						TriggerInteraction(AllInteractions[i], AllInteractions[i].hand);
						AllInteractions[i].Triggered[0] = true;
					}
					break;

				case Hand.SecondHand:
					if (GarviNiaColorGesture.SecondGesture.Exists &&
						GarviNiaColorGesture.SecondGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.SecondGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						TriggerInteraction(AllInteractions[i], AllInteractions[i].hand);
						AllInteractions[i].Triggered[1] = true;
					}
					break;

				case Hand.DualHands:
					// check first hand
					if (GarviNiaColorGesture.FirstGesture.Exists &&
						GarviNiaColorGesture.FirstGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.FirstGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						AllInteractions[i].Triggered[0] = true;
					}
					// Check second hand
					if (GarviNiaColorGesture.SecondGesture.Exists &&
						GarviNiaColorGesture.SecondGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.SecondGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						AllInteractions[i].Triggered[1] = true;
					}
					// Check third hand
					if (GarviNiaColorGesture.ThirdGesture.Exists &&
						GarviNiaColorGesture.ThirdGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.ThirdGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						AllInteractions[i].Triggered[2] = true;
					}
					// trigger it as long as any hand has the gesture
					if (AllInteractions[i].Triggered[0] || AllInteractions[i].Triggered[1] || AllInteractions[i].Triggered[2])
					{
						TriggerInteraction(AllInteractions[i], AllInteractions[i].hand);
					}
					// else check for the scalemove gesture which is the second gesture on both hands
					else
					{
						// Counts the hands showing the paired gesture; two or more of the three
						// slots are needed.
						int pairedHandCount = 0;
						for (int j = 0; j < 3; j++)
						{
							if (GarviNiaColorGesture.GestureList[j].Exists && GarviNiaColorGesture.GestureList[j].Title == AllInteractions[i].SingleGestureForDualHands &&
								GarviNiaColorGesture.GestureList[j].Confidence > AllInteractions[i].ConfidenceThreshold)
							{
								pairedHandCount++;
							}
						}
						if (pairedHandCount >= 2)
						{
							TriggerInteraction(AllInteractions[i], AllInteractions[i].hand);
						}
					}


					break;

				case Hand.DualHandsAverage:
					// check first hand
					if (GarviNiaColorGesture.FirstGesture.Exists &&
						GarviNiaColorGesture.FirstGesture.Title == AllInteractions[i].Gesture &&
						GarviNiaColorGesture.FirstGesture.Confidence > AllInteractions[i].ConfidenceThreshold)
					{
						TriggerInteraction(AllInteractions[i], AllInteractions[i].hand);
						AllInteractions[i].Triggered[0] = true;
					}
					break;
			}
		}
	}

	public virtual void TriggerInteraction(SingleInteraction singleInteraction, Hand hand)
	{
		switch (singleInteraction.Interaction)
		{
			case Interaction.Move:
			default:
				Interaction_Move(singleInteraction, hand);
				break;

			case Interaction.Stay:
				break;

			case Interaction.ScaleAndMove:
				Interaction_ScaleAndMove(singleInteraction, hand);
				break;
		}
	}

	// One Hand Only
	public virtual void Interaction_Move(SingleInteraction singleInteraction, Hand hand)
	{
		Vector3 pos1 = new Vector3(GarviNiaColorGesture.FirstGesture.PosInScreen.x, GarviNiaColorGesture.FirstGesture.PosInScreen.y,
								GarviNiaColorGesture.CameraImagePositionZ);
		pos1 = Camera.main.ScreenToWorldPoint(pos1);

		Vector3 pos2;
		// Falls back to the first hand when there is no confident second hand, so the average then
		// equals pos1.
		if (GarviNiaColorGesture.SecondGesture.Exists && GarviNiaColorGesture.SecondGesture.Confidence > singleInteraction.ConfidenceThreshold)
		{
			pos2 = new Vector3(GarviNiaColorGesture.SecondGesture.PosInScreen.x, GarviNiaColorGesture.SecondGesture.PosInScreen.y,
									GarviNiaColorGesture.CameraImagePositionZ);
			pos2 = Camera.main.ScreenToWorldPoint(pos2);
		}
		else
		{
			pos2 = pos1;
		}

		switch (hand)
		{
			case Hand.FirstHand:
			default:
				// use firsthand by default
				GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, pos1, Time.deltaTime * ObjectSpeed);
				break;
			case Hand.SecondHand:
				GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, pos2, Time.deltaTime * ObjectSpeed);
				break;
			case Hand.DualHandsAverage:
				GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, (pos1 + pos2) / 2, Time.deltaTime * ObjectSpeed);
				break;
			case Hand.DualHands:
				GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, pos1, Time.deltaTime * ObjectSpeed);
				// The second object follows only when the two hand positions pass IsHandValid.
				if(GestureGameObject.Count > 1 && GarviNiaColorGesture.IsHandValid(GarviNiaColorGesture.FirstGesture.PosInScreen, GarviNiaColorGesture.SecondGesture.PosInScreen))
				{
					GestureGameObject[1].transform.position = Vector3.Lerp(GestureGameObject[1].transform.position, pos2, Time.deltaTime * ObjectSpeed);
				}
				
				break;
		}

	}


	// Two Hands Must
	public virtual void Interaction_ScaleAndMove(SingleInteraction singleInteraction, Hand hand)
	{
		if (hand != Hand.DualHands)
		{
			m_LastValidDistance = 0;
			return;
		}
		Vector3 pos1 = Vector3.zero, pos2 = Vector3.zero, pos3 = Vector3.zero;
		// pos inscreen is in 0-1 range, has nothing to do with image resolution
		int usedHand = 0;
		for (int i = 0; i < 3; i++)
		{
			// A slot without a hand keeps its last title and position, so it is skipped.
			if (!GarviNiaColorGesture.GestureList[i].Exists) continue;
			if (GarviNiaColorGesture.GestureList[i].Title == singleInteraction.Gesture)
			{
				pos1 = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, GarviNiaColorGesture.GestureList[i].PosInScreen.y,
								GarviNiaColorGesture.CameraImagePositionZ);
				pos1 = Camera.main.ScreenToWorldPoint(pos1);
			}
			else if (GarviNiaColorGesture.GestureList[i].Title == singleInteraction.SingleGestureForDualHands)
			{
				// Vector3.zero marks an unfilled slot; a real point at the world origin would also
				// read as unfilled.
				if (pos2 == Vector3.zero)
				{
					pos2 = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, 
										GarviNiaColorGesture.GestureList[i].PosInScreen.y,
									GarviNiaColorGesture.CameraImagePositionZ);
					pos2 = Camera.main.ScreenToWorldPoint(pos2);
					usedHand = i;
				}
				else if (pos3 == Vector3.zero && 
					GarviNiaColorGesture.IsHandValid(GarviNiaColorGesture.GestureList[usedHand].PosInScreen,
													GarviNiaColorGesture.GestureList[i].PosInScreen))
				{
					pos3 = new Vector3(GarviNiaColorGesture.GestureList[i].PosInScreen.x, GarviNiaColorGesture.GestureList[i].PosInScreen.y,
									GarviNiaColorGesture.CameraImagePositionZ);
					pos3 = Camera.main.ScreenToWorldPoint(pos3);
				}
			}
		}

		// if didn't find the two hads, which means the first hand is fake, but we assume there're two hands anyway, thus set if to the middle of two fake hands
		if(pos1 == Vector3.zero && pos2 != Vector3.zero && pos3 != Vector3.zero)
		{
			// Without the main gesture, the object goes to the middle of the two paired hands.
			pos1 = new Vector3((pos2.x + pos3.x) / 2, (pos2.y + pos3.y) / 2, GarviNiaColorGesture.CameraImagePositionZ);
		}


		// no object no triger
		// no gesture, no triger, but should we set it to false every time or just do it again next frame? 
		// 								what's the utility on trigger flag when using hand dual hands scalemove
		if (pos1 == Vector3.zero)
		{
			return;
		}
		// move object no matter what, thus location can also be updated all the time, 
		// but what's the trigger valuse useful for 
		// o(╯□╰)o;if you don't use this omg. It doesn't work at the gesture detecion phase, but after that 
		// when it comes to update function and makes the animation stop

		singleInteraction.Triggered[2] = true;

		// if gesture object playing animation, then shouldn't do anything at all
		if (!m_GestureObjectTriggered)
			return;


		GestureGameObject[0].transform.position = Vector3.Lerp(GestureGameObject[0].transform.position, pos1, Time.deltaTime * ObjectSpeed);




		// we just need one hand do the scale, thus one hand enough
		if (pos2 == Vector3.zero && pos3 == Vector3.zero)
		{
			return;
		}

		// add up fake hands to enable update which above caused, the second hand mirrored across the main gesture
		if (pos3 == Vector3.zero)
		{
			pos3 = new Vector3(2 * pos1.x - pos2.x, 2 * pos1.y - pos2.y, GarviNiaColorGesture.CameraImagePositionZ);
		}

		// Now taking care of scaling
		if(pos2.x > pos3.x)
		{
			Vector3 buffer = pos3;
			pos3 = pos2;
			pos2 = buffer;
		}

		if (pos2 != Vector3.zero && pos3 != Vector3.zero)
		{
			float distance = Vector3.Distance(pos2, pos3);
			if (m_LastValidDistance != 0)
			{
				// Targets 0.4 times the hand distance; a distance of 5 targets a scale of 2.
				GestureGameObject[0].transform.localScale = Vector3.Lerp(GestureGameObject[0].transform.localScale, new Vector3(distance * 0.4f,
								distance * 0.4f, distance * 0.4f), Time.deltaTime * ObjectSpeed);
			}
			m_LastValidDistance = distance;
		}

		// Clamps by the x component and sets all three axes to the same value.
		if (GestureGameObject[0].transform.localScale.x > (m_InitialScaleFactor * m_MaximumScaleFactor))
			GestureGameObject[0].transform.localScale = new Vector3(m_InitialScaleFactor*m_MaximumScaleFactor, m_InitialScaleFactor * m_MaximumScaleFactor, 
																	m_InitialScaleFactor * m_MaximumScaleFactor);
		else if (GestureGameObject[0].transform.localScale.x < (m_InitialScaleFactor * m_MinimalScaleFactor))
			GestureGameObject[0].transform.localScale = new Vector3(m_InitialScaleFactor * m_MinimalScaleFactor, m_InitialScaleFactor * m_MinimalScaleFactor,
																	m_InitialScaleFactor * m_MinimalScaleFactor);


	}
	#endregion
}
