/*
 * Ties a snow particle system to gesture events. Detection plays it, a NumOfHand interaction
 * pauses it before the base handling runs, and move interactions are ignored.
 */
using static DetectedGesture;
using UnityEngine;

public class SnowParticleController : GestureObject
{
    [SerializeField]
    private ParticleSystem snow = null;

    /// <summary>
    /// Falls back to the first ParticleSystem on this object or its children when none was
    /// assigned.
    /// </summary>
    private void _GetSnowParticle()
    {
        if (snow == null)
            snow = gameObject.GetComponentInChildren<ParticleSystem>();
    }

    public override void TriggerInteraction(SingleInteraction singleInteraction, Hand hand)
    {
        if (singleInteraction.Interaction == Interaction.NumOfHand)
        {
            _GetSnowParticle();
            if (snow != null)
                snow.Pause();
        }

        base.TriggerInteraction(singleInteraction, hand);
    }

    public override void OnGestureDetected()
    {
        _GetSnowParticle();
        if (snow != null)
            snow.Play();

        base.OnGestureDetected();
    }

    public override void Interaction_Move(SingleInteraction singleInteraction, Hand hand)
    {
        // Abort snow's moving interaction
    }
}
