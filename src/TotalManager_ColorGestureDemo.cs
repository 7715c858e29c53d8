/*
 * Runs a gesture-driven demo as a cycle of stages and slides each stage's instruction panel open
 * and shut. Start keeps only the enabled stages, shows the first one, collects each stage's
 * gesture titles and shrinks its panel. Each processed gesture goes to GestureProcessedCallback,
 * and an "okay" gesture held for over a second advances the stage. When a shockwave effect is
 * assigned, the new stage only appears once that effect reports it has finished. Each instruction
 * panel stores its full size in its GameObject name, so the show and hide tweens can restore that
 * size later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TotalManager_ColorGestureDemo : MonoBehaviour
{
	/// <summary>
	/// One demo scene: its scenario objects, its UI, an optional instruction panel and the gesture
	/// titles gathered for it at start.
	/// </summary>
	[System.Serializable]
	public class Stage
	{
		public string Name;
		public bool Enabled;
		public GameObject Scenario;
		public GameObject UI;
		public RectTransform Instructions; // null if this stage doesn't need instruction!
		/// <summary>
		/// Filled by _InitValidGestureTitles, which only appends, so the serialized list must exist
		/// and may end up with duplicate titles.
		/// </summary>
		public List<DetectedGesture.GestureTitle> ValidGestureTitles;
		/// <summary>
		/// Turns the scenario and UI on or off, skipping whichever is unassigned, and plays the
		/// switch sound only when turning on. It reads the static Instance, so it needs the manager
		/// to exist first.
		/// </summary>
		public void Active(bool flag)
		{
			if (Scenario != null)
			{
				Scenario.SetActive(flag);
			}
			if (UI != null)
			{
				UI.SetActive(flag);
			}
			// A stage turned off plays no sound.
			if (flag == true && TotalManager_ColorGestureDemo.Instance.StageSwitchAudio != null)
			{
				TotalManager_ColorGestureDemo.Instance.StageSwitchAudio.Play();
			}
		}
	}
	public delegate void OnTransformComplete();

	/// <summary>
	/// Set in the constructor and read by Stage.Active and _SwitchStage.
	/// </summary>
	public static TotalManager_ColorGestureDemo Instance = null;
	private float m_FirstTapBackTime = 0f;
	private float m_AverageDeltaTime = 0f;
	public Stage[] StageArray = null;
	private List<Stage> m_EnabledStageList = null;
	private int m_CurrentStageIndex = 0;
	public AudioSource StageSwitchAudio = null;
	public CameraFilterPack_Distortion_ShockWaveManual StageSwitchEffect = null;
	/// <summary>
	/// Reset to the current time on every callback that is not a confident change-stage gesture, so
	/// it marks when the current hold began.
	/// </summary>
	private float m_GestureBeganTime = 0f;
	private DetectedGesture.GestureTitle m_Gesture_ChangeStage = DetectedGesture.GestureTitle.okay;
	private float m_TimeThreshold = 1f;
	/// <summary>
	/// Blocks more switches from one continuous hold until a different gesture is seen.
	/// </summary>
	private bool m_GestureJustTriggered = false;
	[SerializeField()]
	private GameObject m_WelcomeMessageObject = null;

	// instructions
	public float InstructionExpandDuration;
	public float InstructionShrinkDuration;
	public int InstructionShrinkWidth;
	public int InstructionShrinkHeight;
	public Ease InstructionExpandEaseType;
	public Ease InstructionShrinkEaseType;
	public float InstructionFinalAlpha;
	public Ease InstructionAlphaEaseType;
    /// <summary>
    /// Non-null while a panel is shown or shrinking; OnInstructionButtonClicked uses this to choose
    /// between hiding and showing.
    /// </summary>
    private RectTransform m_CurrentInstruction = null;
	private bool m_IsInstructionMoving = false;
	public Button m_InstructionButton = null;

	public TotalManager_ColorGestureDemo()
	{
		Instance = this;
	}

	/// <summary>
	/// Snaps the current stage's panel to the shrunk size with no tween, first saving its full size
	/// in its name. It also clears the moving flag, which cancels the guard used by the tweened
	/// show and hide.
	/// </summary>
	private void HideCurrentInstructionImmediately()
	{
        m_CurrentInstruction = m_EnabledStageList[m_CurrentStageIndex].Instructions;
		if (m_CurrentInstruction != null)
		{
			Image backGroundImage = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<Image>();
			RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();

			string objectName = m_CurrentInstruction.gameObject.name;
			string[] parts = objectName.Split('_');
			float rWidth = 1f;
			float rHeight = 1f;
			// A name with two parts has not stored a size yet, so the current rect is taken as the
			// full size and added to the name.
			if (parts.Length == 2)
			{
				m_CurrentInstruction.gameObject.name = string.Format("{0}_{1}_{2}_{3}", parts[0], parts[1], m_CurrentInstruction.rect.width, m_CurrentInstruction.rect.height);
				rWidth = m_CurrentInstruction.rect.width;
				rHeight = m_CurrentInstruction.rect.height;
            }
			else if (parts.Length == 4)
			{
				// Names with four parts already hold the full size from an earlier call.
				rWidth = float.Parse(parts[2]);
				rHeight = float.Parse(parts[3]);
			}
			m_CurrentInstruction.sizeDelta = new Vector2(InstructionShrinkWidth, InstructionShrinkHeight);
			if (backGroundImage != null)
			{
				backGroundImage.color = new Color(backGroundImage.color.r, backGroundImage.color.g, backGroundImage.color.b, 0);
			}
			if (backGroundImageRect != null)
			{
				// The background scales so it matches the shrunk panel; a 100-wide shrink of a
				// 400-wide panel gives an xScale of 0.25.
				float xScale = InstructionShrinkWidth / rWidth;
				float yScale = InstructionShrinkHeight / rHeight;
				backGroundImageRect.localScale = new Vector3(xScale, yScale, 1f);
			}
			m_CurrentInstruction = null;
			m_IsInstructionMoving = false;
		}
		if (m_InstructionButton != null)
		{
			m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.disabledSprite;
		}
	}

	/// <summary>
	/// Tweens the shown panel down to the shrink size, fades and scales its background, and runs
	/// the callback when the size tween ends. With no panel shown, the callback runs at once.
	/// </summary>
	private void HideCurrentInstruction(OnTransformComplete callback)
	{
		// A tween already running makes the call do nothing, and the callback does not run.
		if (m_IsInstructionMoving) { return; }
		if (m_CurrentInstruction != null)
		{
			m_IsInstructionMoving = true;
			// change name
			string objectName = m_CurrentInstruction.gameObject.name;
			string[] parts = objectName.Split('_');
			if (parts.Length == 2)
			{
				m_CurrentInstruction.gameObject.name = string.Format("{0}_{1}_{2}_{3}", parts[0], parts[1], m_CurrentInstruction.rect.width, m_CurrentInstruction.rect.height);
			}
			Image backGroundImage = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<Image>();
			RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();

			float xScale = InstructionShrinkWidth / m_CurrentInstruction.rect.width;
			float yScale = InstructionShrinkHeight / m_CurrentInstruction.rect.height;

			// A local copy lets OnComplete clear m_CurrentInstruction while the lambdas keep their
			// own target.
			RectTransform instruction = m_CurrentInstruction;
			DOTween.To(() => instruction.sizeDelta, x => instruction.sizeDelta = x, new Vector2(InstructionShrinkWidth, InstructionShrinkHeight), InstructionShrinkDuration)
				.SetEase(InstructionShrinkEaseType)
				.OnComplete(() => {
					m_IsInstructionMoving = false;
					m_CurrentInstruction = null;
					if (callback != null) { callback(); }
				})
				.Play();
			if (backGroundImage != null)
			{
				DOTween.To(()=> backGroundImage.color, x=> backGroundImage.color = x, new Color(backGroundImage.color.r, backGroundImage.color.g, backGroundImage.color.b, 0), InstructionShrinkDuration)
					.SetEase(InstructionAlphaEaseType)
					.Play();
			}
			if (backGroundImageRect != null)
			{
				DOTween.To(() => backGroundImageRect.localScale, x => backGroundImageRect.localScale = x, new Vector3(xScale, yScale, 1f), InstructionShrinkDuration)
					.SetEase(InstructionShrinkEaseType)
					.Play();
			}
		}
		else
		{
			if (callback != null) { callback(); }
		}
		if (m_InstructionButton != null)
		{
			m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.disabledSprite;
		}
	}

	/// <summary>
	/// Expands the current stage's panel back to the full size stored in its name, fades the
	/// background to InstructionFinalAlpha and scales it back to 1. The name must already hold four
	/// parts, which HideCurrentInstructionImmediately adds at start and on every switch.
	/// </summary>
	private void ShowInstruction(OnTransformComplete callback)
	{
		if (m_IsInstructionMoving) { return; }
		Stage stage = m_EnabledStageList[m_CurrentStageIndex];
		if (stage.Instructions != null)
		{
			m_CurrentInstruction = stage.Instructions;
			string objectName = m_CurrentInstruction.gameObject.name;
            string[] parts = objectName.Split('_');
			// By this point m_CurrentInstruction is already set, so a later click goes down the
			// hide path.
			if (parts.Length != 4) { return; }
			float rWidth = float.Parse(parts[2]);
			float rHeight = float.Parse(parts[3]);
			m_IsInstructionMoving = true;
			Image backGroundImage = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<Image>();
			RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();

			DOTween.To(() => stage.Instructions.sizeDelta, x => stage.Instructions.sizeDelta = x, new Vector2(rWidth, rHeight), InstructionExpandDuration)
				.SetEase(InstructionExpandEaseType)
				.OnComplete(()=> {
					m_IsInstructionMoving = false;
					if (callback != null) { callback(); }
				})
				.Play();
			if (backGroundImage != null)
			{
				DOTween.To(()=> backGroundImage.color, x=> backGroundImage.color = x, new Color(backGroundImage.color.r, backGroundImage.color.g, backGroundImage.color.b, InstructionFinalAlpha), InstructionExpandDuration)
					.SetEase(InstructionAlphaEaseType)
					.Play();
			}
			if (backGroundImageRect != null)
			{
				DOTween.To(() => backGroundImageRect.localScale, x => backGroundImageRect.localScale = x, new Vector3(1f, 1f, 1f), InstructionExpandDuration)
					.SetEase(InstructionExpandEaseType)
					.Play();
			}
			if (m_InstructionButton != null)
			{
				m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.pressedSprite;
			}
		}
	}

	/// <summary>
	/// Toggles the current stage's panel between shown and hidden.
	/// </summary>
	public void OnInstructionButtonClicked()
	{
		if (m_CurrentInstruction != null)
		{
			HideCurrentInstruction(null);
		}
		else
		{
			ShowInstruction(null);
		}
	}

	//BE CAREFUL!!! This methond sequence is fixed that awake->OnEnable->start->update->....
	private void Awake()
	{
		// With vSync off, the target frame rate applies; -1 requests the platform default.
		_LockFPS(-1);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Subscriptions are made in Awake and removed in OnDestroy, so each event gets one handler
		// per instance.
		GarviNiaColorGesture.OnGestureProcessed += GestureProcessedCallback;
		CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished += EffectFinishedCallback;
	}

	private void OnDestroy()
	{
		GarviNiaColorGesture.OnGestureProcessed -= GestureProcessedCallback;
		CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished -= EffectFinishedCallback;
	}

	private void Start()
	{
		// The enabled list must exist before a stage can be activated or its panel hidden.
		_InitStageList();
		_ActiveStage(m_CurrentStageIndex);
		_InitValidGestureTitles();
		HideCurrentInstructionImmediately();
		StartCoroutine(_ShowWelcomeMessageThenHide());
	}

	private void _InitStageList()
	{
		m_EnabledStageList = new List<Stage>();
		for (int s = 0; s < StageArray.Length; ++s)
		{
            if (StageArray[s].Enabled == true)
			{
				m_EnabledStageList.Add(StageArray[s]);
			}
			// Every stage starts off, disabled ones included, and only the current enabled stage
			// is turned back on.
			StageArray[s].Active(false);
		}
	}

	IEnumerator _ShowWelcomeMessageThenHide()
	{
		m_WelcomeMessageObject.SetActive(true);
		Image welcomeImage = m_WelcomeMessageObject.GetComponent<Image>();
		float currentTime = Time.time;
		float maximumTime = 8f;
		float solidTime = 5f;
        // The image stays solid for five seconds and then fades over three; at 6.5 s, alpha = 1 −
        // 1.5 × (1/3) = 0.5.
        float colorAlphaChange = 1f / (maximumTime - solidTime);
		yield return new WaitForSeconds(solidTime);
		// Frame timing can skip the last step, so the object is turned off after the loop rather
		// than faded to exactly zero.
		while (Time.time - currentTime >= solidTime && Time.time - currentTime < maximumTime)
		{
			yield return new WaitForEndOfFrame();
			welcomeImage.color = new Color(welcomeImage.color.r, welcomeImage.color.g, welcomeImage.color.b, 1f - (Time.time - currentTime - solidTime) * colorAlphaChange);
		}
		m_WelcomeMessageObject.SetActive(false);
	}

	/// <summary>
	/// Collects the gesture of every interaction on every GestureObject under each enabled stage's
	/// scenario; a null Scenario would throw here.
	/// </summary>
	private void _InitValidGestureTitles()
	{
		for(int s = 0; s < m_EnabledStageList.Count; ++s)
		{
			GestureObject[] gestureObjectArray = m_EnabledStageList[s].Scenario.GetComponentsInChildren<GestureObject>();
			for (int i = 0; i < gestureObjectArray.Length; ++i)
			{
				for(int n = 0; n < gestureObjectArray[i].AllInteractions.Count; ++n)
				{
					DetectedGesture.GestureTitle primitiveTitle = gestureObjectArray[i].AllInteractions[n].Gesture;
					m_EnabledStageList[s].ValidGestureTitles.Add(primitiveTitle);
				}
			}
		}
	}

	private void _LockFPS(int fps)
	{
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = fps;
	}

	private void Update()
	{
		if(_DetectExit() == true)
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Runs after each processed gesture. A confident (≥ 0.5) change-stage gesture held longer than
	/// m_TimeThreshold switches the stage once, and the latch resets only when a different gesture
	/// title is detected.
	/// </summary>
	public void GestureProcessedCallback()
	{
		if(this.isActiveAndEnabled == false) { return; }
		if(GarviNiaColorGesture.FirstGesture.Exists == true &&
			GarviNiaColorGesture.FirstGesture.Title == m_Gesture_ChangeStage && GarviNiaColorGesture.FirstGesture.Confidence >= 0.5f)
		{
			// The timer starts from the last callback that did not match, so a hold of under one
			// second never triggers.
			if(Time.time - m_GestureBeganTime > m_TimeThreshold && m_GestureJustTriggered == false)
			{
				_SwitchStage();
			}
		}
		else
		{
			m_GestureBeganTime = Time.time;
			if(GarviNiaColorGesture.FirstGesture.Exists == true &&
				GarviNiaColorGesture.FirstGesture.Title != m_Gesture_ChangeStage)
			{
				// A callback with no gesture resets the timer but keeps the latch set.
				m_GestureJustTriggered = false;
			}
		}

	}

	/// <summary>
	/// Moves to the next enabled stage, wrapping to 0 after the last one. With one enabled stage
	/// the index does not change and the method returns early.
	/// </summary>
	private void _SwitchStage()
	{
		HideCurrentInstructionImmediately();
		int backupStage = m_CurrentStageIndex;
		m_CurrentStageIndex += 1;
		if(m_CurrentStageIndex >= m_EnabledStageList.Count)
		{
			m_CurrentStageIndex = 0;
		}
		if(backupStage == m_CurrentStageIndex)
		{
			return ;
		}
        HideCurrentInstructionImmediately();
		// With an effect, the stage is activated later by EffectFinishedCallback, after the effect
		// ends.
		if(Instance.StageSwitchEffect != null)
		{
			Instance.StageSwitchEffect.TriggerOnce();
		}
		else
		{
			_ActiveStage(m_CurrentStageIndex);
		}
		m_GestureJustTriggered = true;
	}

	/// <summary>
	/// Turns on the given stage first, then turns off every other enabled stage.
	/// </summary>
	private void _ActiveStage(int stage)
	{
		m_EnabledStageList[stage].Active(true);
		for(int s = 0; s < m_EnabledStageList.Count; ++s)
		{
			if(s != stage)
			{
				m_EnabledStageList[s].Active(false);
			}
		}
	}

	private void EffectFinishedCallback()
	{
		if(this.isActiveAndEnabled == false) { return; }
		_ActiveStage(m_CurrentStageIndex);
	}

	/// <summary>
	/// Keeps a moving average of frame time, 90% old and 10% new, and logs the resulting frame
	/// rate.
	/// </summary>
	private void _PrintFPS()
	{
		if(m_AverageDeltaTime != 0)
		{
			m_AverageDeltaTime = m_AverageDeltaTime * 0.9f + Time.deltaTime * 0.1f;
			Debug.Log("fps: " + (1f / m_AverageDeltaTime));
		}
		else
		{
			m_AverageDeltaTime = Time.deltaTime;
		}
	}

	/// <summary>
	/// On Android, a second Back press within one second of the first returns true; the first press
	/// shows a toast and starts the timer.
	/// </summary>
	private bool _DetectExit()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				if(Time.time - m_FirstTapBackTime < 1f)
				{
					return true;
				}
				else
				{
					GarviNiaColorGesture.Instance.MakeAndroidToast("Double tap back button to exit." , true);
					m_FirstTapBackTime = Time.time;
				}
			}
			return false;
		}
		else
		{
			return false;
		}
	}
}
