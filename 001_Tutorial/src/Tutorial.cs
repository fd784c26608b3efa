/*
 * Runs a scripted tutorial as a queue of steps, one at a time. Start plays an intro clip and hooks
 * the camera's intro-complete event, which sets the clock that GetNextStep waits on. Each frame,
 * Update waits for the intro to finish. It then starts the next due step by applying its camera,
 * sound, target marker and gesture image and calling the step's Start, and it drives camera zoom,
 * the gesture hint and the step's own Update. A step ends only once the audio source is silent and
 * IsExpired reports true, after which its feedback clip plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Tutorial : MonoBehaviour
{
	public Texture2D dragImage;
	public Texture2D scaleImage;
	public Texture2D rotateImage;
	public Texture2D tapImage;
	public Texture2D doubleTapImage;
	public Texture2D fingerImage;
	public Texture2D arrowRightImage;
	public Texture2D arrowRightUpImage;
	public Texture2D arrowRightDownImage;
	public GUITexture gestureGuiTexture;
	public UILabel narrationLabel;
	public AudioClip[] successSounds;
	public AudioClip[] wrongLocationSounds;
	public AudioClip[] wrongUnitSounds;
	public AudioClip[] wrongOrderSounds;
	public AudioClip introClip;
	
	/// <summary>
	/// Pending steps in play order; GetNextStep takes and removes the first one.
	/// </summary>
	List<TutorialStep> steps = new List<TutorialStep>();
	
	public Texture2D[] textures;
	
	private TutorialAnimation currentAnimation;
	/// <summary>
	/// Opacity of the gesture hint, eased toward desiredGestureAlpha at the end of Update with
	/// gestureAlphaSpeed as the SmoothDamp velocity.
	/// </summary>
	private float currentGestureAlpha;
	private float desiredGestureAlpha;
	private float gestureAlphaSpeed;
	/// <summary>
	/// Viewport offset subtracted from the hint's position, set in Start.
	/// </summary>
	private Vector2 tapHotSpot;
	
	private float animationLength;
	/// <summary>
	/// MaxValue keeps GetNextStep from returning any step until the camera's intro-complete event
	/// stores a real time here; after that it holds the time the last step ended.
	/// </summary>
	private float stepCompleteTime = float.MaxValue;
	/// <summary>
	/// The step being run; null between steps, which is when Update asks GetNextStep for another.
	/// </summary>
	private TutorialStep currentStep;
	
	// Animation
	float currentAnimationVelocityX;
	float currentAnimationVelocityY;
	float currentAnimationVelocityZ;
	/// <summary>
	/// Gesture point in world space, or in screen pixels for a step with IsScreenPositioned.
	/// </summary>
	private Vector3 gestureWorldPos;
	/// <summary>
	/// Seconds left in the move toward AnimationEndWorldPos, used as the shrinking SmoothDamp
	/// smooth time.
	/// </summary>
	private float animationTimeRemaining;
	/// <summary>
	/// Time at which the gesture replays; 0 means no replay is scheduled.
	/// </summary>
	private float restartAnimationTime;
	
	private TutorialTarget tutorialTarget;
	
	/// <summary>
	/// Zoom the camera is easing toward; 0 means no zoom easing is in progress.
	/// </summary>
	private float desiredCameraZoom;
	private float cameraZoomVelocity;
	private float cameraZoomTimeRemaining;
	
    public enum TutorialAnimation
    {
        None,
        Tap,
        DoubleTap,
        Drag,
        Twist,
        Pinch,
        ArrowRight,
        ArrowDownRight,
        ArrowUpRight
    }

	/// <summary>
	/// One tutorial stage, set up through its properties and OnStart; Tutorial calls Start once,
	/// then Update each frame, and polls IsExpired until it returns true.
	/// </summary>
	public class TutorialStep
	{		
		public enum Feedback
		{
			None,
			Success,
			WrongUnit,
			WrongLocation,
			WrongOrder
		}

		/// <summary>
		/// Either way the step's camera eases to CameraTargetPos, CameraZoom and CameraFacing as the
		/// step starts and holds there until the player moves it.
		/// </summary>
		public enum CameraAnimationType
		{
			Regular,
			Hold
		}

		/// <summary>
		/// Smooth time for the narration fade, reduced by the frame time on each frame of the fade.
		/// </summary>
		private float narrationTextFadeoutTimeRemaining = 5f;
		
		private float previousShowPromptTime;
		private float startTime;
		private float numNarrationChars;
		private int previousNumCharsToShow;
		private float narrationTextAlpha;
		private float narrationTextFadeoutSpeed;
		/// <summary>
		/// Shared by all steps: Start sets it so that a fade still running from an earlier step
		/// stops and leaves the label to the new narration.
		/// </summary>
		private static bool clearFade;

		public TutorialStep()
		{
			Animation = TutorialAnimation.None;
			// MinValue makes the first Update show PromptText at once.
			this.previousShowPromptTime = float.MinValue;
			CurrentFeedback = Feedback.None;
			SuccessFeedbackOnComplete = true;
			AnimationRestartTime = 3f;
		}
		
		public Tutorial Tutorial { get; set; }
		/// <summary>
		/// Completion test; null leaves the step to end by FixedDuration alone.
		/// </summary>
		public Func<TutorialStep, bool> IsComplete { get; set; }
		public Action<TutorialStep> OnStart { get; set; }
		
		public TutorialAnimation Animation { get; set; }
		
		public Vector3 AnimationStartWorldPos { get; set; }
		public Vector3 AnimationEndWorldPos { get; set; }
		public float AnimationDuration { get; set; }
		public string PromptText { get; set; }
		public Vector3 CameraTargetPos { get; set; }
		public Vector3 CameraFacing { get; set; }
		
		public float CameraZoom { get; set; }
		public CameraAnimationType CameraAnimation { get; set; }

        /// <summary>
        /// Seconds GetNextStep waits after the previous step ended, or after the intro completed,
        /// before starting this step.
        /// </summary>
        public float Time { get; set; }

        /// <summary>
        /// Seconds after Start at which the step counts as expired; when it is zero and IsComplete
        /// is null, Start fills it with the StartSound length.
        /// </summary>
        public float FixedDuration { get; set; }

        /// <summary>
        /// When true, any expiry sets Success, so Tutorial plays a success clip as the step ends.
        /// </summary>
        public bool SuccessFeedbackOnComplete { get; set; }

		public bool ShowTarget { get; set; }
		public bool LockPan { get; set; }
		public bool LockZoom { get; set; }
		public AudioClip StartSound { get; set; }
		/// <summary>
		/// When true, the gesture's start and end positions are read as screen pixels, not world
		/// points.
		/// </summary>
		public bool IsScreenPositioned { get; set; }
		
		/// <summary>
		/// Pause in seconds between the end of a gesture move and its replay.
		/// </summary>
		public float AnimationRestartTime { get; set; }
		
		/// <summary>
		/// Peak scale of the target marker; 0 gives 10.
		/// </summary>
		public float ShowTargetSize { get; set; }
		
		public float TimeElapsed { get; set; }
		
		public string NarrationText { get; set; }
		/// <summary>
		/// Seconds over which the narration is typed out; 0 with a StartSound takes the sound's
		/// length.
		/// </summary>
		public float NarrationTextDuration { get; set; }
		
		/// <summary>
		/// Not a plain read: each call runs IsComplete and may set CurrentFeedback to Success, and
		/// Tutorial evaluates it only while its audio source is silent.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				bool isComplete = (IsComplete != null) && IsComplete(this);
				// A FixedDuration of 0 means no time limit, unless there is no completion test: such a
				// step, with no clip or a silent one, ends on the first check.
				bool isFixedDurationComplete = (FixedDuration != 0 || IsComplete == null) && ((UnityEngine.Time.time - startTime) >= FixedDuration);
				bool isExpired = (isComplete || isFixedDurationComplete);
				
				if((isComplete || isFixedDurationComplete) && SuccessFeedbackOnComplete)
				{
					CurrentFeedback = Feedback.Success;
				}
				
				return isExpired;
			}
		}
		
		public Feedback CurrentFeedback { get; set; }
		
		/// <summary>
		/// Called by Tutorial after OnStart and after Tutorial's own setup; a zero CameraTargetPos
		/// or CameraZoom leaves that camera setting alone. startTime is taken last, and
		/// FixedDuration, TimeElapsed and the narration timing all count from it.
		/// </summary>
		public void Start()
		{
			if(!string.IsNullOrEmpty(NarrationText))
			{
				clearFade = true;
				if(NarrationTextDuration == 0 && StartSound != null)
				{
					NarrationTextDuration = StartSound.length;
				}
				
				numNarrationChars = NarrationText.Length;
				Tutorial.narrationLabel.color = new Color(1f, 1f, 1f, 1f);
				Tutorial.narrationLabel.text = string.Empty;
			}
			
			// A step with no completion test and no set duration lasts as long as its start sound.
			if(IsComplete == null && FixedDuration == 0)
			{
				if(StartSound != null)
				{
					FixedDuration = StartSound.length;
				}
			}
			
			if(CameraTargetPos != Vector3.zero)
			{
				if(BattleGlobals.Instance.CameraController.IsViewLocked)
				{
					BattleGlobals.Instance.CameraController.UnlockView();
				}
				
				BattleGlobals.Instance.CameraController.IsChoreographed = true;
				BattleGlobals.Instance.CameraController.MoveTo(CameraTargetPos);
			}
			
			if(CameraZoom != 0)
			{
				BattleGlobals.Instance.CameraController.IsChoreographed = true;
				BattleGlobals.Instance.CameraController.Zoom = CameraZoom;
			}
            startTime = UnityEngine.Time.time;
		}
		
		/// <summary>
		/// Runs each frame while this step is current: it repeats PromptText as a popup every 6
		/// seconds and types out the narration.
		/// </summary>
		public void Update()
		{
			this.TimeElapsed = UnityEngine.Time.time - startTime;
			
			if(this.PromptText != null && (UnityEngine.Time.time - previousShowPromptTime) >= 6)
			{
				BattleGlobals.Instance.BattleGUI.ShowPopupMessage(this.PromptText);
				previousShowPromptTime = UnityEngine.Time.time;
			}
			
			if(!string.IsNullOrEmpty(NarrationText))
			{
				var elapsed = TimeElapsed;
				
				
				// Once the duration has passed, the full text is shown and NarrationText is
				// cleared, so this block stops running and the fade starts only once. The
				// coroutine runs on BattleGlobals.Instance because a TutorialStep is not a
				// MonoBehaviour.
				if(elapsed > this.NarrationTextDuration)
				{
					this.Tutorial.narrationLabel.text = this.NarrationText;
					this.NarrationText = null;
					BattleGlobals.Instance.StartCoroutine(FadeOutNarrationText());
				}
				else
				{
					// Characters shown grow in step with time: 40 characters over 4 seconds give
					// 10 characters after 1 second and 20 after 2.
					var percent = elapsed / NarrationTextDuration;
					int charsToShow = (int)(percent * numNarrationChars);
					
					if(charsToShow != previousNumCharsToShow)
					{
						if(charsToShow > 0)
						{
							this.Tutorial.narrationLabel.text = NarrationText.Substring(0, charsToShow); 
						}
						else
						{
							this.Tutorial.narrationLabel.text = string.Empty;
						}
						previousNumCharsToShow = charsToShow;
					}
				}
			}
		}

		/// <summary>
		/// Fades the label's alpha from 1 toward 0 with SmoothDamp. It stops early when a later
		/// step's Start sets clearFade, or once alpha is snapped to 0.
		/// </summary>
		IEnumerator FadeOutNarrationText()
		{	
			// StartCoroutine runs this up to the first yield at once, so the flag is cleared
			// before any later Start can set it.
			clearFade = false;
			narrationTextAlpha = 1f;
			Tutorial.narrationLabel.color = new Color(1f, 1f, 1f, 1f);
			while(narrationTextAlpha > 0)
			{
				if(clearFade)
				{
					break;
				}
				
				narrationTextAlpha = Mathf.SmoothDamp(narrationTextAlpha, 0f, ref narrationTextFadeoutSpeed, narrationTextFadeoutTimeRemaining);
				narrationTextFadeoutTimeRemaining -= UnityEngine.Time.deltaTime;
				
				Tutorial.narrationLabel.color = new Color(1f, 1f, 1f, narrationTextAlpha);
				
				if(narrationTextAlpha <= float.Epsilon)
				{
					narrationTextAlpha = 0f;
				}
				
				yield return null;
			}
		}
	}

	/// <summary>
	/// The intro-complete handler is what lets the first step begin, since until it runs
	/// stepCompleteTime is MaxValue.
	/// </summary>
	private void Start()
	{
        Globals.Instance.IsTutorial = true;
		
		// These are screen fractions: with a 1000-pixel width, x is -0.035, so subtracting it
		// moves the hint 35 pixels right, and y moves it 30 pixels down.
		tapHotSpot.x = -35f/Screen.width;
		tapHotSpot.y = 30f/Screen.height;
		
		BattleGlobals.Instance.CameraController.OnIntroComplete += () => 
		{
			stepCompleteTime = Time.time;
		};
		
		tutorialTarget = GetComponentInChildren<TutorialTarget>();
		tutorialTarget.gameObject.SetActive(false);
		
		PlayClip(introClip);
	}
	
	/// <summary>
	/// Queues a step at the end and links it back to this Tutorial, whose narration label the
	/// step's Start and Update write to.
	/// </summary>
	public void AddStep(TutorialStep step)
	{
		step.Tutorial = this;
		steps.Add(step);
	}

	/// <summary>
	/// Blocks while the intro clip plays, starts the next due step when none is current, advances
	/// the current step, and finally eases the gesture hint's opacity.
	/// </summary>
	void Update()
	{
		if(introClip != null)
		{
			if(audio.isPlaying)
			{
				return;
			}
			else
			{
				// The intro is cleared once it finishes, so this gate passes from then on, and
				// unused assets are unloaded to free the clip.
				audio.clip = introClip = null;
				Resources.UnloadUnusedAssets();
			}
		}
		
		{
	        if (currentStep == null)
	        {
				currentStep = GetNextStep();
				
	            if(currentStep != null)
	            {
	                // OnStart runs before the fields below are read, so it can still fill in
	                // positions, zoom and other settings.
	                if (currentStep.OnStart != null)
	                {
	                    currentStep.OnStart(currentStep);
	                }
					
					// A nonzero step zoom is eased toward over 2 seconds; 0 switches the easing
					// below off.
					if(currentStep.CameraZoom != 0)
					{
						desiredCameraZoom = currentStep.CameraZoom;
						cameraZoomVelocity = 0f;
						cameraZoomTimeRemaining = 2;
					}
					else
					{
						desiredCameraZoom = 0f;
					}

					
					audio.Stop();
					audio.clip = null;
					Resources.UnloadUnusedAssets();
					
					if(currentStep.StartSound != null)
					{
						PlayClip(currentStep.StartSound);
					}
						
					if(currentStep.ShowTarget)
					{
						tutorialTarget.gameObject.SetActive(true);
						
						if(currentStep.ShowTargetSize == 0)
							tutorialTarget.highScale = 10f;
						else
							tutorialTarget.highScale = currentStep.ShowTargetSize;
						
						tutorialTarget.Init();
						
						// The marker sits at the end position if one is set, else at the start, 1
						// unit above the terrain there.
						var targetPosition = currentStep.AnimationEndWorldPos == Vector3.zero ? currentStep.AnimationStartWorldPos : currentStep.AnimationEndWorldPos;
						tutorialTarget.transform.position = new Vector3(targetPosition.x, BattleGlobals.Instance.Heightfield.GetElevation(targetPosition) + 1f, targetPosition.z);
					}
					
					// These locks hold only for this step and are lifted when it ends.
					BattleGlobals.Instance.CameraController.IsZoomLocked = currentStep.LockZoom;
					BattleGlobals.Instance.CameraController.IsPanLocked = currentStep.LockPan;
					
					restartAnimationTime = 0f;
					
					if(currentStep.CameraFacing != Vector3.zero)
					{
						BattleGlobals.Instance.CameraController.IsChoreographed = true;
						BattleGlobals.Instance.CameraController.TargetFacing = currentStep.CameraFacing;
					}
					
					currentAnimationVelocityZ = currentAnimationVelocityY = currentAnimationVelocityX = 0f;
					currentAnimation = currentStep.Animation;
					
					// The hint fades in by raising desiredGestureAlpha and moves from
					// AnimationStartWorldPos over AnimationDuration.
					if(currentAnimation != TutorialAnimation.None)
					{
						desiredGestureAlpha = 1f;
						
						if(currentAnimation == TutorialAnimation.Tap)
						{
							gestureGuiTexture.texture = tapImage;
						}
						else if(currentAnimation == TutorialAnimation.DoubleTap)
						{
							gestureGuiTexture.texture = doubleTapImage;
						}
						else if(currentAnimation == TutorialAnimation.Drag)
						{
							gestureGuiTexture.texture = dragImage;
						}
						else if(currentAnimation == TutorialAnimation.Twist)
						{
							gestureGuiTexture.texture = rotateImage;
						}
						else if(currentAnimation == TutorialAnimation.Pinch)
						{
							gestureGuiTexture.texture = scaleImage;
						}
						else if(currentAnimation == TutorialAnimation.ArrowRight)
						{
							gestureGuiTexture.texture = arrowRightImage;
						}
						else if(currentAnimation == TutorialAnimation.ArrowDownRight)
						{
							gestureGuiTexture.texture = arrowRightDownImage;
						}
						else if(currentAnimation == TutorialAnimation.ArrowUpRight)
						{
							gestureGuiTexture.texture = arrowRightUpImage;
						}
						else
						{
							gestureGuiTexture.texture = fingerImage;
						}
						
						gestureWorldPos = currentStep.AnimationStartWorldPos;
						animationTimeRemaining = currentStep.AnimationDuration;
					}
					else
					{
						desiredGestureAlpha = 0f;
					}
					
					currentStep.Start();
				}
	        }
		}
        // Update any active steps
        if (currentStep != null)
        {
			// The smooth time shrinks by the frame time, so the zoom is set exactly to the target
			// after at most 2 seconds.
			if(desiredCameraZoom != 0)
			{
				BattleGlobals.Instance.CameraController.Zoom = Mathf.SmoothDamp(BattleGlobals.Instance.CameraController.Zoom, desiredCameraZoom, ref cameraZoomVelocity, cameraZoomTimeRemaining);
				cameraZoomTimeRemaining -= Time.deltaTime;
				
				if(cameraZoomTimeRemaining <= 0)
				{
					BattleGlobals.Instance.CameraController.Zoom = desiredCameraZoom;
					desiredCameraZoom = 0f;
				}
			}
			
			if(currentStep.Animation != TutorialAnimation.None)
			{
				// A scheduled replay puts the hint back at the start and fades it in again.
				if(restartAnimationTime != 0f && Time.time >= restartAnimationTime)
				{
					gestureWorldPos = currentStep.AnimationStartWorldPos;
					animationTimeRemaining = currentStep.AnimationDuration;
					
					currentAnimationVelocityZ = currentAnimationVelocityY = currentAnimationVelocityX = 0f;
					
					restartAnimationTime = 0f;
					desiredGestureAlpha = 1f;
				}
				
				// Only steps with an end position move the hint; when the move time runs out, a
				// replay is scheduled AnimationRestartTime later and the hint fades out.
				if(currentStep.AnimationEndWorldPos != Vector3.zero && animationTimeRemaining > 0)
				{
					gestureWorldPos.x = Mathf.SmoothDamp(gestureWorldPos.x, currentStep.AnimationEndWorldPos.x, ref currentAnimationVelocityX, animationTimeRemaining);
					gestureWorldPos.y = Mathf.SmoothDamp(gestureWorldPos.y, currentStep.AnimationEndWorldPos.y, ref currentAnimationVelocityY, animationTimeRemaining);
					gestureWorldPos.z = Mathf.SmoothDamp(gestureWorldPos.z, currentStep.AnimationEndWorldPos.z, ref currentAnimationVelocityZ, animationTimeRemaining);
					
					animationTimeRemaining -= Time.deltaTime;
				
					if(animationTimeRemaining <= 0)
					{
						restartAnimationTime = Time.time + currentStep.AnimationRestartTime;
						desiredGestureAlpha = 0f;
					}
				}
				
				Vector3 screenpos = Vector3.zero;
				
				// Screen-positioned hints use their x and y as pixels directly; others are
				// projected through the main camera.
				if(currentStep.IsScreenPositioned)
				{
					screenpos = new Vector3(gestureWorldPos.x, gestureWorldPos.y, 1f);
				}
				else
				{
					screenpos = Camera.main.WorldToScreenPoint(gestureWorldPos);
				}
				
				// GUITexture positions are viewport fractions, so pixels are divided by the screen
				// size before the hot-spot offset is applied.
				gestureGuiTexture.transform.position = new Vector3(
						screenpos.x/Screen.width-tapHotSpot.x,
						screenpos.y/Screen.height-tapHotSpot.y,
						0);
			}
			
            currentStep.Update();
			
			// IsExpired is evaluated only when no clip is playing, so a step cannot end while its
			// start sound or a feedback clip is still playing.
			if(!audio.isPlaying && currentStep.IsExpired)
			{
				AnnounceFeedback(currentStep.CurrentFeedback);
				currentStep.CurrentFeedback = TutorialStep.Feedback.None;
				
				stepCompleteTime = Time.time;
				currentStep = null;
				
				tutorialTarget.gameObject.SetActive(false);
				BattleGlobals.Instance.CameraController.IsZoomLocked = BattleGlobals.Instance.CameraController.IsPanLocked = false;
				desiredGestureAlpha = 0f;
			} 
			else if (!audio.isPlaying)
			{
				// While the step continues, feedback set on it is played once the audio goes
				// silent, then reset so it is not repeated.
				AnnounceFeedback(currentStep.CurrentFeedback);
				currentStep.CurrentFeedback = TutorialStep.Feedback.None;
			}
        }
		
		gestureGuiTexture.enabled = currentGestureAlpha > 0;
		
		// The hint pulses: it fades in, and once above 0.95 it snaps to 1 and starts fading out;
		// below 0.05 it snaps to 0, and for a hint with no end position a replay is set 3 seconds
		// later.
		if(currentGestureAlpha != desiredGestureAlpha)
		{
			currentGestureAlpha = Mathf.SmoothDamp(currentGestureAlpha, desiredGestureAlpha, ref gestureAlphaSpeed, .5f);
			gestureGuiTexture.color = new Color(0.5f, 0.5f, 0.5f, currentGestureAlpha);
			
			if(currentGestureAlpha > 0.95f)
			{
				currentGestureAlpha = 1f;
				desiredGestureAlpha = 0f;
			}
			else if(desiredGestureAlpha == 0 && currentGestureAlpha < 0.05f)
			{
				currentGestureAlpha = 0f;
				if(currentStep != null && currentStep.AnimationEndWorldPos == Vector3.zero)
				{
					restartAnimationTime = Time.time + 3;
				}
			}
		}
		
		
	}

	/// <summary>
	/// Plays the item GetRandomItem picks from the clip array matching the feedback; None plays
	/// nothing.
	/// </summary>
	void AnnounceFeedback(TutorialStep.Feedback feedback)
	{
		if(feedback == TutorialStep.Feedback.Success)
		{
			PlayClip(successSounds.GetRandomItem());
		}
		else if(feedback == TutorialStep.Feedback.WrongLocation)
		{
			PlayClip(wrongLocationSounds.GetRandomItem());
		}
		else if(feedback == TutorialStep.Feedback.WrongOrder)
		{
			PlayClip(wrongOrderSounds.GetRandomItem());
		}
		else if(feedback == TutorialStep.Feedback.WrongUnit)
		{
			PlayClip(wrongUnitSounds.GetRandomItem());
		}
	}

	/// <summary>
	/// Replaces whatever clip the single audio source holds and plays it from the start; the intro,
	/// start sounds and feedback all share this source, which the isPlaying checks rely on.
	/// </summary>
	void PlayClip(AudioClip clip)
	{
		audio.clip = clip;
		audio.Play();
	}
	
    /// <summary>
    /// Returns and removes the first queued step once its Time has passed since stepCompleteTime
    /// and no clip is playing; otherwise it returns null. For a step with Time 2 and
    /// stepCompleteTime 10, it is returned from Time.time 12.
    /// </summary>
    TutorialStep GetNextStep()
    {
        TutorialStep nextStep = null;
        
        if (this.steps.Count > 0 && Time.time - stepCompleteTime >= this.steps[0].Time && !this.audio.isPlaying)
        {
			nextStep = this.steps[0];
			this.steps.RemoveAt(0);
        }
        return nextStep;
    }
}
