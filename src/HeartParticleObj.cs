using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeartParticleObj : MonoBehaviour
{

	public HeartParticleObj Instance;

	[SerializeField]
	private ParticleSystem[] group_ps;

	public float duration;
	private bool loop = false;

	// data struct for storing gesture position
	Vector3 gesturePos = Vector3.zero;

	HeartParticleObj()
	{
		Instance = this;
	}

	// Use this for initialization
	void Start()
	{

	}

	#region ANIMATION

	/// <summary>
	/// Each tick emits 0 or 1 particle per system; the int Range excludes its upper bound. It needs
	/// at least four systems, each with an AudioSource.
	/// </summary>
	private IEnumerator Emit_Randomly()
	{
		while (loop)
		{
			group_ps[0].Emit(Random.Range(0, 2));
			group_ps[1].Emit(Random.Range(0, 2));
			group_ps[2].Emit(Random.Range(0, 2));
			group_ps[3].Emit(Random.Range(0, 2));

			//Audio
			foreach (ParticleSystem particle in group_ps)
			{
				AudioSource audioSource = particle.GetComponent<AudioSource>();
				if (!audioSource.isPlaying)
				{
					audioSource.Play();
				}
			}

			yield return new WaitForSeconds(duration);
		}
	}

	public void Begin()
	{


		loop = true;
		transform.position = GetFingerPosition();

		StartCoroutine(Emit_Randomly());

	}

	public void End()
	{
		loop = false;
	}
	
	
	// Update is called once per frame
	void Update () {

	}
	#endregion

	#region MOVE
	// any detail, any configuration settings
	void Move()
	{
		transform.position = GetFingerPosition();
	}
	#endregion

	// special thing, should transform the data format when update
	// general gesture object controller should not know this all the time
	Vector3 GetFingerPosition()
	{
		Vector3 pos = gesturePos;
		return Camera.main.ScreenToWorldPoint(pos);
	}

	public void UpdateGesture(bool exist, Vector2 pos, float size)
	{
		if (exist)
		{
			gesturePos.x = pos.x;
			gesturePos.y = pos.y;
			// A larger hand size gives a smaller depth; a size of 900 gives 22 - 1 = 21.
			gesturePos.z = 22f - Mathf.Sqrt(size) / 30;
			// Starts the emit coroutine only once; loop stays true until the object is enabled or
			// disabled again.
			if (!loop)
			{
				Begin();
			}
			Move();
		}
		else
		{
			End();
		}
	}

	/// <summary>
	/// Resetting loop lets the next detection start the coroutine again after a disable.
	/// </summary>
	private void OnEnable()
	{
		loop = false;
	}
	private void OnDisable()
	{
		loop = false;
	}
}
