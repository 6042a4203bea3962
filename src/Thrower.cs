/*
 * Drives one athlete through a javelin throw, one phase at a time, as Dir.rules.Phase moves
 * through Starting, Running, Aiming and Overstepped. Taps, from buttons, the Space key or
 * SimulateInput replaying a CompetitionThrowRecord, only raise flags, and FixedUpdate or Update
 * consume them: alternating foot taps become run impulses, the throw press starts aiming and the
 * release computes the launch velocity. That velocity comes from run speed scaled by skill,
 * strength, equipment, rage, javelin and luck factors and then compressed. The result is written
 * into Dir.gm.CurrentThrowRecord before the javelin is handed over. Callbacks announce the start
 * of running, aiming and the throw, and purchase prices are derived from costCoins.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using GameAnalyticsSDK;


public class Thrower : MonoBehaviour2D
{
	public enum Foot {Any, Right, Left};

	public float runToThrowSpeedFactor = 1.4f;
	public float staticThrowSpeed = 12f;
	public float maxLuckFactor = 0.02f;

	public float moveForce = 365f;				// Amount of force added to move the throwers.
	public float runAnimationCycleMeters = 1f;

	//For Callbacks
	public System.Action StartRunningCallbacks;
	public System.Action StartAimingCallbacks;
	public System.Action ThrowCallbacks;

	// Thrower data
	public string throwerId;
	public int costCoins;
	public Sprite buyMenuPose;
	public Sprite wonPose;
	public Sprite lostPose;
	public Sprite runPose;
	public Sprite strengthPose;

	public AudioClip[] strengthTrainingSounds;
	public AudioClip[] speedTrainingSounds;

	public float hyperThrowVelocityLimit = 33.0f;
	public float superThrowVelocityLimit = 25.0f;
	public float fairThrowVelocityLimit = 17.5f;

	public int maxStrengthLevel = 20;
	public int maxSpeedLevel = 20;
	
	public int minThrowsBetweenRage = 1;
	public int minThrowsBetweenBunny = 1;
	
	public float rageThrowProbability = 1f;
	public float zenThrowProbability = 1f;
	public float bunnyThrowProbability = 1f;
	
	public float maxRageFactor = 2f;
	public float minRageFactor = 1.03f;
	public float minRageFactorThrowSpeed = 35f;

	public float constantTestThrowSpeed = 0;

	private bool grounded;							// Whether or not the player is grounded.
	private Vector3 groundedPosition;
	private float groundedTime;
	private float lastRunningSuccessTime = 0f;
	private float lastStepSoundPlayTime = 0f;		
	private Vector3 previousPosition;
	
	public Animator runAnimator;
	public Animator shoesRunAnimator;
	public GameObject aimVisualization;
	public GameObject aimShoesVisualization;
	public GameObject throwVisualization;
	public GameObject throwShoesVisualization;

	public AudioClip[] loudStepSounds;	
	public AudioClip[] silentStepSounds;	
	public AudioClip[] bunnyStepSounds;	

	public AudioClip[] slidingSounds;

	public AudioClip[] hyperThrowGrunts;
	public AudioClip[] superThrowGrunts;
	public AudioClip[] fairThrowGrunts;
	public AudioClip[] poorThrowGrunts;
	public AudioClip[] happyGrunts;
	
	public AudioClip[] rageBackgroundLoops;
	public AudioClip[] zenBackgroundLoops;
	public AudioClip[] bunnyBackgroundLoops;
	public AudioSource specialThrowBackgroundAudioSource;
	

	public Foot NextRunFoot {private set; get;}		// Which foot steps next
	private float runStartTime;
	private float currentRunSpeed;
	private float throwAimError;
	private float weighedAvgRunSpeed;
	private float lastDP;
	private float lastDT;
	private Vector3 posLastFrame;
	private Vector3 aimStartPos;
	private float aimStartTime;
	
	public AntiXiitFloat SuperSkill;
	public AntiXiitInt StrengthLevel;
	public AntiXiitInt SpeedLevel;
	

	private bool rageThrow;
	private bool zenThrow;
	private bool bunnyThrow;
	
	public GameObject javelinAttachPointRunning;
	public GameObject javelinAttachPointAiming;

    public ParticleSystem rageParticleSystem;
    public ParticleSystem bunnyParticleSystem;

	private float equipmentRunImproveFactor = 0f;
	private float equipmentThrowImproveFactor = 0f;
	private float equipmentAccuracyImproveFactor = 0f;

	private Transform _groundCheck;

	public bool throwButtonPressed = false;
	public bool throwButtonReleased = false;
	public bool leftStepButtonPressed = false;
	public bool rightStepButtonPressed = false;
	
	private CompetitionThrowRecord simulatedThrow = null;
	private float simulationStartTime = 0f;
	private int simulationTapIndex = 0;
	private bool simulationThrowbuttonPressed = false;
	private bool simulationThrowbuttonReleased = false;
	private Foot simulationNextSuccessFoot = Foot.Any;
	bool callbacksRegistered = false;
	
	/// <summary>
	/// Must be called for OnDestroy to unsubscribe; callbacksRegistered stops removing a handler
	/// that was never added.
	/// </summary>
	public void RegisterCallbacks()
	{
		Dir.rules.FinalScoreCallbacks += OnFinalScore;
		callbacksRegistered = true;
	}
	
	void OnDestroy()
	{
		if (callbacksRegistered)
			Dir.rules.FinalScoreCallbacks -= OnFinalScore;
	}
	
	/// <summary>
	/// Looked up lazily by child name and cached; Update casts a line from the body to this point
	/// to test for ground.
	/// </summary>
	public Transform GroundCheck
	{
		get
		{
			if (_groundCheck == null)
			{
				_groundCheck = transform.Find ("groundCheck");
			}
			
			return _groundCheck;
		}
	}	
	
	public string Description
	{
		get
		{
			return OurTools.Translate ("Thrower " + throwerId + " Description");
		}
	}
	
	/// <summary>
	/// With costCoins 1000: rage 500, bunny 750, zen 1000.
	/// </summary>
	public int GetRagePrice()
	{
		return (int)(costCoins * 0.5f);
	}
	
	public int GetBunnyPrice()
	{
		return (int)(costCoins * 0.75f);
	}
	
	public int GetZenPrice()
	{
		return (int)(costCoins * 1);
	}
	
	/// <summary>
	/// The price grows linearly from zero at level 1; level 3 with costCoins 1000 costs 1000*0.15*2
	/// = 300. Speed uses the same formula.
	/// </summary>
	public int GetStrengthPrice(int level)
	{
		return (int)(costCoins * 0.15f * (level - 1));
	}

	public int GetSpeedPrice(int level)
	{
		return (int)(costCoins * 0.15f * (level - 1));
	}
	
	public float GetCurrentRunSpeed()
	{
		return currentRunSpeed;
	}
	
	/// <summary>
	/// True while any of speed, strength, rage or zen can still be upgraded for this owned thrower.
	/// </summary>
	public bool IsLevelUpPossible()
	{
		Dictionary<string, object> throwerSaveItem = Dir.acco.OwnedThrowers[throwerId];
		int speed = Dir.acco.ThrowerSpeed(throwerSaveItem);
		int strength = Dir.acco.ThrowerStrength(throwerSaveItem);
		bool rageActive = Dir.acco.ThrowerRageActive(throwerSaveItem);
		bool zenActive = Dir.acco.ThrowerZenActive(throwerSaveItem);
		
		if (speed < maxSpeedLevel || strength < maxStrengthLevel || !rageActive || !zenActive)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Shoes start fully transparent and the factors are reset, so repeated calls don't pile up
	/// bonuses and a loadout without shoes shows none.
	/// </summary>
	public void SetEquipment(List<string> equipment)
	{
		SetShoeColor(new Color(1, 1, 1, 0));
		equipmentRunImproveFactor = 0f;
		equipmentThrowImproveFactor = 0f;

		for (int i=0; i < equipment.Count; i++)
		{
			JavelinEquipment eq = Dir.gm.GetEquipment(equipment[i]);
			equipmentRunImproveFactor += eq.runForceAdd;
			equipmentThrowImproveFactor += eq.throwForceAdd;

			switch (eq.equipmentType)
			{
				case EquipmentType.Shoes:
					SetShoeColor(eq.shoeColor);
					break;
				case EquipmentType.Javelin:
					SetJavelin(eq.javelinPrefab);
					break;
			}
		}
	}

	private void SetJavelin(JavelinController javelinPrefab)
	{
		// The previous javelin is destroyed so only one exists, and the new one sits at the
		// running hand point with no offset.
		if (Dir.javelin != null)
		{
			Destroy(Dir.javelin.gameObject);
		}

		Dir.javelin = Instantiate(javelinPrefab);
		Dir.javelin.transform.parent = javelinAttachPointRunning.transform;
		Dir.javelin.transform.localPosition = Vector3.zero;
		Dir.javelin.transform.localRotation = Quaternion.identity;

	}

	private void SetShoeColor(Color color)
	{
		shoesRunAnimator.gameObject.GetComponent<SpriteRenderer>().color = color;
		aimShoesVisualization.GetComponent<SpriteRenderer>().color = color;
		throwShoesVisualization.GetComponent<SpriteRenderer>().color = color;
	}

	/// <summary>
	/// Resets all replay progress; simulationStartTime 0 means the replay clock starts on the next
	/// SimulateInput call.
	/// </summary>
	public void SetSimulatedThrow(CompetitionThrowRecord throwRecord)
	{
        simulatedThrow = throwRecord;
		simulationTapIndex = 0;
		simulationStartTime = 0f;
		simulationNextSuccessFoot = Foot.Any;
		simulationThrowbuttonPressed = false;
		simulationThrowbuttonReleased = false;
	}
		
	void Awake()
	{
		previousPosition = transform.position;
		lastStepSoundPlayTime = 0;
		runAnimator.speed = 0;
		shoesRunAnimator.speed = 0;
		posLastFrame = transform.position;
	}

	void Start()
	{
	}
	
	public bool TryAchieveRage()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		
		// The gap must exceed minThrowsBetweenRage, so with 1 at least two throws must separate
		// rage throws before the random roll counts.
		if (gm.CompletedThrows - gm.LastRageThrowNum > minThrowsBetweenRage && UnityEngine.Random.Range(0f, 1f) < rageThrowProbability)
			return true;
		else
			return false;
	}
	
	public bool TryAchieveZen()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		
		if (gm.CompletedThrows - gm.LastZenThrowNum > minThrowsBetweenRage && UnityEngine.Random.Range(0f, 1f) < zenThrowProbability)
			return true;
		else
			return false;
	}
	
	public bool TryAchieveBunny()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		
		if (gm.CompletedThrows - gm.LastBunnyThrowNum > minThrowsBetweenBunny && UnityEngine.Random.Range(0f, 1f) < bunnyThrowProbability)
			return true;
		else
			return false;
	}
	
	public bool IsRageThrow()
	{
		return rageThrow;
	}
	
	
	public void DoRage()
	{
		rageThrow = true;
		rageParticleSystem.gameObject.SetActive(true);
	}
	
	public void DoZen()
	{
		zenThrow = true;
	}
	
	public void DoBunny()
	{
		bunnyThrow = true;
		bunnyParticleSystem.gameObject.SetActive(true);
		// Emission stays at zero until FixedUpdate sets it from run speed.
		bunnyParticleSystem.emissionRate = 0f;
	}
	
	void OnThrowButtonDown()
	{
		// Presses before running starts are ignored, so a leftover press can't trigger aiming at
		// once.
		if (Dir.rules.Phase == ThrowPhase.Starting)
			return;
		throwButtonPressed = true;
			
	}
	
	void OnThrowButtonReleased()
	{
		if (Dir.rules.Phase == ThrowPhase.Starting)
			return;
		throwButtonReleased = true;
	}
	
	void OnRightStepButtonDown()
	{
		rightStepButtonPressed = true;
	}
	
	void OnLeftStepButtonDown()
	{
		leftStepButtonPressed = true;
	}
	
	/// <summary>
	/// Combines the inputs over two rounds with fixed text and returns the Crypt.sha1 digest, so
	/// equal inputs always give the same string.
	/// </summary>
	public static string Calc (float sum, float var)
	{
		string res = string.Empty;
		for (int i = 0; i < 2; ++i)
		{
			res += i + "SALT_PLACEHOLDER_A" + 9 * i * sum + "SALT_PLACEHOLDER_B"+ (var - 91 + 10 * i);
		}
		res = Crypt.sha1(res);
		return res;
	}
	
	public static string Calc(string key, float var)
	{
		string res = string.Empty;
		for (int i = 0; i < 2; ++i)
		{
			res += i + "SALT_PLACEHOLDER_A" + 9 + key + "SALT_PLACEHOLDER_C" + var + 10 * i;
		}
		res = Crypt.sha1(res);
		return res;
	}

	void Update()
	{
		// Skips frames where time is paused, so no phase logic or input handling advances.
		if (Time.deltaTime == 0.0f)
			return;
		
		bool oldGrounded = grounded;
		
		// Only colliders on the "Ground" layer count; groundedTime is stamped only on the
		// transition into contact, and FixedUpdate times steps against it.
		grounded = Physics2D.Linecast(transform.position, GroundCheck.position, 1 << LayerMask.NameToLayer("Ground"));
		
		if (oldGrounded != grounded && grounded)
		{
			groundedPosition = transform.position;
			groundedTime = Time.time;
		}
		
		if (Dir.rules.Phase == ThrowPhase.Starting)
            UpdateStarting();
        else if (Dir.rules.Phase == ThrowPhase.Running)
            UpdateRunning();
        else if (Dir.rules.Phase == ThrowPhase.Aiming)
            UpdateAiming();
		else if (Dir.rules.Phase == ThrowPhase.Overstepped)
			UpdateOverstepped();
	}

	/// <summary>
	/// Triangle wave with a 2 s period between 80 and 10 degrees: t=0 gives 80, t=1 gives phase 0.5
	/// and 10, t=2 gives 80 again.
	/// </summary>
	public float JavelinStartAngle(float elapsedTime)
	{
		float phase = 0.5f*elapsedTime % 1f;
		float nPos = 2f * Mathf.Abs(phase - 0.5f);
		return 10 + 70 * nPos;
	}
	
	void UpdateStarting()
	{
		// Animator speed is zero until FixedUpdate sees forward velocity, so the javelin keeps
		// swinging until the first step; the angle at that moment is the one the run keeps.
		if(runAnimator.speed == 0){
			Dir.javelin.LocalAngle = JavelinStartAngle(Dir.rules.ElapsedThrowSimulationTime);
			Dir.javelin.transform.localPosition = Vector3.zero;

		}else{
			throwButtonPressed = false;
			StartRunning(JavelinStartAngle(Dir.rules.ElapsedThrowSimulationTime));
		}
		AnimatorStateInfo stateInfo = runAnimator.GetCurrentAnimatorStateInfo(0);
		// Keeps the shoe overlay on the same frame as the body animation.
		shoesRunAnimator.Play(0, 0, stateInfo.normalizedTime);
	}
	
	public void StartRunning(float javelinAngle)
	{
		Dir.javelin.LocalAngle = javelinAngle;
		Dir.javelin.transform.localPosition = Vector3.zero;
		Dir.gm.CurrentThrowRecord.javelinAngle = javelinAngle;

		if (StartRunningCallbacks != null)
		{	
			StartRunningCallbacks();
		}
		
		// Do special throw stuff
		if (bunnyThrow)
		{
			// Bunny throws begin with an upward impulse as the run starts.
			Vector2 jump = new Vector2(0, 1.1f);
			Rigid.AddForce(jump, ForceMode2D.Impulse);
		}
	}
	
	void UpdateRunning()
	{	
		// Example: animator speed 2 gives 3 steps per second, so a step sound plays at most every
		// 0.33 s and only while grounded.
		float stepsPerSecond = runAnimator.speed * 1.5f;
		
		if (stepsPerSecond > 0)
		{
			float minPlayDelay = 1f / stepsPerSecond;
			if (Time.time - lastStepSoundPlayTime > minPlayDelay && grounded)
			{
				if (bunnyThrow)
                    Audio.PlayOneShot(bunnyStepSounds.RandomSelect());
                else if (Time.time - lastRunningSuccessTime < minPlayDelay) // If the last successful tap was less than minPlayDelay before the tap that triggered this sound, play loud sound
                    Audio.PlayOneShot(loudStepSounds.RandomSelect());
                else
                    Audio.PlayOneShot(silentStepSounds.RandomSelect());
                    
                lastStepSoundPlayTime = Time.time;
			}
		}
		
		// Space only counts for the local account's live throw; a replay drives throwButtonPressed
		// instead.
		if ((Input.GetKeyDown (KeyCode.Space) && simulatedThrow == null && Dir.gc.ActivePlayer == Dir.acco) || throwButtonPressed)
		{
			throwButtonPressed = false;
			StartAiming();
		}
		else
		{
			Dir.javelin.transform.localPosition = Vector3.zero;
		}

		AnimatorStateInfo stateInfo = runAnimator.GetCurrentAnimatorStateInfo(0);
		shoesRunAnimator.Play(0, 0, stateInfo.normalizedTime);
	}
	
	public void StartAiming()
	{
		// Signed horizontal distance of the athlete from the throw start line at the moment aiming
		// starts; a replay substitutes its recorded value.
		throwAimError = transform.position.x - Dir.lev.ThrowStartLine.transform.position.x;
        if (simulatedThrow != null)
        	throwAimError = simulatedThrow.aimError;
        
        Dir.gm.CurrentThrowRecord.aimError = throwAimError;
                       
		// Reparenting keeps the world position, so localPosition now holds an offset that
		// UpdateAiming eases back to zero.
		Dir.javelin.transform.parent = javelinAttachPointAiming.transform;
        
		runAnimator.gameObject.SetActive(false);
		shoesRunAnimator.gameObject.SetActive(false);
		aimVisualization.gameObject.SetActive(true);
		Audio.loop = true;
		Audio.clip = slidingSounds.RandomSelect();
		Audio.Play();
		
		aimStartPos = Dir.javelin.transform.localPosition;
		aimStartTime = Time.time;

		if (StartAimingCallbacks != null)
        {
            StartAimingCallbacks();
        }
	}
	
	void UpdateOverstepped()
	{
		// Sliding sound volume follows speed: 4.5 m/s gives 0.5, 9 m/s or more gives full volume.
		Audio.volume = Mathf.Min(1f, Rigid.velocity.magnitude / 9f);
		
		if (runAnimator.gameObject.activeInHierarchy)
		{
			AnimatorStateInfo stateInfo = runAnimator.GetCurrentAnimatorStateInfo(0);
			shoesRunAnimator.Play(0, 0, stateInfo.normalizedTime);
		}
	}
	
	void UpdateAiming()
	{
		Audio.volume = Mathf.Min(1f, Rigid.velocity.magnitude / 9f);

		if ((Input.GetKeyUp(KeyCode.Space) && simulatedThrow == null && Dir.gc.ActivePlayer == Dir.acco) || throwButtonReleased)
		{
			throwButtonReleased = false;
			// Base speed before bonuses; a run speed of 8 gives 1.4*8 + 12 = 23.2.
			float runSpeed = runToThrowSpeedFactor * currentRunSpeed + staticThrowSpeed;
			
			float superSkillFactor = 0f;
			try
			{
			    float superSkill = SuperSkill.ReadValue();
			    // Diminishing returns, halved above 0.2 and thirded above 0.3: raw 0.5 becomes
			    // 0.35 and then 0.3 + 0.05/3 ≈ 0.317.
			    superSkillFactor = 0.005f * Mathf.Pow(superSkill, 0.4f);
			    
			    if (superSkillFactor > 0.2f)
			        superSkillFactor = 0.2f + (superSkillFactor - 0.2f) / 2f;
			    
			    if (superSkillFactor > 0.3f)
			        superSkillFactor = 0.3f + (superSkillFactor - 0.3f) / 3f;
			}
			catch (XiitException)
			{
			    Dir.acco.AddXiit ("Thrower's super skill tampering detected while throwing.");
			    SuperSkill = 0f;
			}
			
			float strengthFactor = 0f;
			try
			{
				// Level 1 gives nothing, the next ten levels add 0.025 each and later ones 0.010:
				// level 15 gives 0.25 + 0.04 = 0.29.
				int strLevelForIntArith = StrengthLevel.ReadValue() - 1;
                int first10Levels = Mathf.Min (strLevelForIntArith, 10);
                int rest = Mathf.Max (0, strLevelForIntArith - 10);
                strengthFactor = 0.025f * first10Levels + 0.010f * rest;
			}
			catch (XiitException)
			{
			    Dir.acco.AddXiit ("Tampered StrengthLevel in Thrower.");
			    StrengthLevel = 0;
			}
			
			float rageFactor = 0f;
			if (rageThrow)
			{
				// Mathf.Lerp clamps, so rage adds 2 at zero speed and falls to 1.03 from a base
				// speed of 35 upward; 17.5 gives about 1.515.
				rageFactor = Mathf.Lerp(maxRageFactor, minRageFactor, runSpeed / minRageFactorThrowSpeed);
				rageParticleSystem.Stop();
			}
			
			float jFactor = Dir.javelin.throwSpeedFactor;
			
			float luckFactor = UnityEngine.Random.Range(-maxLuckFactor, maxLuckFactor);
			
			float fullFactor = 0f;
			fullFactor += superSkillFactor;
			fullFactor += equipmentThrowImproveFactor;
			fullFactor += strengthFactor;
			fullFactor += rageFactor;
			fullFactor += jFactor;
			fullFactor += luckFactor;
			
			// All factors add together, so a total of 0.3 multiplies speed by 1.3.
			runSpeed = runSpeed * (1f + fullFactor);
			
			// Compresses high speeds. The curve meets 23 at 23 and, for example, 50 becomes 20 +
			// 3*sqrt(10) ≈ 29.5. Above 75 a flatter power curve takes over, giving about 32.8 at
			// 75 either way.
			if (runSpeed > 23f)
			{
				if (runSpeed < 75f)
				{
					float temp = runSpeed - 20f;
					temp = 3f*Mathf.Sqrt(temp/3f);
					runSpeed = 20f + temp;
				}
				else
				{
					float temp = runSpeed - 24.5f;
					temp = 3f*Mathf.Pow(temp/3f, 0.36f);
					runSpeed = 24.5f + temp;
				}
			}
				
			
			// With the javelin turned by θ about z, world right in its local axes is (cosθ,
			// -sinθ); flipping y gives a unit vector along the javelin's angle.
			Vector3 throwDirection = Dir.javelin.transform.InverseTransformDirection(Vector3.right);
			Vector2 direction = (new Vector2(throwDirection.x, -throwDirection.y)).normalized;
			
			Vector2 v = runSpeed * direction;
			// A replay overrides the computed velocity with its recorded angle and speed, so the
			// result doesn't depend on this run's random luck.
			if (simulatedThrow != null)
				v = Quaternion.Euler(0,0, simulatedThrow.jAngle) * Vector2.right * simulatedThrow.jSpeed;
			
			// Record Throw
			ThrowRecord currentThrowRecord = Dir.gm.CurrentThrowRecord;
			currentThrowRecord.throwPosition = transform.position;
			currentThrowRecord.throwJavelinPosition = Dir.javelin.transform.localPosition;
			currentThrowRecord.throwJavelinVelocity = v;
			currentThrowRecord.throwRunSpeed = currentRunSpeed;
			currentThrowRecord.weighedAvgRunSpeed = weighedAvgRunSpeed;

			ThrowJavelin(v, throwAimError);
			GameAnalytics.NewDesignEvent("Throw:Start", v.magnitude);
		}
		else
		{
			// The javelin slides from its reparented offset to the hand point over 0.15 s, halfway
			// at 0.075 s, then stays put.
			float easingDuration = 0.15f; // in seconds
			float easingPhase = (Time.time - aimStartTime) / easingDuration;
			if (easingPhase > 1)
				easingPhase = 1;
			Dir.javelin.transform.localPosition = Vector3.Lerp(aimStartPos, Vector3.zero, easingPhase);
		}
	}
	
	public void ThrowJavelin(Vector2 velocity, float throwAimError)
	{
		Dir.javelin.OnThrown(velocity, throwAimError);
		
		// Stops the athlete's body at release and replaces the aiming pose with the throw pose.
		Rigid.velocity = Vector2.zero;
		aimVisualization.gameObject.SetActive(false);
		throwVisualization.gameObject.SetActive(true);
		
		float throwSpeed = velocity.magnitude;
		
		// Stop sliding sound loop
		Audio.Stop();
		
		ThrowShout(throwSpeed);
		

		if (bunnyThrow)
		{
			bunnyParticleSystem.Stop();
		}
		
		if (ThrowCallbacks != null)
		{	
			ThrowCallbacks.Invoke();
		}
	}
	
	public void ThrowShout(float throwVelocity)
	{
		AudioClip clip = null;
		
		// Rage throws always use the loudest grunts; otherwise speed picks the tier, so 20 with
		// the default limits gives a fair grunt.
		if (throwVelocity > hyperThrowVelocityLimit || rageThrow)
			clip = hyperThrowGrunts.RandomSelect();
		else if (throwVelocity > superThrowVelocityLimit)
			clip = superThrowGrunts.RandomSelect();
		else if (throwVelocity > fairThrowVelocityLimit)
			clip = fairThrowGrunts.RandomSelect();
		else
			clip = poorThrowGrunts.RandomSelect();
		
        Audio.volume = 1;
        Dir.gm.PlayAudioEffect (clip);
	}
	
	void SimulateInput()
	{
        if (Dir.javelin == null)
            return;
        if (simulatedThrow == null)
            return;
		if (simulatedThrow.tapTimes == null)
			return;
		
		if (simulationStartTime == 0f)
			simulationStartTime = Time.time;
		
		// Before the first step, the replay waits 0.8 s and then until the swinging javelin comes
		// near the recorded angle. The tolerance is 1 degree plus half the elapsed seconds, so it
		// widens over time. It then snaps the angle exactly and starts on a random foot, since
		// Range(1, 3) yields Right or Left.
		if (simulationNextSuccessFoot == Foot.Any)
		{
			if (Time.time - simulationStartTime > 0.8f)
			{
				Vector3 jAngles = Dir.javelin.transform.localEulerAngles;
				
				if (Mathf.Abs(jAngles.z - simulatedThrow.jAngle) < (1 + (Time.time - simulationStartTime) / 2f))
				{
					jAngles.z = simulatedThrow.jAngle;
					Dir.javelin.transform.localEulerAngles = jAngles;
					
					Foot foot = (Foot)UnityEngine.Random.Range(1, 3);
					SimulateStep(foot);
				}
			}
		}
		else
		{
			if (simulationTapIndex < simulatedThrow.tapTimes.Length)
			{
				// A tap fires on the frame closer to its recorded time than the next frame would
				// be, so each tap lands on the nearest frame.
				float delta = Mathf.Abs((Time.time - runStartTime) - simulatedThrow.tapTimes[simulationTapIndex]);
				float deltaPrev = Mathf.Abs((Time.time + Time.deltaTime - runStartTime) - simulatedThrow.tapTimes[simulationTapIndex]);
	
				if (delta < deltaPrev)
				{
					SimulateStep(simulationNextSuccessFoot);
					simulationTapIndex++;
				}
			}
			
			// With no recorded taps the run's start stands for the last tap.
			float lastTapTime = simulationTapIndex > 0 ? simulatedThrow.tapTimes[simulationTapIndex - 1] : 0f;
			if (!simulationThrowbuttonPressed)
			{
				// The throw is pressed where the aim error is nearest the recorded one, or 1 s
				// after the last tap once every tap is used up.
				float delta = Mathf.Abs(transform.position.x - Dir.lev.ThrowStartLine.transform.position.x - simulatedThrow.aimError);
				float deltaNext = Mathf.Abs((transform.position.x + Rigid.velocity.x * Time.deltaTime) - Dir.lev.ThrowStartLine.transform.position.x - simulatedThrow.aimError);
				if (delta < deltaNext || (simulationTapIndex == simulatedThrow.tapTimes.Length && Time.time - runStartTime - lastTapTime > 1f))
				{
					throwButtonPressed = true;
					simulationThrowbuttonPressed = true;
				}
			}
			
			if (simulationThrowbuttonPressed && !simulationThrowbuttonReleased)
			{
				float delta = Mathf.Abs(transform.position.x - simulatedThrow.throwPosition);
				float deltaNext = Mathf.Abs((transform.position.x + Rigid.velocity.x * Time.deltaTime) - simulatedThrow.throwPosition);
				// Release happens near the recorded throw position, or 1.5 s after the last tap as
				// a fallback.
				if (delta < deltaNext || (simulationTapIndex == simulatedThrow.tapTimes.Length && Time.time - runStartTime - lastTapTime > 1.5f))
				{
					throwButtonReleased = true;
					simulationThrowbuttonReleased = true;
				}
			}
		}
	}
	
	/// <summary>
	/// After a step, the replay expects the opposite foot next, matching the alternation
	/// FixedUpdate enforces.
	/// </summary>
	private void SimulateStep(Foot foot)
	{
		if (foot == Foot.Right)
		{
			rightStepButtonPressed = true;
			simulationNextSuccessFoot = Foot.Left;
		} 
		else if (foot == Foot.Left)
		{
			leftStepButtonPressed = true;
			simulationNextSuccessFoot = Foot.Right;
		}
		else
		{
			SLog.e("Thrower::SimulateStep - can not simulate step with " + foot + " foot!");
		}
	}
	
	void FixedUpdate()
	{
		// First of all, cache some variables, fetch input
		float butStepInput = 0;
		float deltaTime = Time.deltaTime;
		float DP = transform.position.x - previousPosition.x;
        float runSpeed = 0;

		if (simulatedThrow != null)
	        SimulateInput();
	   
		// If both flags are set in one step, right wins because it is read last; both are cleared
		// so each press counts once.
		if (leftStepButtonPressed)
		{
			butStepInput = -1;
			leftStepButtonPressed = false;
		}
		
		if (rightStepButtonPressed)
		{
			butStepInput = 1;
			rightStepButtonPressed = false;
		}
		
		/// *****  Running Logic  *****
		if (Dir.rules.Phase == ThrowPhase.Running || Dir.rules.Phase == ThrowPhase.Starting)
        {
			if (deltaTime > 0)
			{
				runSpeed = Rigid.velocity.x;
				currentRunSpeed = runSpeed;
				lastDP = DP;
				lastDT = deltaTime;
				
				if (bunnyThrow)
				{
					// Bunny runs animate twice as fast, and particle emission scales with speed: 6
					// m/s gives 30.
					runAnimator.speed = Mathf.Max(0, 2 * runSpeed / runAnimationCycleMeters);
					bunnyParticleSystem.emissionRate = runSpeed * 5;
				}
				else
				{
					runAnimator.speed = Mathf.Max(0, runSpeed / runAnimationCycleMeters);
				}
				previousPosition = transform.position;
				
				// Exponential moving average of speed per frame, giving each new sample 15%
				// weight.
				weighedAvgRunSpeed = 0.85f * weighedAvgRunSpeed + 0.15f * ((this.transform.position - posLastFrame).magnitude / Time.deltaTime);
				posLastFrame = this.transform.position;
			}
			
			// Reset each call, so only a press consumed in this physics step can count as a step.
			float stepTime = 0f;
			
			if (stepTime == 0 && butStepInput != 0)
			{
				if (NextRunFoot == Foot.Any)
				{
					stepTime = Time.time;
				}
				else if (NextRunFoot == Foot.Left && butStepInput < 0)
				{
					stepTime = Time.time;
				}
				else if (NextRunFoot == Foot.Right && butStepInput > 0)
				{
					stepTime = Time.time;
				}
			}
			
			if (stepTime != 0 && grounded && deltaTime > 0)
			{
				// Timing is measured from the last landing: pressing 0.2 s after touchdown gives
				// direction (1.2, 0.5) and phaseFactor 0.8. Late presses never drop below 0.3, and
				// a direction x below zero is clamped.
				float phase = stepTime - groundedTime;
				Vector2 pressVelocity = new Vector2(1 + phase, 0.5f);
				if (pressVelocity.x < 0)
					pressVelocity.x = 0;
				
				float phaseFactor = 1 - Mathf.Abs(phase);
				if (phaseFactor < 0.3f)
					phaseFactor = 0.3f;
				
				// bunny factor
				float equipmentRunImproveFactorBunny = bunnyThrow ? 0.1f : 0.0f;
				
				float speedLevelFactor = 0f;
				if (SpeedLevel != null && !SpeedLevel.Hacked())
				{
					// Same curve as strength but at 0.02 per level: level 15 gives 0.2 + 0.04 =
					// 0.24.
					int levelsAboveFirst = SpeedLevel.ReadUnsafe() - 1;
					speedLevelFactor = 0.02f * Mathf.Min(levelsAboveFirst, 10);
					speedLevelFactor += 0.01f * Mathf.Max(0, levelsAboveFirst - 10);
				}
				
				// Dividing by 1 + runSpeed/2 weakens each push as speed grows. At 4 m/s with phase
				// 0.2 and moveForce 365 the impulse is about (1.53, 0.64) before bonuses.
				Vector2 addForce = pressVelocity.normalized * phaseFactor * moveForce / (1 + runSpeed / 2f);
				addForce = 0.017f * addForce * (1 + equipmentRunImproveFactor + speedLevelFactor + equipmentRunImproveFactorBunny);
				Rigid.AddForce(addForce, ForceMode2D.Impulse);

				// The first accepted foot fixes the alternation; after that a wrong-foot press is
				// ignored because stepTime stays zero.
				if (NextRunFoot == Foot.Any)
				{
					if (butStepInput < 0)
						NextRunFoot = Foot.Right;
					else
						NextRunFoot = Foot.Left;
				}
				else if(NextRunFoot == Foot.Right)
					NextRunFoot = Foot.Left;
				else
					NextRunFoot = Foot.Right;
				
				// Cleared so a second press can't push again until Update sees fresh ground
				// contact.
				grounded = false;
				
				// The first successful step only starts the run clock; later steps record their
				// time since then as tap times, which a replay can read back as tapTimes.
				if (lastRunningSuccessTime == 0f)
				{
					runStartTime = Time.time;
				}
				else
				{
					Dir.gm.CurrentThrowRecord.runSuccessTaps.Add((Time.time - runStartTime));
				}
				
				lastRunningSuccessTime = stepTime;
				stepTime = 0;
			}
		}
		else if (Dir.rules.Phase == ThrowPhase.Overstepped)
		{
			// Brake
			Vector2 v = Rigid.velocity;
			if (v.x > 1f)
			{
				// In FixedUpdate Time.deltaTime is the fixed step, so at 0.02 s each step brakes
				// by 365*0.05*0.02 = 0.365 until speed is 1 or less.
				Vector2 brakeVector = Vector2.left * moveForce * 0.05f * Time.deltaTime;
				Rigid.AddForce(brakeVector, ForceMode2D.Impulse);
			}
			
			if (bunnyThrow)
			{
				bunnyParticleSystem.emissionRate = Rigid.velocity.x * 5;
			}
		}
	}
	
	void OnFinalScore()
	{
		// A happy shout plays 0.3 s after the final score, and only when targets progressed or
		// improved.
		if (Dir.hsm.TargetsProgressed || Dir.hsm.TargetsImproved)
			StartCoroutine(HappyShoutRoutine(0.3f));
	}
	
	IEnumerator HappyShoutRoutine(float shoutDelay)
	{
		yield return new WaitForSeconds(shoutDelay);
		Dir.gm.PlayAudioEffect (happyGrunts.RandomSelect());
	}

}
