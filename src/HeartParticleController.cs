/*
 * Drives a child HeartParticleObj from the first detected hand instead of moving the gesture
 * object. OnGestureDetected calls TriggerInteraction for each match. With a Move interaction, that
 * reaches the Interaction_Move override, which forwards the first gesture's position and size to
 * the particle object.
 */
using UnityEngine;

public class HeartParticleController : GestureObject {
	private HeartParticleObj m_HeartParticleObj = null;
	public HeartParticleController()
	{
		
	}

	// override GestureProcessed to avoid issue
	public override void OnGestureDetected()
	{
		
			// Every hand setting falls into the first-hand branch, so every interaction tests only
			// FirstGesture. Triggered[2] is not reset here.
			for (int i = 0; i < AllInteractions.Count; i++)
		{
			AllInteractions[i].Triggered[0] = false;
			AllInteractions[i].Triggered[1] = false;
			
			switch (AllInteractions[i].hand)
			{
				case Hand.FirstHand:
				default:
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
	
	public override void Interaction_Move(SingleInteraction singleInteraction, Hand hand)
	{
		// The search repeats on each call until a child HeartParticleObj is found, and the
		// reference is then reused. The hand argument is ignored.
		if (m_HeartParticleObj == null)
		{
			m_HeartParticleObj = gameObject.GetComponentInChildren<HeartParticleObj>();
		}
		if (m_HeartParticleObj != null && m_HeartParticleObj.isActiveAndEnabled)
		{
			m_HeartParticleObj.UpdateGesture(true, GarviNiaColorGesture.FirstGesture.PosInScreen, GarviNiaColorGesture.FirstGesture.Size);
		}
	}

}
