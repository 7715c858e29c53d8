/*
 * Fades a single heart object in and out through its material alpha instead of switching it on or
 * off at once. The base class still fills the Triggered flags from gesture events. This class's
 * _determineIfHideObject, run each LateUpdate outside cooldown, counts frames through the first
 * detection filter and asks _FadeIn to move toward visible or hidden.
 */
using UnityEngine;
using DG.Tweening;

public class HeartBeatingController : GestureObject 
{

	#region data member

	[SerializeField]
	private Renderer m_Renderer;
	private Material m_Material;
	public AudioSource m_AudioSource;

	#endregion

	public HeartBeatingController()
	{

	}

	protected override void OnEnable()
	{
		// Renderer.material gives this renderer its own material copy. Alpha starts at 0, so the
		// objects are enabled but invisible until they fade in.
		m_Material = m_Renderer.material;
		m_Material.color = new Color(m_Material.color.r, m_Material.color.g,
									m_Material.color.b, 0.0f);
		_ActiveAllGameObjects(true);
	}
	protected override void _determineIfHideObject()
	{
		if (!HideIfNotTriggered)
		{
			_ActiveAllGameObjects(true);
			return;
		}
		bool firsthand = false, secondhand = false ,dualhands = false;
		
		// Each pass overwrites the flags, so only the last interaction in the list decides
		// visibility.
		for(int i = 0;i < AllInteractions.Count; i++)
		{
			firsthand = AllInteractions[i].Triggered[0];
			secondhand = AllInteractions[i].Triggered[1];
			dualhands = AllInteractions[i].hand == Hand.DualHands;
			
		}
		if(firsthand)
		{
			DetectionFilterList[0].LostDetectionCounter = 0;
			DetectionFilterList[0].ValidDetectionCounter++;

			if (DetectionFilterList[0].ValidDetectionFilter &&
				DetectionFilterList[0].ValidDetectionCounter > DetectionFilterList[0].ValidDetectionThreshold)
			{
				// This runs every frame past the threshold. With the default threshold of 5,
				// fading starts on the sixth consecutive triggered frame.
				_FadeIn(true);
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
				_FadeIn(false);		
			}
		}
	}


	#region ANIMATION

	void _FadeIn(bool flag)
	{
		if (flag)
		{
			GestureGameObject[0].SetActive(true);
			// Alpha rises by 2 per second, so going from 0 to 1 takes about half a second.
			if (m_Material.color.a < 1.0f)
			{
				m_Material.color = new Color(m_Material.color.r, m_Material.color.g,
									m_Material.color.b, m_Material.color.a + Time.deltaTime * 2.0f);
			}
		}
		else
		{
			
				// Alpha keeps dropping until it reaches zero or below, and only the following call
				// deactivates the object. For example, alpha 0.02 minus 0.033 gives -0.013, and
				// the next frame runs SetActive(false).
				if ( m_Material.color.a > 0.0f)
				{
					m_Material.color = new Color(m_Material.color.r, m_Material.color.g,
									m_Material.color.b, m_Material.color.a - Time.deltaTime * 2.0f);
				}
				else
				{
					GestureGameObject[0].SetActive(false);
				}
			
		}
		
	}
	#endregion
}
