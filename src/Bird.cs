/*
 * Simulates one pooled bird that steers toward waypoints on drawn chains, flocks with nearby
 * birds, and animates its body, shadow and reflection sprites. Each FixedUpdate runs
 * UpdatePathing, then UpdateBoids, then ApplyPhysics, which adds both sets of outputs into a
 * Rigidbody2D force and a hand-integrated rotation; the cached position and facing are refreshed
 * last, and other birds read those values. Update does only visuals: wing stretch and frames,
 * colour blending, and sprite placement and sorting when height or rotation moved past a
 * threshold. Every state change goes through SetState, and Init picks the story or zen speed set.
 * The GameManager's birds list and waypointChains are shared by all birds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EZ_Pooling;

[SelectionBase]
public class Bird : MonoBehaviour
{

	/// <summary>
	/// NONE is only the field's starting value; OnSpawned moves the bird to Idling before its first
	/// update.
	/// </summary>
	public enum State
	{
		NONE,
		Idling,
		MoveToWaypoint,
		ReturnToScreen,
		Unleashed,
		FlyUp
	}

	GameManager gameManager;

	Rigidbody2D rbody;

	/// <summary>
	/// Written only by SetState, after that state's setup has run, so code inside SetState's switch
	/// still sees the previous state.
	/// </summary>
	State _state = State.NONE;
	public State state
	{
		get
		{
			return _state;
		}
	}

	GameManager.GameMode _mode;
	public GameManager.GameMode mode
	{
		get
		{
			return _mode;
		}
	}

	/// <summary>
	/// Starts with an empty delegate, so TeleportTo can invoke it without a null check.
	/// </summary>
	public event Action Teleported = delegate { };

	[Header("Epic")]
	public bool isEpic;

	[Header("Refs...")]
	public SpriteRenderer bird1;
	Transform bird1T;
	public Sprite[] bird1Sprites;
	public SpriteRenderer bird2;
	Transform bird2T;
	public Sprite[] bird2Sprites;

	[Header("Visuals...")]
	public bool renderShadow = true;
	public SpriteRenderer bird1Shadow;
	Transform bird1ShadowT;
	public SpriteRenderer bird2Shadow;
	Transform bird2ShadowT;
	public bool renderReflection = true;
	public SpriteRenderer birdReflection;
	Transform birdReflectionT;

	/// <summary>
	/// Captured once in Awake; UpdateWings scales x from these originals each time, so the
	/// stretching never compounds.
	/// </summary>
	Vector2 birdSpriteScaleOrig;
	Vector2 birdShadowSpriteScaleOrig;

	public Transform epicTrailRef;
	Transform epicTrail;
	public Transform wispTrailRef;
	GameObject wispTrail;

	[Header("Debug...")]
	public bool visState;
	public bool visColliderState;
	public bool visNeighbours;
	public bool visWaypointWeightings;
	public bool visWaypointTarget;
	public bool visFacingBias;
	public bool disableHeightOffset;

	// col
	public Color colDefault;
	public float colDefaultLrp;
	public Color colSwoop;
	public float colSwoopLrp;
	/// <summary>
	/// Blend weight from colDefault to colSwoop, stepped per frame by colSwoopLrp or colDefaultLrp;
	/// a step may overshoot 0 or 1, and Color.Lerp clamps it.
	/// </summary>
	float colWeightDefaultSwoop;
	public Color colUnleashed;
	public float colUnleashedLrp;
	/// <summary>
	/// Set to 1 on unleash and reduced by colUnleashedLrp each Update while above zero; it also
	/// raises the draw order in UpdateSorting.
	/// </summary>
	float colWeightUnleashed;
	public Color colShadowHigh;
	public Color colShadowLow;
	public Color colReflectionLow;
	public Color colReflectionHigh;
	public Gradient epicGrad;
	public float epicCycleSpeed;

	public int minDrawOrder = 50;

	// heights
	[Header("Height...")]
	public float heightMax = 1.5f;
	public float heightSwoop = 0.25f;
	public float diveSpeed = 0.2f;
	public float climbSpeed = 0.1f;
	/// <summary>
	/// Moves between heightSwoop and heightMax under pathing and drives the sprite offset, shadow
	/// colour, sorting and interactivity.
	/// </summary>
	float height;
	bool interactive;

	// interactions
	[Header("Interaction...")]
	public float speedInteractionThreshold = 3f;
	public float heightInteractionThreshold = 0.5f;

	// wing animation
	[Header("Wings flapping...")]
	public float wingMinScale = 0.5f;
	public float wingMaxScale = 1.3f;
	public float flapSpeedMin = 3f;
	public float flapSpeedMax = 20f;
	public float phaseMultiRegular = 0.5f;
	public float phaseMultiSlow = 1.5f;
	public float phaseAddRegular = 0.5f;
	public float phaseAddSlow = 1.5f;
	public int wingAnimSteps = 6;
	/// <summary>
	/// Radians fed to Mathf.Sin; it is randomised on spawn so birds spawned together do not flap in
	/// step.
	/// </summary>
	float wingPhase;
	float flapSpeed;

	// misc
	[Header("Game Mode Stuff...")]
	Vector2 returnToScreenPos;
	/// <summary>
	/// Squared in OnSpawned so distance checks can use sqrMagnitude; changes to the public
	/// distances take effect only at the next spawn.
	/// </summary>
	float sqrWaypointMaxDist;
	float sqrWaypointIdealDist;
	float sqrWaypointMinDist;
	float waypointSearchTimer;
	float waypointIgnoreTimer;
	Waypoint waypoint;
	float speed;
	public AnimationCurve unleashedSpeedTween;
	/// <summary>
	/// -1 means no LeanTween is running for the unleash speed.
	/// </summary>
	int unleashedTweenID = -1;

	// waypoints
	[Header("Waypoint Interaction...")]
	public float waypointMaxDist = 3.5f;
	public float waypointIdealDist = 2f;
	public float waypointMinDist = 1.5f;
	public float waypointSearchDelay = 0.5f;
	public float waypointIgnoreDelay = 0.2f;
	/// <summary>
	/// chainCount and count of the last targeted waypoint. -1 lets every chain pass the chainCount
	/// filter in FindBestWaypoint.
	/// </summary>
	int wpChainCount = -1;
	int wpCount = -1;

	// waypoint weightings
	[Header("Waypoint Weightings...")]
	public float turnToFaceWaypointWeighting = 5f;
	public float waypointTooClosePenalty = 100f;
	public float turnOnArrivalWeighting = 2f;
	public float distToWaypointWeighting = 10f;
	public float waypointAgeWeighting = 10f;
	public float waypointCountAgeWeighting = 10f;
	public float waypointCountWeighting = 20f;
	public float currentChainPenalty = 50f;
	public float maxWeighting = 1000f;

	// speeds
	[Header("Story Mode Speeds...")]
	public float speedMaxStory = 4f;
	public float speedIdleStory = 1f;
	public float accelStory = 0.083f;
	public float decelStory = 0.025f;
	public float speedReturnToScreen = 5f;
	[Header("Zen Mode Speeds...")]
	public float speedMaxZen = 6f;
	public float speedIdleZen = 2f;
	public float accelZen = 0.83f;
	public float decelZen = 0.5f;

	/// <summary>
	/// Defaults that apply until Init copies in the story or zen values.
	/// </summary>
	float speedMax = 7f;
	float speedIdle = 3f;
	float accel = 3f;
	float decel = 1f;

	// unleashed
	[Header("Unleashed Stuff...")]
	public float speedUnleashed = 10f;
	public float unleashedTweenTime = 2f;
	public float unleashedIgnoreInputTime = 1f;

	// turning
	[Header("Turning...")]
	public float turnSpeedMax = 40f;
	public float turnAccel = 1000f;
	public float turnDrag = 0.0075f;
	public float turnDragThreshold = 50f;
	public float facingBiasStrength = 0.05f;
	float turnSpeed = 0f;

	// birdy boids stuff
	[Header("Neighbours...")]
	public int neighboursMax = 10;
	public float neighbourRadius = 4f;
	public float neighbourRescanDelay = 0.5f;
	public float neighbourInfluenceDelay = 0.1f;
	public float neighbourAlignStrength = 0.3f;
	public float neighbourAlignRandomWiggle = 20f;
	public float neighbourSeperationStrength = 5f;
	public float neighbourCohesionStrength = 0.15f;
	List<Bird> neighbours;
	bool hasNeighbours;
	float neighbourRescanTimer;
	float neighbourInfluenceTimer;
	public Vector2 storyNeighbourFacingOffset;
	[NonSerialized]
	public bool aboveTheFinishLine;

	// neighbour state
	Vector2 separationVector;
	/// <summary>
	/// Kept between influence ticks, so UpdateBoids keeps applying the last averages on steps where
	/// they are not recomputed.
	/// </summary>
	Vector2 averageFacing;
	Vector2 averagePos;

	// cached pos
	Vector2 _cachedFacing;
	Vector2 _cachedPos;
	public Vector2 cachedFacing
	{
		get
		{
			return _cachedFacing;
		}
	}
	public Vector2 cachedPos
	{
		get
		{
			return _cachedPos;
		}
	}

	// physics
	[Header("Physics")]
	public float angularDrag = 0.95f;
	public float rotMulti = 1f;
	public float velMulti = 1f;
	float alignAngle;
	float rotation;
	float angularVelocity;
	/// <summary>
	/// pathVel and pathRot are written by UpdatePathing and boidVel and boidRot by UpdateBoids;
	/// ApplyPhysics adds the pairs together.
	/// </summary>
	Vector2 pathVel = Vector2.zero;
	float pathRot;
	Vector2 boidVel = Vector2.zero;
	float boidRot;

	// performance stuff
	public static int maxWeightingsToCalc = 3;
	public static int maxNeighbours = 10;
	/// <summary>
	/// Height and rotation at the last sprite refresh; Update compares against them with thresholds
	/// of 0.01 and 4 degrees.
	/// </summary>
	float lastHeight = -1f;
	bool heightChanged;
	float lastRot = -999f;
	bool rotChanged;
	/// <summary>
	/// The waypoint where the last FindBestWaypoint ran out of budget; the next search resumes
	/// there, and the field is cleared on every read.
	/// </summary>
	Waypoint checkProgress;
	int wingStep = -1;
	int wingFrame = -1;
	/// <summary>
	/// Shadow and reflection rotation update only on every sixth UpdateSprites call unless the call
	/// is forced.
	/// </summary>
	int skipUpdates = 6;
	int skipUpdateCount;
	float wingFrameTime;
	float flapSpeedSlowThreshold;
	Color mixCol;
	Color shadowCol;
	Color reflectionCol;

	/// <summary>
	/// Shadow and reflection transforms are read only when their render flags are set. OnSpawned
	/// runs here as well, so the first activation gets the same reset as a pool spawn.
	/// </summary>
	void Awake()
	{
		rbody = GetComponent<Rigidbody2D>();
		bird1T = bird1.transform;
		bird2T = bird2.transform;
		if (renderReflection)
		{
			birdReflectionT = birdReflection.transform;
		}
		if (renderShadow)
		{
			bird1ShadowT = bird1Shadow.transform;
			bird2ShadowT = bird2Shadow.transform;
		}
		gameManager = Singleton<GameManager>.Instance;
		birdSpriteScaleOrig = bird2.transform.localScale;
		if (renderShadow)
		{
			birdShadowSpriteScaleOrig = bird2Shadow.transform.localScale;
		}
		neighbours = new List<Bird>(neighboursMax);
		OnSpawned();
	}

	// happens when spawned from the pool, call this manually whenever meaningful
	void OnSpawned()
	{
		SetState(State.Idling);

		speed = speedMax;
		turnSpeed = 0f;
		flapSpeed = flapSpeedMin;
		// 10% of the way from min to max. With the defaults 3 and 20 this is 4.7, below which an
		// idle bird uses the slow flap shape.
		flapSpeedSlowThreshold = Mathf.Lerp(flapSpeedMin, flapSpeedMax, 0.1f);

		SetHeight(heightMax);
		// Synced so the first Update sees no height change. UpdateSprites(true) below places the
		// sprites anyway.
		lastHeight = height;
		UpdateInteractivity();

		transform.rotation = Quaternion.identity;
		rotation = 0f;
		lastRot = rotation;
		angularVelocity = 0f;
		// rotation is in degrees, with 0 facing along Vector2.up.
		_cachedFacing = Vector2.up.Rotate(rotation);
		_cachedPos = rbody.position;

		sqrWaypointMaxDist = Mathf.Pow(waypointMaxDist, 2f);
		sqrWaypointIdealDist = Mathf.Pow(waypointIdealDist, 2f);
		sqrWaypointMinDist = Mathf.Pow(waypointMinDist, 2f);

		// Random phases so birds spawned on the same frame do not all rescan or recompute
		// influence on the same step.
		neighbourRescanTimer = UnityEngine.Random.Range(0f, neighbourRescanDelay);
		neighbourInfluenceTimer = UnityEngine.Random.Range(0f, neighbourInfluenceDelay);

		waypointSearchTimer = 0f;
		// Blocks waypoint searching from Idling for waypointIgnoreDelay after spawning.
		waypointIgnoreTimer = waypointIgnoreDelay;
		wpChainCount = -1;
		wpCount = -1;

		wingPhase = UnityEngine.Random.value * 100f;

		isEpic = false;
		aboveTheFinishLine = false;

		ResetColours();
		UpdateSprites(true);
	}

	// happens when pooled, opposite of OnSpawned()
	void OnDespawned()
	{
		// The bird is removed from the manager and from every other bird's neighbour list. Its
		// trails are returned to the pool if it was flying up, and are otherwise detached and left
		// behind.
		Singleton<GameManager>.Instance.BirdRemoved(this);

		ClearNeighbours();
		bool forceDestroy = state == State.FlyUp;
		DetatchTrails(forceDestroy);
	}

// state
#region state
	void SetState(State newState)
	{
		// cancel old tweens
		if (unleashedTweenID >= 0)
		{
			LeanTween.cancel(unleashedTweenID);
			unleashedTweenID = -1;
		}

		switch (newState)
		{
			case State.Idling:
				waypoint = null;
				// A random start on the search timer staggers birds that go idle together.
				waypointSearchTimer = waypointSearchDelay * UnityEngine.Random.value;
				break;
			case State.MoveToWaypoint:
				break;
			case State.ReturnToScreen:
				waypoint = null;
				// Leaving an unleash at speed 10 with a story speedMax of 4 drops speed straight
				// to 4; a slower bird is raised to speedIdle.
				speed = Mathf.Clamp(speed, speedIdle, speedMax);
				ClearNeighbours();
				break;
			case State.Unleashed:
				colWeightUnleashed = 1f;
				SetHeight(heightSwoop);
				// speed runs from speedUnleashed down to speedIdle over unleashedTweenTime along
				// the curve, then the bird goes idle. UpdatePathing leaves speed alone in this
				// state, so the tween owns it.
				unleashedTweenID = LeanTween.value(speedUnleashed, speedIdle, unleashedTweenTime)
					.setEase(unleashedSpeedTween)
					.setOnUpdate((v) =>
					{
						speed = v;
					})
					.setOnComplete(() =>
					{
						SetState(State.Idling);
					})
					.id;

				StartCoroutine(FudgeUnleashedDrawOrder());

				// Searching from Unleashed waits for this timer. If no waypoint is found once it
				// and the search timer have expired, the bird goes idle and the tween is cancelled
				// early.
				waypointIgnoreTimer = unleashedIgnoreInputTime;
				flapSpeed = flapSpeedMax;
				break;
			case State.FlyUp:
				ClearNeighbours();
				break;
		}
		_state = newState;
		// Visuals are refreshed right away, with the sprites forced, instead of waiting for the
		// next Update threshold.
		UpdateColours();
		UpdateSprites(true);
	}

	/// <summary>
	/// Any mode other than Story or Zen keeps the previous speed set. speed restarts at the idle
	/// value either way.
	/// </summary>
	public void Init(GameManager.GameMode gameMode)
	{
		switch (gameMode)
		{
			case GameManager.GameMode.Story:
				speedMax = speedMaxStory;
				speedIdle = speedIdleStory;
				accel = accelStory;
				decel = decelStory;
				break;
			case GameManager.GameMode.Zen:
				speedMax = speedMaxZen;
				speedIdle = speedIdleZen;
				accel = accelZen;
				decel = decelZen;
				break;
		}

		_mode = gameMode;

		speed = speedIdle;
	}
#endregion

#region update
	/// <summary>
	/// The order is required: pathing and boids read the cached facing and position from the
	/// previous step, physics applies their outputs, and the caches are refreshed last. Inside
	/// FixedUpdate, Time.deltaTime returns the fixed step.
	/// </summary>
	void FixedUpdate()
	{
		UpdatePathing();
		UpdateBoids();
		ApplyPhysics();

		UpdateInteractivity();

		_cachedFacing = Vector2.up.Rotate(rotation);
		_cachedPos = rbody.position;
	}

	void Update()
	{
		// While paused, no visual work runs; FixedUpdate also stops at a time scale of zero.
		if (Time.timeScale == 0)
		{
			return;
		}

		heightChanged = Mathf.Abs(height - lastHeight) > 0.01f;
		if (heightChanged)
		{
			lastHeight = height;
		}

		rotChanged = Mathf.Abs(rotation - lastRot) > 4f;
		if (rotChanged)
		{
			lastRot = rotation;
		}

		UpdateWings();
		UpdateColours();
		// Sprite transforms and sorting orders are touched only when height moved more than 0.01
		// or rotation more than 4 degrees since the last refresh.
		if (heightChanged || rotChanged)
		{
			// only update when necessary
			UpdateSprites();
			UpdateSorting();
		}
		UpdateEpicTrail();
		UpdateWisps();
	}
#endregion

#region movement and animation
	/// <summary>
	/// Wraps by a single turn: 370 becomes 10 and -30 becomes 330, but 800 becomes 440 and exactly
	/// 360 stays 360.
	/// </summary>
	public void SetRotation(float v)
	{
		rotation = v;
		if (rotation > 360f)
		{
			rotation -= 360f;
		}
		else if (rotation < 0f)
		{
			rotation += 360f;
		}
	}

	public float GetRotation()
	{
		return rotation;
	}

	// teleport from offscreen to onscreen
	public void TeleportTo(Vector2 newPos)
	{
		DetatchTrails();
		transform.position = newPos;
		_cachedPos = newPos;
		ClearNeighbours();
		ResetColours();
		aboveTheFinishLine = false;

		Teleported();

		SetState(State.Idling);
	}

	// return from offscreen to a random onscreen point
	public void ReturnToScreen(Vector2 targetPos)
	{
		returnToScreenPos = targetPos;
		SetState(State.ReturnToScreen);
	}

	public void SetUnleashed()
	{
		SetState(State.Unleashed);
	}

	public void SetEpic()
	{
		isEpic = true;
	}

	/// <summary>
	/// The state change waits in a coroutine, so it runs only if this component is still active
	/// after the delay.
	/// </summary>
	public void SetFlyUp(float delay)
	{
		StartCoroutine(SetFlyUpDelayed(delay));
	}

	IEnumerator SetFlyUpDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		SetState(State.FlyUp);
	}

	/// <summary>
	/// Picks a target according to the state, then sets speed, turn speed and height toward it.
	/// Every step is per physics step and is not scaled by time.
	/// </summary>
	void UpdatePathing()
	{
		waypointSearchTimer -= Time.deltaTime;
		waypointIgnoreTimer -= Time.deltaTime;

		switch (state)
		{
			case State.MoveToWaypoint:

				// Zeroing the timer also skips the proximity block below, which would otherwise
				// read the null waypoint.
				if (!waypoint.gameObject.activeSelf)
				{
					// waypoint was erased and despawned
					waypoint = null;
					waypointSearchTimer = 0f;
				}

				// stay at waypoint for a bit
				if (waypointSearchTimer > 0f)
				{
					// While the timer runs, the bird hops to the next waypoint in the chain once
					// inside the ideal distance.
					var diff = waypoint.cachedPos - cachedPos;
					var sqrDist = diff.sqrMagnitude;
					// if close enough
					if (sqrDist < sqrWaypointIdealDist)
					{
						// check if we have a following waypoint
						var nextWp = waypoint.GetNextInChain();
						if (nextWp != null)
						{
							SetWaypoint(nextWp);
						}
						else if (sqrDist < sqrWaypointMinDist)
						{
							// At the end of a chain, raising wpCount by one makes the next search
							// skip this waypoint and the earlier ones in the same chain.
							wpCount += 1;
							waypointSearchTimer = 0f;
							waypoint = null;
						}
					}
				}

				// After this block, MoveToWaypoint always has a non-null waypoint, because a
				// failed search with no target switches to Idling. The turn code below depends on
				// that.
				if (waypointSearchTimer <= 0f)
				{
					// find a new waypoint
					var bestWaypoint = FindBestWaypoint();
					if (bestWaypoint)
					{
						SetWaypoint(bestWaypoint);
						waypointSearchTimer = waypointSearchDelay;
					}
					else if (waypoint == null)
					{
						SetState(State.Idling);
					}
					else
					{
						// No better waypoint was found, so the bird keeps its current target and
						// searches again after the delay.
						waypointSearchTimer = waypointSearchDelay;
					}
				}
				break;

			case State.ReturnToScreen:
				// check if we are on screen
				if (IsOnScreen())
				{
					SetState(State.Idling);
				}
				break;

			case State.Unleashed:
			case State.Idling:
				// ignore searching immediately after being unleashed
				if (waypointSearchTimer <= 0f && waypointIgnoreTimer <= 0f)
				{
					// find a new waypoint
					var bestWaypoint = FindBestWaypoint();
					if (bestWaypoint)
					{
						SetWaypoint(bestWaypoint);
					}
					else if (state != State.Idling)
					{
						SetState(State.Idling);
					}
					else
					{
						waypointSearchTimer = waypointSearchDelay;
					}
				}
				break;
		}

		// update speed
		if (state == State.MoveToWaypoint || state == State.FlyUp)
		{
			speed = Mathf.MoveTowards(speed, speedMax, accel);
		}
		else if (state == State.ReturnToScreen)
		{
			speed = Mathf.MoveTowards(speed, speedReturnToScreen, accel);
		}
		else if (state != State.Unleashed)
		{
			// slow down
			speed = Mathf.MoveTowards(speed, speedIdle, decel);
		}

		// update turn speed
		float targetTurnSpeed = 0f;
		// Angle is doubled and capped: a target 90 degrees off gives 180, which is capped to 40 by
		// default. The sign is chosen by the side of the bird's facing on which the target lies.
		if (state == State.MoveToWaypoint || state == State.ReturnToScreen || state == State.FlyUp)
		{
			// work out a turn speed if a waypoint is not too close
			Vector2 targetPos;
			if (state == State.MoveToWaypoint)
			{
				targetPos = waypoint.cachedPos;
			}
			else if (state == State.FlyUp)
			{
				targetPos = cachedPos + (Vector2.up * 10f);
			}
			else
			{
				// returnToScreenPos holds viewport coordinates, so it is converted to world space
				// on each step.
				targetPos = gameManager.cam.ViewportToWorldPoint(returnToScreenPos);
			}
			Vector2 diffToTarget = targetPos - cachedPos;
			Vector2 dirToTarget = diffToTarget.normalized;
			targetTurnSpeed = Mathf.Min(Angle(_cachedFacing, dirToTarget) * 2f, turnSpeedMax);
			var relativeTargetPos = dirToTarget.Rotate(-rotation);
			// turn oppposite way if needed
			if (relativeTargetPos.x > 0)
			{
				targetTurnSpeed *= -1f;
			}

			if (visWaypointTarget)
			{
				Debug.DrawLine(cachedPos, targetPos, state == State.MoveToWaypoint ? Color.red : Color.magenta);
			}

		}
		else if (state == State.Idling && _mode == GameManager.GameMode.Story)
		{
			// point in the right direction (IDLE)
			// need to turn when near picked waypoint
			// or when out of frame

			// we want verticals before horzontals, so a bit more work
			var screenPos = (Vector2)Singleton<GameManager>.Instance.cam.WorldToViewportPoint(cachedPos);

			// Below 60% of screen height the bias points straight up. From 0.6 to 0.9 it tilts up
			// to 135 degrees, mirrored by screen half: at y 0.75 the tilt is 67.5 degrees, and
			// above 0.9 InverseLerp clamps it to 135.
			float viewportRangeStart = 0.6f;
			float viewportRangeEnd = 0.90f;
			Vector2 dirToTarget = Vector2.up;
			if (screenPos.y < viewportRangeStart)
			{
				// below the range, fly straight up
			}
			else
			{
				float targetOffset = Mathf.InverseLerp(viewportRangeStart, viewportRangeEnd, screenPos.y) * 135;
				dirToTarget = Vector2.up.Rotate(screenPos.x < 0.5f ? targetOffset : -targetOffset);
			}
			targetTurnSpeed = Mathf.Min(Angle(_cachedFacing, dirToTarget), turnSpeedMax);
			// facingBiasStrength, 0.05 by default, keeps this a gentle nudge next to the waypoint
			// turning above.
			targetTurnSpeed *= facingBiasStrength;
			var relativeTargetPos = dirToTarget.Rotate(-rotation);
			// turn oppposite way if needed
			if (relativeTargetPos.x > 0)
			{
				targetTurnSpeed *= -1f;
			}

			if (visFacingBias)
			{
				Debug.DrawLine(cachedPos, cachedPos + _cachedFacing, Color.red);
				Debug.DrawLine(cachedPos, cachedPos + dirToTarget, Color.yellow);
			}
		}
		// Zen idle and Unleashed leave the target at 0. With turnAccel at 1000 the value in effect
		// jumps straight to the target.
		turnSpeed = Mathf.MoveTowards(turnSpeed, targetTurnSpeed, turnAccel);

		// update height
		float targetHeight;
		// The bird dives toward heightSwoop while chasing a waypoint and climbs back toward
		// heightMax otherwise, by a fixed amount each step.
		if (state == State.MoveToWaypoint)
		{
			targetHeight = Mathf.MoveTowards(height, heightSwoop, diveSpeed);
		}
		else
		{
			targetHeight = Mathf.MoveTowards(height, heightMax, climbSpeed);
		}
		SetHeight(targetHeight);

		pathRot = turnSpeed;
		// Velocity follows the facing cached at the end of the previous step.
		pathVel = cachedFacing * speed;
	}

	/// <summary>
	/// When the bird is already in MoveToWaypoint, only the target and the counters change, so
	/// hopping along a chain skips SetState's reset. A null waypoint sends the bird idle.
	/// </summary>
	void SetWaypoint(Waypoint wp)
	{
		waypoint = wp;
		if (waypoint != null)
		{
			wpChainCount = waypoint.chainCount;
			wpCount = waypoint.count;
			if (state != State.MoveToWaypoint)
			{
				SetState(State.MoveToWaypoint);
			}

			if (visWaypointTarget)
			{
				Debug.DrawLine(cachedPos, waypoint.cachedPos, Color.yellow, 0.1f);
			}
		}
		else
		{
			SetState(State.Idling);
		}
	}

	/// <summary>
	/// Scans chains in manager order and weighs at most maxWeightingsToCalc waypoints per call; the
	/// lowest weighting wins and must be below maxWeighting. If the budget ends partway through a
	/// chain, the next waypoint is saved in checkProgress. If it ends exactly at a chain's last
	/// waypoint, nothing is saved and the next call starts over.
	/// </summary>
	Waypoint FindBestWaypoint()
	{
		Waypoint bestWaypoint = null;
		float weighting = maxWeighting;
		int calcCount = 0;

		// first, check the last one we found. 
		// if its still in range, and calculations ran out, 
		// then we should skip ahead and continue from our previous run
		bool foundPrevious = false;
		int loopStartIndex = 0;
		int subLoopStartIndex = 0;
		// The chain and waypoint indices are found again from checkProgress on each call rather
		// than stored.
		if (checkProgress != null)
		{
			if (checkProgress.gameObject.activeSelf)
			{
				// find the chain holding this wp
				loopStartIndex = 0;
				for (; loopStartIndex < gameManager.waypointChains.Count; loopStartIndex++)
				{
					var chain = gameManager.waypointChains[loopStartIndex];
					if (chain == checkProgress.GetParentChain())
					{
						// hard code this, shorter loop
						var wpList = chain.waypoints;
						for (subLoopStartIndex = 0; subLoopStartIndex < wpList.Count; subLoopStartIndex++)
						{
							var wp = wpList[subLoopStartIndex];
							if (wp == checkProgress)
							{
								foundPrevious = true;
								break;
							}
						}
						if (foundPrevious)
						{
							break;
						}
					}
				}
			}
			if (!foundPrevious)
			{
				// first wp was not found or diabled, 
				// so need to succesfully finish the chain before checking others
				loopStartIndex = subLoopStartIndex = 0;
			}
			// always clear
			checkProgress = null;
		}

		for (int ci = loopStartIndex; ci < gameManager.waypointChains.Count; ci++)
		{
			if (calcCount >= maxWeightingsToCalc)
			{
				break;
			}

			WaypointChain chain = gameManager.waypointChains[ci];
			var isBeingDrawn = chain.GetBeingDrawn();

			// dont do any checks if we cant hit this chain
			if (chain.chainCount < wpChainCount)
			{
				// ignore overflown chains
				continue;
			}

			if (chain.waypoints.Count < chain.minUsefulWaypoints)
			{
				continue;
			}

			// A resumed search skips ahead in the chain it stopped in only.
			for (int wi = ci == loopStartIndex ? subLoopStartIndex : 0; wi < chain.waypoints.Count; wi++)
			{
				var wp = chain.waypoints[wi];

				if (calcCount >= maxWeightingsToCalc)
				{
					checkProgress = wp;
					break;
				}

				// continue couning from where we left off last time
				// ...prevents poor birds from staying still at the first
				// waypoint in a chain just cuz
				if (chain.chainCount == wpChainCount && wp.count < wpCount)
				{
					continue;
				}

				if (wp.IsOrphaned())
				{
					continue;
				}

				// dont allow birds to go to an "orphaned" waypoint that was started in reverse
				if (!isBeingDrawn && wp.reverseCount < 3)
				{
					continue;
				}

				var diff = wp.cachedPos - cachedPos;
				var sqrDist = diff.sqrMagnitude;
				// Waypoints out of range are skipped before weighting, so they do not use up the
				// calculation budget.
				if (sqrDist > sqrWaypointMaxDist)
				{
					continue;
				}

				// The early-exit threshold is the best weighting so far. Because the comparison is
				// strict, an equal weighting keeps the earlier waypoint.
				var weight = CalculateWaypointWeighting(wp, bestWaypoint == null ? maxWeighting : weighting);
				if (weight < weighting)
				{
					weighting = weight;
					bestWaypoint = wp;
				}
				calcCount++;
			}
		}

		// return found waypoint
		return bestWaypoint;
	}

	/// <summary>
	/// Adds the angle, age, closeness, same-chain, count-difference and distance terms; lower is
	/// better. Once the running sum passes bestWeighting it returns early, unless weighting debug
	/// drawing is on, which needs every term.
	/// </summary>
	float CalculateWaypointWeighting(Waypoint w, float bestWeighting)
	{
		var earlyOut = !visWaypointWeightings;
		var diff = w.cachedPos - cachedPos;
		float weighting = 0f;

		var dirToTarget = diff.normalized;

		// check direction
		var arrivalAngle = Angle(dirToTarget, w.GetFacing());
		var weighting1 = arrivalAngle * turnOnArrivalWeighting;
		weighting += weighting1;
		if (earlyOut && weighting > bestWeighting)
		{
			return weighting;
		}

		// check rotation
		var weighting2 = Angle(_cachedFacing, dirToTarget) * turnToFaceWaypointWeighting;
		weighting += weighting2;
		if (earlyOut && weighting > bestWeighting)
		{
			return weighting;
		}

		// new waypoint that was just drawn
		var aliveness = Mathf.Clamp01((1f - w.lifeNormalised) * 2f - 1f);

		// waypoint age, encourage visits to younger waypoints
		var weighting3 = Mathf.Max(0f, (aliveness * waypointAgeWeighting) - (w.count * waypointCountAgeWeighting));
		weighting += weighting3;
		if (earlyOut && weighting > bestWeighting)
		{
			return weighting;
		}

		// dont target waypoints that are too close
		// ...causes weird wiggling when chains are closely overlapping
		float tooClosePenalty = 0f;
		if (diff.sqrMagnitude < sqrWaypointIdealDist)
		{
			tooClosePenalty = waypointTooClosePenalty;
			weighting += tooClosePenalty;
			if (earlyOut && weighting > bestWeighting)
			{
				return weighting;
			}
		}

		// penalty for keeping beird in chain
		float insideChainPenalty = 0f;
		if (w.chainCount == wpChainCount)
		{
			insideChainPenalty = currentChainPenalty;
			weighting += insideChainPenalty;
			if (earlyOut && weighting > bestWeighting)
			{
				return weighting;
			}
		}

		// encourage following routes, not cutting lines or doubling back
		int drawCountDiff = 0;
		// Same chain: count 7 against a current 5 gives 2, times 20, which is 40. For another
		// chain the raw count is used, so its earlier waypoints cost less.
		if (w.chainCount == wpChainCount)
		{
			drawCountDiff = w.count - wpCount;
		}
		else
		{
			drawCountDiff = w.count;
		}
		var weighting4 = drawCountDiff * waypointCountWeighting;
		weighting += weighting4;

		// general distance measure
		var weighting5 = diff.magnitude * distToWaypointWeighting;
		weighting += weighting5;


		// Stacks each term as a vertical segment of 0.01 units per point, faded when the total
		// reaches maxWeighting.
		if (visWaypointWeightings)
		{
			// render all weightings
			var wpPos = (Vector3)w.cachedPos;
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, tooClosePenalty * .01f), Color.white.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, weighting2 * .01f), Color.blue.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, weighting1 * .01f), Color.green.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, insideChainPenalty * .01f), Color.cyan.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, weighting5 * .01f), Color.magenta.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, weighting3 * .01f), Color.yellow.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
			Debug.DrawLine(wpPos, wpPos += new Vector3(0f, weighting4 * .01f), Color.red.OverrideAlpha(weighting < maxWeighting ? 1f : 0.25f));
		}

		return weighting;
	}
#endregion

#region Wings
	/// <summary>
	/// flapSpeed eases per frame rather than per second. Moving closes 10% of the gap to max: from
	/// 3 with max 20 it goes to 4.7. Otherwise it closes 1% of the gap to min.
	/// </summary>
	void UpdateWings()
	{
		// update speed to be based on pathing above
		if (state == State.MoveToWaypoint)
		{
			// lerp to high speed, quickly
			flapSpeed = flapSpeedMax - ((flapSpeedMax - flapSpeed) * 0.9f);
		}
		else
		{
			// lerp to low speed, slowly
			flapSpeed = ((flapSpeed - flapSpeedMin) * 0.99f) + flapSpeedMin;
		}

		// increase phase over time
		wingPhase += Time.deltaTime * flapSpeed;

		float wingPhaseMulti;
		float wingPhaseAdd;

		wingPhaseMulti = phaseMultiRegular;
		wingPhaseAdd = phaseAddRegular;

		// idle slow flap
		if (state == State.Idling && flapSpeed < flapSpeedSlowThreshold)
		{
			// interpolate between slow and regular
			var t = Mathf.InverseLerp(flapSpeedMin, flapSpeedSlowThreshold, flapSpeed);
			wingPhaseMulti = Mathf.Lerp(phaseMultiSlow, phaseMultiRegular, t);
			wingPhaseAdd = Mathf.Lerp(phaseAddSlow, phaseAddRegular, t);
		}

		// The regular values 0.5 and 0.5 map the sine onto 0 to 1. The slow values 1.5 and 1.5
		// give 0 to 3 before clamping, so the wings rest fully stretched and dip only near the
		// sine's low point.
		var sine = Mathf.Clamp01((Mathf.Sin(wingPhase) * wingPhaseMulti) + wingPhaseAdd);
		// The step runs from 0 to wingAnimSteps, and the scale is rewritten only when the step
		// changes. Step 3 of 6 with the defaults gives 0.5 + 0.8 × 0.5 = 0.9.
		var step = Mathf.FloorToInt(sine * wingAnimSteps);
		if (step != wingStep)
		{
			wingStep = step;
			// stretch the wings
			var lrp = Mathf.Lerp(wingMinScale, wingMaxScale, (float)wingStep / wingAnimSteps);

			var bird2Scale = birdSpriteScaleOrig;
			bird2Scale.x *= lrp;
			bird2T.localScale = bird2Scale;

			var shadow2Scale = birdShadowSpriteScaleOrig;
			shadow2Scale.x *= lrp;
			if (renderShadow)
			{
				bird2ShadowT.localScale = shadow2Scale;
			}
		}

		// swap sprites
		var flapsPerSecond = 2f;
		if (flapSpeed < flapSpeedMax / 2f)
		{
			wingFrameTime += Time.deltaTime;

			var timeThreshold = 1f / flapsPerSecond;

			if (wingFrameTime > timeThreshold)
			{
				wingFrameTime = 0f;
				wingFrame = (wingFrame + 1) % 4;

				bird1.sprite = bird1Sprites[wingFrame];
				bird2.sprite = bird2Sprites[wingFrame];
			}
		}
	}
#endregion

	/// <summary>
	/// Order of priority: the epic gradient each frame, then the swoop blend, with the fading
	/// unleash colour mixed over it. Shadow and reflection colours follow height. Sprite colours
	/// are written only when something changed or a debug view is on.
	/// </summary>
	void UpdateColours()
	{
		// swoop and unleashed colours override clear and shadow colours
		var mixChange = false;
		var shadowChange = false;
		var unleash = colWeightUnleashed > 0f;
		if (isEpic) // epic has higher priority
		{
			mixChange = true;
		}
		else if (state == State.MoveToWaypoint)
		{
			if (colWeightDefaultSwoop < 1f)
			{
				colWeightDefaultSwoop += colSwoopLrp;
				mixChange = true;
			}
		}
		else if (colWeightDefaultSwoop > 0f)
		{
			colWeightDefaultSwoop -= colDefaultLrp;
			mixChange = true;
		}
		if (mixChange || unleash)
		{
			if (isEpic)
			{
				// The gradient completes one cycle every epicCycleSpeed seconds.
				mixCol = epicGrad.Evaluate((Time.time / epicCycleSpeed) % 1f);
			}
			else
			{
				mixCol = Color.Lerp(colDefault, colSwoop, colWeightDefaultSwoop);
				if (unleash)
				{
					colWeightUnleashed -= colUnleashedLrp;
					mixCol = Color.Lerp(mixCol, colUnleashed, colWeightUnleashed);
				}
			}
		}
		if (heightChanged)
		{
			shadowChange = true;
			// At heightMax the weight is 0, giving the high colours, and at heightSwoop it is 1.
			var lrp = Mathf.InverseLerp(heightMax, heightSwoop, height);
			shadowCol = Color.Lerp(colShadowHigh, colShadowLow, lrp);
			reflectionCol = Color.Lerp(colReflectionHigh, colReflectionLow, lrp);
		}

		if (visState)
		{
			// FlyUp has no debug colour and keeps whatever mixCol already holds.
			switch (state)
			{
				case State.Idling:
					mixCol = Color.yellow;
					if (waypointSearchTimer < 0.1f)
					{
						mixCol = Color.white;
					}
					break;
				case State.MoveToWaypoint:
					mixCol = Color.green;
					if (waypointSearchTimer < 0.1f)
					{
						mixCol = Color.white;
					}
					break;
				case State.ReturnToScreen:
					mixCol = Color.magenta;
					break;
				case State.Unleashed:
					mixCol = Color.red;
					break;
			}
		}
		else if (visColliderState)
		{
			if (interactive)
			{
				mixChange = true;
				mixCol = Color.green;
			}
		}
		if (mixChange || unleash || shadowChange || visState || visColliderState)
		{
			SetSpritesColor(mixCol, shadowCol, reflectionCol);
		}
	}

	// reset back to pristine default
	void ResetColours()
	{
		mixCol = colDefault;
		shadowCol = colShadowHigh;
		reflectionCol = colReflectionHigh;
		colWeightDefaultSwoop = 0f;
		colWeightUnleashed = 0f;
		SetSpritesColor(mixCol, shadowCol, reflectionCol);
	}

	/// <summary>
	/// bird1 is lifted by the height and the reflection is mirrored below by the same amount. bird2
	/// is only scaled, in UpdateWings, and is not moved here.
	/// </summary>
	void UpdateSprites(bool force = false)
	{
		Vector2 heightOffset = Vector2.up * height;
		if (disableHeightOffset)
		{
			heightOffset = Vector2.zero;
		}

		var quat = Quaternion.Euler(0f, 0f, rotation);
		bird1T.localRotation = quat;
		bird1T.localPosition = heightOffset;

		skipUpdateCount--;
		if (force || skipUpdateCount <= 0)
		{
			skipUpdateCount = skipUpdates;
			if (renderShadow)
			{
				bird1ShadowT.localRotation = quat;
			}
			if (renderReflection)
			{
				birdReflectionT.localRotation = quat;
				birdReflectionT.localPosition = -heightOffset;
			}
		}
	}

	void UpdateSorting()
	{
		// With minDrawOrder 50 and height 1.5 this gives 65, so bird1 gets 66 and bird2 65. At
		// height 0.25 with an unleash weight of 1 it floors 62.5 to 62.
		var drawOrder = Mathf.FloorToInt(minDrawOrder + (height * 10f) + (colWeightUnleashed * 10f));
		bird1.sortingOrder = drawOrder + 1;
		bird2.sortingOrder = drawOrder;
	}

	/// <summary>
	/// Both sprites sit on the "OnGround" layer for one second, then both get bird1's previous
	/// layer.
	/// </summary>
	IEnumerator FudgeUnleashedDrawOrder()
	{
		var oldLayer = bird1.sortingLayerID;
		var newLayer = SortingLayer.NameToID("OnGround");
		bird1.sortingLayerID = newLayer;
		bird2.sortingLayerID = newLayer;
		yield return new WaitForSeconds(1f);
		bird1.sortingLayerID = oldLayer;
		bird2.sortingLayerID = oldLayer;
	}

	void SetHeight(float v)
	{
		height = v;
	}

	public float GetHeight()
	{
		return height;
	}

	void SetSpritesColor(Color bird, Color shadow, Color reflection)
	{
		bird1.color = bird;
		bird2.color = bird;
		if (renderShadow)
		{
			bird1Shadow.color = shadow;
			bird2Shadow.color = shadow;
		}
		if (renderReflection)
		{
			birdReflection.color = reflection;
		}
	}

	/// <summary>
	/// Spawns the epic trail once and parents it to bird1. DetatchTrails clears the reference, so
	/// after a teleport a still-epic bird spawns a new trail.
	/// </summary>
	void UpdateEpicTrail()
	{
		if (isEpic)
		{
			if (epicTrail == null)
			{
				if (epicTrailRef == null)
				{
					return;
				}
				epicTrail = EZ_PoolManager.Spawn(epicTrailRef, bird1T.position, bird1T.rotation);
				if (epicTrail)
				{
					epicTrail.SetParent(bird1T);
					epicTrail.localScale = Vector3.one;
				}
			}
		}
	}

#region wisps
	/// <summary>
	/// Each frame there is a 1% chance of a wisp while chasing a waypoint above 95% of speedMax; a
	/// speedMax of 4 needs a speed above 3.8. The reference is dropped once the wisp's object is
	/// deactivated.
	/// </summary>
	void UpdateWisps()
	{
		if (wispTrail == null)
		{
			// check if bird is going fast-ish
			if (state == State.MoveToWaypoint
				&& UnityEngine.Random.value < 0.01f
				&& Mathf.InverseLerp(0f, speedMax, speed) > 0.95f)
			{
				wispTrail = SpawnWisp();
			}
		}
		else
		{
			if (!wispTrail.activeSelf)
			{
				// despawned by itself
				wispTrail = null;
			}
		}
	}

	GameObject SpawnWisp()
	{
		if (wispTrailRef == null)
		{
			return null;
		}
		Transform wisp = EZ_PoolManager.Spawn(wispTrailRef, bird1T.position, bird1T.rotation);
		if (wisp)
		{
			wisp.SetParent(bird1T);
			wisp.localScale = Vector3.one;
			return wisp.gameObject;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// With forceDelete, trails go straight back to the pool. Otherwise they are unparented in
	/// place, and the epic trail also has its TrailDespawner enabled. Both references are cleared
	/// either way.
	/// </summary>
	void DetatchTrails(bool forceDelete = false)
	{
		if (epicTrail != null)
		{
			if (forceDelete)
			{
				EZ_PoolManager.Despawn(epicTrail);
			}
			else
			{
				epicTrail.SetParent(null);
				epicTrail.GetComponent<TrailDespawner>().Enable();
			}
			epicTrail = null;
		}
		if (wispTrail != null)
		{
			if (forceDelete)
			{
				EZ_PoolManager.Despawn(wispTrail.transform);
			}
			else
			{
				wispTrail.transform.SetParent(null);
			}
			wispTrail = null;
		}
	}
#endregion

#region boids
	/// <summary>
	/// Neighbours are rescanned every neighbourRescanDelay, and the averages are recomputed every
	/// neighbourInfluenceDelay and on the step of each rescan. On other steps the stored averages
	/// are reused, but the alignment wiggle is drawn fresh each step. A null neighbour ends the
	/// method early, so the previous boid outputs stay in force.
	/// </summary>
	void UpdateBoids()
	{
		// performance optimisation: we only need to scan for neighbours at the frequency of neighborScanDelay
		// also ensures neighbours do not find eachother in the same frame, and get into a feedback loop
		neighbourRescanTimer -= Time.deltaTime;
		neighbourInfluenceTimer -= Time.deltaTime;

		bool neighbourRescanthisFrame = false;
		if (neighbourRescanTimer <= 0f)
		{
			RefreshNeighbours();
			neighbourRescanthisFrame = true;
			// Adding the delay, rather than resetting the timer, keeps a steady cadence when a
			// step overshoots.
			neighbourRescanTimer += neighbourRescanDelay;
			neighbourInfluenceTimer = 0;
		}

		// perform boid stuff
		if (hasNeighbours)
		{
			if (neighbourInfluenceTimer <= 0f)
			{
				var neighbourCount = neighbours.Count;

				separationVector = Vector2.zero;
				averageFacing = this._cachedFacing;
				averagePos = this._cachedPos;
				foreach (var neighbour in neighbours)
				{
					if (neighbour == null)
					{
						return;
					}

					if (visNeighbours)
					{
						Debug.DrawLine(transform.position, transform.position + ((neighbour.transform.position - transform.position) * .9f), neighbourRescanthisFrame ? Color.yellow : Color.green);
					}

					// separation
					var neighbourDiff = (neighbour.cachedPos - cachedPos) * -1f;
					var neighbourDist = Mathf.Max(neighbourDiff.magnitude, 0.05f); // offscreen storybirds all in the same spot for a while
					// Weight is 1/(4d): one unit away gives 0.25, and the 0.05 floor caps it at 5.
					var neighbourWeight = 1f / (neighbourDist * 4f);
					separationVector += neighbourDiff.normalized * neighbourWeight;

					// average direction calcs
					averageFacing += neighbour.cachedFacing;
					averagePos += neighbour.cachedPos;
				}
				// The bird counts itself in the average, so three neighbours divide by four.
				averageFacing /= (neighbourCount + 1);
				alignAngle = Angle(_cachedFacing, averageFacing);

				var relativeTargetPos = averageFacing.normalized.Rotate(-rotation);
				// turn oppposite way if needed
				if (relativeTargetPos.x > 0)
				{
					alignAngle *= -1f;
				}

				averagePos /= (neighbourCount + 1);

				neighbourInfluenceTimer += neighbourInfluenceDelay;
			}

			// seperation
			boidVel = separationVector * neighbourSeperationStrength;
			if (visNeighbours)
			{
				Debug.DrawLine(cachedPos, cachedPos + (separationVector * Time.deltaTime * 5f), Color.red);
			}

			// alignment
			float randomWiggle = UnityEngine.Random.Range(-neighbourAlignRandomWiggle, neighbourAlignRandomWiggle);
			// With the defaults, the wiggle of up to ±20 is scaled with the alignment angle by
			// 0.3.
			boidRot = (alignAngle + randomWiggle) * neighbourAlignStrength;

			if (visNeighbours)
			{
				Debug.DrawLine(cachedPos, cachedPos + (averageFacing.normalized * Time.deltaTime * 5), Color.magenta);
			}

			// cohesion
			var towardsCenter = averagePos - cachedPos;
			boidVel += towardsCenter * neighbourCohesionStrength;
			if (visNeighbours)
			{
				Debug.DrawLine(cachedPos, cachedPos + (towardsCenter * neighbourCohesionStrength * Time.deltaTime * 5), Color.yellow);
			}
		}
		else
		{
			boidRot = 0f;
			boidVel = Vector2.zero;
		}
	}

	/// <summary>
	/// Starts at a random index in the manager's list and wraps around, so when more birds are in
	/// range than the cap allows, the subset that is kept varies. The cap is the static
	/// maxNeighbours; neighboursMax only sets the list's starting capacity in Awake.
	/// </summary>
	void RefreshNeighbours()
	{
		// reset
		this.neighbours.Clear();
		this.hasNeighbours = false;

		// update
		var sqrNeighbourRadius = Mathf.Pow(neighbourRadius, 2f);
		var pos = cachedPos;
		var neighbours = gameManager.birds;
		var neighbourLimit = 0;
		var loopCount = neighbours.Count;
		var loopStart = UnityEngine.Random.Range(0, loopCount);
		for (int i = 0; i < loopCount; i++)
		{
			// With 10 birds and loopStart 7, i = 5 gives 12, which wraps to 2.
			var nextIndex = i + loopStart;
			if (nextIndex >= loopCount)
			{
				nextIndex -= loopCount;
			}
			var n = neighbours[nextIndex];
			if (n == this)
			{
				continue;
			}
			if ((n.cachedPos - pos).sqrMagnitude < sqrNeighbourRadius)
			{
				this.neighbours.Add(n);
				hasNeighbours = true;
				neighbourLimit++;
				if (neighbourLimit >= maxNeighbours)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Removes this bird from every other bird's list, then empties its own list and restarts its
	/// rescan at a random point in the delay.
	/// </summary>
	void ClearNeighbours()
	{
		foreach (var bird in gameManager.birds)
		{
			bird.RemoveNeighbour(this);
		}

		this.neighbours.Clear();
		this.hasNeighbours = false;
		this.neighbourRescanTimer = neighbourRescanDelay * UnityEngine.Random.value;
	}

	/// <summary>
	/// The whole list is cleared, not just the one entry, so this bird's boid forces stop until its
	/// next rescan.
	/// </summary>
	public void RemoveNeighbour(Bird bird)
	{
		if (this.neighbours.Contains(bird))
		{
			this.neighbours.Clear();
			this.hasNeighbours = false;
		}
	}
#endregion

#region physics
	/// <summary>
	/// Turn inputs build up angular velocity, which keeps angularDrag of itself each step (95% by
	/// default). Movement goes through AddForce, so the Rigidbody2D's own mass and drag apply. The
	/// rotation lives in a float and is applied to the sprites, not to the body.
	/// </summary>
	void ApplyPhysics()
	{
		angularVelocity += ((pathRot + boidRot) * rotMulti);
		rbody.AddForce((pathVel + boidVel) * velMulti);

		rotation += angularVelocity;
		if (rotation > 360f)
		{
			rotation -= 360f;
		}
		else if (rotation < 0f)
		{
			rotation += 360f;
		}
		angularVelocity *= angularDrag;
	}

	void UpdateInteractivity()
	{
		// A bird counts as interactive only when it is low, fast and not unleashed. Speed is
		// compared as set, not the Rigidbody2D's velocity.
		interactive = height < heightInteractionThreshold && speed > speedInteractionThreshold && state != State.Unleashed;
	}

	public bool IsInteractive()
	{
		return interactive;
	}

	public void Destroy()
	{
		EZ_PoolManager.Despawn(transform);
	}

	bool IsOnScreen()
	{
		Vector2 spos = Singleton<GameManager>.Instance.cam.WorldToViewportPoint(cachedPos);
		// Bounds are strict, so a bird exactly on a viewport edge counts as off-screen.
		return spos.x > 0f && spos.x < 1f && spos.y > 0f && spos.y < 1f;
	}

	/// <summary>
	/// Returns (1 − dot) × 90, which gives 0, 90 and 180 for unit vectors that are aligned,
	/// perpendicular and opposite. It is not true degrees: 60 degrees apart gives 45.
	/// </summary>
	float Angle(Vector2 a, Vector2 b)
	{
		var dot = Vector2.Dot(a, b);
		return ((dot - 1f) * -1f) * 90f;
	}
#endregion
}
