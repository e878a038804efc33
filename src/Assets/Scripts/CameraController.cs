// =============================================================================
// CameraController.cs
//
// A class controlling all the camera movements and zooming. The zooming is
// limited by the minZoom and maxZoom parameters. Limiting zooming could help us
// to show everything what designers want us to see.
//
// In case of following a unit, this class takes the current camera's direction 
// and raycasts into the plane, which is parallel to the world plane and contains 
// the camera pivot position, as a normal. The camera follows the unit horizontally 
// and vertically.
//
// The followCenterWeight is the weight of how much the camera will center the screen
// to the axis that runs horizontally between both HQs, which was the behaviour of
// the camera on the previous versions of the game. A followCenterWeight of 1 will
// make the camera follow the unit using that axis. A followCenterWeight of 0 will
// ignore that axis as well as the followLeft/RightVerticalShift. This new behaviour
// is important to make sure the camera follows the proper unit when on spaces with
// different slopes.
// =============================================================================

using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Drives a Unity camera that orbits a pivot object ("CamParent"), which Start creates where the
/// view centre meets a plane through camTarget. Panning moves the pivot in x and z, and zoom scales
/// the camera's distance from the pivot while tilting it along a curve. Each LateUpdate branches on
/// CamState: Normal applies the minimap pull, drag momentum and the soft limits; Follow also
/// springs the pivot toward a followed object; ScriptFollowCam blends the pivot and camera toward
/// anchors named by a scripted event. Input reaches it through NGUI fall-through callbacks
/// (OnPress, OnDrag, OnScroll, OnClick), and game flow and scripted commands arrive through
/// Messenger listeners registered in Awake. Most runtime paths dereference camParent, so Start must
/// have built the pivot first.
/// </summary>
public class CameraController : MonoBehaviour
{
    // ===========================
    // === PUBLIC CONFIG DATA ====
    
    //! A corner of the soft limit
    [Header("Limits")]
    [Tooltip("A corner of the soft limit")]
    public Transform leftLimit;
    //! The opposite corner of the soft limit
    [Tooltip("The opposite corner of the soft limit")]
    public Transform rightLimit;
    //! Shrink the limit by this amount on zoomOut
    [Tooltip("Shrink the limit by this amount on zoomOut")]
    public Vector2 zoomOutLimitShrink = new Vector2(0.0f, 0.0f);
    //! Strength of unit following.
    [Header("Follow")]
    [Tooltip("Strength of unit following.")]
    public float followStrength = 5.0f;
    
    //! Guaranteed to never get further away than this from the soft limit in zoom in
    [Tooltip("Guaranteed to never get further away than this from the soft limit in zoom in")]
    public float hardLimitMin = 10.0f;
    //! Guaranteed to never get further away than this from the soft limit in zoom out
    [Tooltip("Guaranteed to never get further away than this from the soft limit in zoom out")]
    public float hardLimitMax = 12.5f;
    //! Minimum strength in the soft limit area
    [Tooltip("Minimum strength in the soft limit area")]
    public float softLimitStrengthMin = 2.0f;
    //! Maximum strength in the soft limit area
    [Tooltip("Maximum strength in the soft limit area")]
    public float softLimitStrengthMax = 10.0f;
    
    //! Shift the camera horizontally when following an unit that came from the left
    [Range(-1.0f, 1.0f)]
    [Tooltip("Shift the camera horizontally when following an unit that came from the left")]
    public float followLeftHorizontalShift = -0.25f;
    //! Shift the camera vertically when following an unit that came from the left
    [Range(-1.0f, 1.0f)]
    [Tooltip("Shift the camera vertically when following an unit that came from the left")]
    public float followLeftVerticalShift = 0.0f;
    
    //! Shift the camera horizontally when following an unit that came from the right
    [Range(-1.0f, 1.0f)]
    [Tooltip("Shift the camera horizontally when following an unit that came from the right")]
    public float followRightHorizontalShift = 0.125f;
    //! Shift the camera vertically when following an unit that came from the right
    [Range(-1.0f, 1.0f)]
    [Tooltip("Shift the camera vertically when following an unit that came from the right")]
    public float followRightVerticalShift = 0.0f;
    
    //! 1 => Center on central axis (old camera behavior). 0 => ignore the central axis
    [Range(0.0f, 1.0f)]
    [Tooltip("1 => Center on central axis (old camera behavior). 0 => ignore the central axis")]
    public float followCenterWeight = 0.45f;
    
    //! Strength with which the minimap will pull the camera position
    [Header("Minimap")]
    [Tooltip("Strength with which the minimap will pull the camera position")]
    public float minimapStrength = 10.0f;
    
    //! Shift the camera vertically when following an unit that came from the left
    [Range(-1.0f, 1.0f)]
    [Tooltip("Shift the camera vertically when following an unit that came from the left")]
    public float followHorizontalSkewX = 0.6f;
    
    //! Momentum
    [Header("Momentum")]
    public float momentumAmount = 20.0f;
    //! Momentum decay when screen is not held
    [Tooltip("Momentum decay when screen is not held")]
    public float momentumDampen = 10.0f;
    //! Momentum decay when screen is held
    [Tooltip("Momentum decay when screen is held")]
    public float momentumDampenHeld = 20.0f;
    
    //! Zooming
    public float zoomSpeed = 1.0f;
    /// <summary>
    /// Awake multiplies this and minZoom by the aspect-ratio factor, so the inspector value is the
    /// 16:9 figure.
    /// </summary>
    public float maxZoom = 1.0f;
    /// <summary>
    /// currentZoom may go below this; CheckZoomLimits springs it back from at most zoomHardLimitIn
    /// past it.
    /// </summary>
    public float minZoom = 1.0f;

    //! Zoom limit spring
    //! How far away from the limit we can zoom in
    [Header("Zoom limit spring")]
    [Tooltip("How far away from the limit we can zoom in")]
    public float zoomHardLimitIn = 0.05f;
    //! How far away from the limit we can zoom out
    [Tooltip("How far away from the limit we can zoom out")]
    public float zoomHardLimitOut = 0.01f;
    //! Strength with which the zoom returns back to the limits if zoomed in or out too much
    [Tooltip("Strength with which the zoom returns back to the limits if zoomed in or out too much")]
    public float zoomLimitSpringStrength = 5.0f;

    //! Zoom angle
    //! The camera angle at max zoom (original was 50)
    [Header("Zoom angle")]
    [Tooltip("The camera angle at max zoom (original was 50)")]
    public float zoomAngleMax = 60.0f;
    //! The camera angle at min zoom (original was 50)
    [Tooltip("The camera angle at min zoom (original was 50)")]
    public float zoomAngleMin = 40.0f;
    //! The variation between zoomAngleMax and zoomAngleMin at intermediate zoom levels 
    [Tooltip("The variation between zoomAngleMax and zoomAngleMin at intermediate zoom levels")]
    public AnimationCurve zoomAngleCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    //! Zoom momentum
    public float zoomMomentumAmount = 20.0f;
    //! Zoom momentum decay when screen is not held
    [Tooltip("Zoom momentum decay when screen is not held")]
    public float zoomMomentumDampen = 10.0f;
    //! Zoom momentum decay when screen is held
    [Tooltip("Zoom momentum decay when screen is held")]
    public float zoomMomentumDampenHeld = 20.0f;

    //! The point to follow the unit in under those conditions:
    //! - The current camera state must be in the Normal state
    public Transform camTarget;

    //! Script transition
    //! How fast to transition between normal cam and scripted cam
    [Header("Script transition")]
    public float defaultScriptTransitionTranslationStrength = 5.0f;
    /// <summary>
    /// Copied into scriptTransitionRotationStrength at Start, and used as the fallback when a
    /// CAMERA_FOLLOW event omits "rotationStrength".
    /// </summary>
    public float defaultScriptTransitionRotationStrength = 5.0f;
    //! How camera interpolates between anchors
    [Tooltip("How camera interpolates between anchors")]
    public AnimationCurve scriptTransition = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    //! Start transition
    //! Delay of following the start point when the game starts
    [Range(0.0f, 5.0f)]
    [Tooltip("Delay of following the start point when the game starts")]
    public float delayFollowStartPoint = 0.1f;
    //! Strength of following the start point when the game starts.
    [Tooltip("Strength of following the start point when the game starts.")]
    public float followStartPointStrength = 1.5f;
    //! Point to follow when the game starts
    [Header("Start transition")]
    [Tooltip("Point to follow when the game starts")]
    public GameObject followStartPoint;

    //! Starting camera curve
    public AnimationCurve startTransitionZoom = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    //! Starting camera transition duration
    public float startTransitionTime = 1.25f;

    //! Delay in seconds before starting the zoom transition
    public float startTransitionDelay;

    //! Starting zoom level
    public float startingZoom = 1.0f;
    //! Zoom level to transition to
    public float startingTransitionEndZoom = 2.25f;

    //! Zoom factor for aspect ratios < 16:9
    public float zoomFactor_4_3 = 1.0f;

    // ==========================
    // ===== PUBLIC VARIABLES ===

    [SerializeField, Lanes.ReadOnly] private State camState;
    /// <summary>
    /// Set by the CamState setter when leaving ScriptFollowCam; while true, UpdateZoom springs the
    /// camera back into its orbit instead of snapping it.
    /// </summary>
    private bool recoverFromScriptCam;

    /// <summary>
    /// Assigned in Awake with no check, so the last CameraController to wake is the one exposed.
    /// </summary>
    public static CameraController Instance { get; private set; }
    public State CamState
    {
        get { return camState; }
        // Leaving Follow, or even re-entering it, clears followingInvokerOnStart, so a
        // start-follow ends as soon as any state is set.
        private set
        {
            //if the camera is transitioning to another state, remove the isInvokerStart flag since
            //that state can no longer be set
            if (camState == State.Follow) {
                followingInvokerOnStart = false;
            }
            // Must run before the assignment below because it compares against the old state,
            // which is what marks a ScriptFollowCam-to-other transition.
            recoverFromScriptCam = value != State.ScriptFollowCam && camState == State.ScriptFollowCam;
            camState = value;
        }
    }

    /// <summary>
    /// Read-only view of the follow target; StartFollow and EndFollow are the only writers.
    /// </summary>
    public GameObject ObjectToFollow { get { return objToFollow; } }

    /// <summary>
    /// Starts as GameStart (the enum's first value) and becomes GameStarted on the
    /// GAME_ON_GAME_START message and GameOver on GAME_ON_FINISHED.
    /// </summary>
    private GameState gameState;

    // ==========================
    // ==== PRIVATE VARIABLES ===

    private Transform camParent;
    /// <summary>
    /// World point seen at the viewport centre at Start; Follow uses only its z as the position of
    /// the central axis.
    /// </summary>
    private Vector3 centerPosition;
    /// <summary>
    /// Camera-to-pivot distance at Start; UpdateZoom multiplies it by currentZoom, so zoom 2 puts
    /// the camera twice as far from the pivot.
    /// </summary>
    private float camDistance;
    /// <summary>
    /// Horizontal forward direction perpendicular to camLeft; UpdateZoom tilts it around camLeft to
    /// get the camera's offset direction.
    /// </summary>
    private Vector3 camBaseFront;
    /// <summary>
    /// Horizontal axis perpendicular to the initial view direction, used as the tilt axis for the
    /// zoom angle.
    /// </summary>
    private Vector3 camLeft;

    private bool zoomEnabled;
    private bool dragEnabled;

    /// <summary>
    /// Plane through camTarget with camTarget's up as its normal; the initial centre and every drag
    /// raycast hit this plane.
    /// </summary>
    private Plane mPlane;
    private Camera cam;

    private VisualManager vm;

    private Animator cameraAnimator;

    /// <summary>
    /// Filled in lazily by Update once the game has started; OnGameFinished reads the winner from
    /// it.
    /// </summary>
    public Common.Simulation simulation = null;

    /// <summary>
    /// False at the start of each press, so the first drag sample only sets mLastPos and yields a
    /// zero delta.
    /// </summary>
    private bool mStarted = false;
    /// <summary>
    /// Touch that began the press; OnDrag and release handling ignore other touch IDs.
    /// </summary>
    private int mTouchID = 0;

    [Lanes.ReadOnly]
    [Header("Zoom")]
    [SerializeField, Tooltip("Current zoom (for viewing)")] private float currentZoom;
    [Header("Zoom momentum")]
    private float zoomMomentum;
    /// <summary>
    /// Per-event copies of the script transition strengths, reset to the defaults at Start and
    /// overwritten by CAMERA_FOLLOW events.
    /// </summary>
    private float scriptTransitionTranslationStrength;
    private float scriptTransitionRotationStrength;

    // ==========================
    // ======= CLASS INFO =======

    private bool mPressed = false;
    /// <summary>
    /// Pivot position at press time; OnDrag raycasts from this fixed pose so that successive hit
    /// points are measured in one stable frame.
    /// </summary>
    private Vector3 startCameraPos;
    /// <summary>
    /// Last drag hit on mPlane; the difference from the new hit is the frame's pan delta.
    /// </summary>
    private Vector3 mLastPos;
    /// <summary>
    /// Holds a layer index from NameToLayer, not a bit mask; OnClick shifts it into a mask.
    /// </summary>
    private LayerMask uiSceneraryMask;

    /// <summary>
    /// Object driven by Follow; cleared by EndFollow, and Follow mode ends on its own when this
    /// becomes null.
    /// </summary>
    private GameObject objToFollow;

    /// <summary>
    /// Anchor child that the scripted camera moves onto; its parent is scriptFollowCamTarget, which
    /// the camera looks at.
    /// </summary>
    private Transform scriptFollowCamEye;
    private Transform scriptFollowCamTarget;

    /// <summary>
    /// Pose snapshot taken when a scripted camera starts, used as the Lerp origin; time accumulates
    /// seconds since then.
    /// </summary>
    private struct ScriptCamStart
    {
        public Vector3 camParentPosition;
        public Vector3 transformPosition;
        public Quaternion transformRotation;
        public float time;
    }
    private ScriptCamStart scriptCamStart;

    /// <summary>
    /// Pivot local position at Shake start; only its y is restored when the shake ends.
    /// </summary>
    private Vector3 shakeBasePosition;
    private float shakeIntensity = 0.0f;
    private float shakeTime = 0.0f;
    private float shakeTimer = 0.0f;

    /// <summary>
    /// True while a two-finger pinch is in progress; prevZoomDelta is the finger distance from the
    /// previous pinch sample.
    /// </summary>
    private bool mZooming;
    private float prevZoomDelta;

    /// <summary>
    /// Smoothed per-frame pan delta; after release ApplyMomentum keeps moving the pivot by it as it
    /// decays.
    /// </summary>
    private Vector3 momentum = Vector3.zero;
    /// <summary>
    /// Pivot position at the end of the previous Follow call, used to detect when the start-follow
    /// has settled.
    /// </summary>
    private Vector3 prevPos;

    /// <summary>
    /// Awake registers the Messenger listeners and scales the zoom settings; OnDestroy removes
    /// exactly the same six listeners.
    /// </summary>
    private void Awake()
    {
        // Singleton registration happens before Start, so other objects can reach the instance in
        // their own Start.
        Instance = this;

        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.AddListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnGameStartCountdown);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.CAMERA_LOCK, OnCameraLock);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.CAMERA_FOLLOW, OnCameraFollow);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.CAMERA_LOCK_LANE, OnCameraLockLane);

        // Clamps the aspect ratio to 4:3..16:9 and maps it to 1..0: 16:9 gives 0, 4:3 gives 1, and
        // 16:10 (1.6) gives 1 - 0.2667/0.4444 = 0.4.
        float factor = 1- Mathf.InverseLerp(1.33333333f, 1.77777777f, Mathf.Clamp((float)Screen.width/(float)Screen.height, 1.33333333f, 1.77777777f));
        // These fields are changed in place, so with zoomFactor_4_3 = 1 a 4:3 screen doubles every
        // zoom value below and 16:9 leaves them unchanged.
        zoomFactor_4_3 *= factor;      
        startingZoom *= (1 + zoomFactor_4_3);
        startingTransitionEndZoom *= (1 + zoomFactor_4_3);
        maxZoom *= (1 + zoomFactor_4_3);
        minZoom *= (1 + zoomFactor_4_3);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger.RemoveListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnGameStartCountdown);
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_LOCK, OnCameraLock);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_FOLLOW, OnCameraFollow);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.CAMERA_LOCK_LANE, OnCameraLockLane);
    }

    /// <summary>
    /// Builds the pivot hierarchy; camParent, camDistance and the zoom axes exist only if the
    /// centre ray hits mPlane.
    /// </summary>
    void Start()
    {
        scriptTransitionTranslationStrength = defaultScriptTransitionTranslationStrength;
        scriptTransitionRotationStrength = defaultScriptTransitionRotationStrength;
        // Caches the Camera, whose viewport conversions are used by the drag, click and follow
        // code.
        cam = GetComponent<Camera>();

        // Uses camTarget's up rather than world up, so the interaction plane can be tilted with
        // that transform.
        mPlane = new Plane(camTarget.rotation * Vector3.up, camTarget.position);
        cameraAnimator = GetComponent<Animator>();

        Vector3 coordCenter = new Vector3(0.5f, 0.5f, 0);
        Ray ray = cam.ViewportPointToRay(coordCenter);
        float enter = 0.0f;
        // Raycasting the viewport centre finds the ground point the camera is looking at, which
        // becomes the orbit pivot.
        if (mPlane.Raycast(ray, out enter))
        {
            centerPosition = ray.GetPoint(enter);
            
            GameObject go = new GameObject("CamParent");
            camParent = go.transform;
            camParent.position = centerPosition;

            // Reparenting keeps the camera's world pose; panning later moves only the parent, and
            // zoom moves only the camera.
            this.transform.parent = camParent;
            // Moves the AudioListener to the pivot, so audio is heard from the look point rather
            // than the zoomed camera position.
            InGame.Utils.UnityUtils.MoveComponent<AudioListener>(GetComponent<AudioListener>(), camParent.gameObject);
            
            // Offset from pivot to camera; its length fixes camDistance, and its direction defines
            // the tilt axis.
            var delta = transform.position - camParent.position;
            camDistance = Vector3.Magnitude(delta);
            camLeft = Vector3.Cross(delta.normalized, Vector3.up);

            // Crossing world up with camLeft gives a horizontal vector, which UpdateZoom rotates
            // up by the zoom angle.
            camBaseFront = Vector3.Cross(Vector3.up, camLeft);

            // Applies the starting zoom at once so the first frame already uses the zoom curve's
            // angle and distance.
            currentZoom = startingZoom;
            UpdateZoom();
        }else{
            Debug.LogError("camera can not found a plane collision");
        }

        // Makes NGUI send events that hit no UI to this object, which is how OnPress, OnDrag,
        // OnScroll and OnClick get called.
        UICamera.fallThrough = this.gameObject;

        vm = GetComponent<VisualManager>();

        // Stored once because OnClick needs this layer on every click.
        uiSceneraryMask = LayerMask.NameToLayer("UI scenario");
    }

    /// <summary>
    /// Handles the debug shake toggle, advances the start zoom transition, and arms that transition
    /// once the game has started.
    /// </summary>
    void Update()
    {
        // NOTE: Force a shake, this is a global bool
        if (forceShake)
        {
            // forceShake is an inspector toggle; clearing it first makes each toggle produce
            // exactly one shake.
            forceShake = false;
            Shake(1, 1);
        }

        // Example with startTransitionTime 1.25 and delay 0.5: zoom stays at startingZoom until
        // 0.5 s, is halfway along the curve at 1.125 s, and reaches startingTransitionEndZoom at
        // 1.75 s.
        if (startTransitionEnabled && startTransitionTime != 0)
        {
            // Evaluated before elapsed is advanced and clamped, so one more frame runs with
            // elapsed at the end and the curve at exactly 1.
            startTransitionEnabled = (startTransitionElapsed < startTransitionTime + startTransitionDelay);
            float z = startTransitionZoom.Evaluate(Mathf.Clamp01((startTransitionElapsed - startTransitionDelay) / startTransitionTime));
            currentZoom = Mathf.Lerp(startingZoom, startingTransitionEndZoom, z);

            startTransitionElapsed += Time.deltaTime;

            if (startTransitionElapsed >= startTransitionTime + startTransitionDelay)
            {
                startTransitionElapsed = startTransitionTime + startTransitionDelay;
            }
        }
        else
        {
            startTransitionEnabled = false;
        }

        // Game-started handling: finds the simulation if needed and arms the start zoom
        // transition.
        if (gameState == GameState.GameStarted)
        {
            if (simulation == null)
            {
                if (GameManager.Instance != null)
                {
                    simulation = GameManager.Instance.GetSimulation();
                }
            }

            // startTransitionElapsed never returns to zero once it has advanced, so this arms the
            // start transition only once per game; it takes effect from the next frame's block
            // above.
            if (startTransitionEnabled == false && startTransitionElapsed == 0.0f)
            {
                startTransitionEnabled = true;
            }
        }
    }

    private void OnGameStartCountdown()
    {
        if (cameraAnimator)
        {
            cameraAnimator.SetTrigger("StartCountdown");
        }
    }

    /// <summary>
    /// Hands control from the countdown Animator to script: the animator is disabled so it stops
    /// writing the transform, and drag and zoom are enabled.
    /// </summary>
    private void OnGameStart()
    {
        if (cameraAnimator)
        {
            cameraAnimator.enabled = false;
        }
        gameState = GameState.GameStarted;
        dragEnabled = true;
        zoomEnabled = true;

        if (followStartPoint)
        {
            StartCoroutine(FollowStartPoint(delayFollowStartPoint));
        }
    }

    /// <summary>
    /// After the delay, follows the start point with the gentler followStartPointStrength until
    /// Follow sees it has settled.
    /// </summary>
    private IEnumerator FollowStartPoint(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (followStartPoint != null)
        {
            StartFollow(followStartPoint, false);
            // Set after StartFollow because the CamState setter clears this flag when the state
            // was already Follow.
            followingInvokerOnStart = true;
        }
    }

    /// <summary>
    /// Switches to game over, disables input, and hands the winner to a GameOverSequence on this
    /// object if one exists.
    /// </summary>
    void OnGameFinished()
    {
        gameState = GameState.GameOver;
        
        // The simulation's winner is used only when GameManager has no GameResult; otherwise the
        // result's winner replaces it.
        Common.PlayerTeam winner = simulation.GetWinner();
        if (GameManager.Instance != null && GameManager.Instance.GameResult != null)
        {
            winner = GameManager.Instance.GameResult.winner;
        }

        GameOverSequence gameOver = GetComponent<GameOverSequence>();
        if (gameOver)
        {
            gameOver.Trigger(winner);
        }

        dragEnabled = false;
        zoomEnabled = false;
    }

    /// <summary>
    /// Ignored while a scripted camera runs unless forced; UpdateZoom is called at once to re-apply
    /// the orbit pose.
    /// </summary>
    public void StartFollow(GameObject newObj, bool force = false)
    {
        if (CamState != State.ScriptFollowCam || force)
        {
            CamState = State.Follow;
            objToFollow = newObj;
            UpdateZoom();
        }
    }

    /// <summary>
    /// Does nothing outside Follow unless forced; a forced call from ScriptFollowCam returns to
    /// Normal and, through the setter, starts the spring-back.
    /// </summary>
    public void EndFollow(bool force = false)
    {
        if (CamState == State.Follow || force)
        {
            CamState = State.Normal;
            objToFollow = null;
        }
    }

    /// <summary>
    /// Records the pivot's current local position so the shake can restore its height when it ends;
    /// Shake() applies the offsets in LateUpdate.
    /// </summary>
    public void Shake(float intensity, float time)
    {
        shakeBasePosition = camParent.localPosition;

        shakeIntensity = intensity;
        shakeTime = time;
        shakeTimer = 0.0f;
    }

    /// <summary>
    /// Any click closes popups; outside game over it also reports which lane the player clicked.
    /// </summary>
    public void OnClick()
    {
        if(GameManager.Instance)
        {
            GameManager.Instance.ClosePopups();
        }

        if( gameState != GameState.GameOver )
        {
			// Lets NGUI decide from drag distance whether this press still counts as a click.
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
    
            // Converts through viewport coordinates because the event position comes from the UI
            // camera and the ray must be cast from this camera.
            Vector3 coordCenter = UICamera.currentCamera.ScreenToViewportPoint(UICamera.lastEventPosition);

            Ray ray = cam.ViewportPointToRay(coordCenter);

            RaycastHit hit;
            int lane = 0;
            // The layer index is shifted into a one-bit mask; only objects on the "UI scenario"
            // layer that carry HudGenericData produce a LANE_CLICK broadcast.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << uiSceneraryMask))
            {
                HudGenericData tag = hit.transform.GetComponent<HudGenericData>();
                if (tag != null)
                {
                    lane = tag.laneID;
                    
                    Messenger<int>.Broadcast(MessengerEventsEnum.LANE_CLICK, lane);
                }
            }
        }
    }

    /// <summary>
    /// Tracks the press used for dragging and starts pinch mode when exactly two touches are down;
    /// scripted camera mode ignores input.
    /// </summary>
    public void OnPress(bool pressed)
    {
        if (camState == State.ScriptFollowCam)
        {
            return;
        }

        if (this.enabled && NGUITools.GetActive(this.gameObject) && dragEnabled == true)
        {
            if (pressed)
            {
                // Pinch starts only on the press that brings the count to exactly two; the finger
                // distance then becomes the baseline for OnDrag's zoom.
                if (UICamera.activeTouches.Count == 2)
                {
                    UICamera.MouseOrTouch t1 = UICamera.activeTouches[0];
                    UICamera.MouseOrTouch t2 = UICamera.activeTouches[1];
                    float delta = (t1.pos - t2.pos).magnitude;

                    if (!mZooming)
                    {
                        mZooming = true;
                        prevZoomDelta = delta;
                    }
                }
                else
                {
                    mZooming = false;
                }

                // Only the first press of a gesture records the touch ID and stops momentum; a
                // second finger joining leaves these alone.
                if (!mPressed)
                {
                    mTouchID = UICamera.currentTouchID;
                    mPressed = true;
                    mStarted = false;
                    momentum = Vector3.zero;

                    // Zoom momentum is kept when this press begins a pinch, so a pinch does not
                    // cancel the previous zoom glide.
                    if (!mZooming) 
                        zoomMomentum = 0;

                    startCameraPos = camParent.localPosition;
                }
            }
            else
            {
                // Only releasing the touch that started the press ends dragging, but any release
                // ends pinch mode.
                if (mPressed && mTouchID == UICamera.currentTouchID)
                {
                    mPressed = false;
                }
                mZooming = false;
            }
        }
    }

    /// <summary>
    /// Handles both pinch zoom and one-finger pan; any pan by the owning touch stops minimap motion
    /// and ends Follow.
    /// </summary>
    public void OnDrag(Vector2 delta)
    {
        if (lockPosition)
        {
            return;
        }

        GameManager.Instance.ClosePopups();

        if (camState == State.ScriptFollowCam)
        {
            return;
        }
        
        if (mPressed && mTouchID == UICamera.currentTouchID && this.enabled && NGUITools.GetActive(this.gameObject) && dragEnabled == true)
        {
            minimapFollow = false;
            minimapKeepFollowing = false;

            // Example: on a 1000-pixel-wide screen, fingers spreading by 50 pixels give rel 0.1,
            // which OnZoom subtracts (times zoomSpeed) from currentZoom.
            if (mZooming && UICamera.activeTouches.Count == 2)
            {
                UICamera.MouseOrTouch t1 = UICamera.activeTouches[0];
                UICamera.MouseOrTouch t2 = UICamera.activeTouches[1];
                float curDelta = (t1.pos - t2.pos).magnitude;
                float rel = (curDelta - prevZoomDelta) / (Screen.width * 0.5f);
                prevZoomDelta = curDelta;
                Vector2 focus = (t1.pos + t2.pos) * 0.5f;
                OnZoom(rel, focus);
            }

            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
            Vector3 coordCenter = UICamera.currentCamera.ScreenToViewportPoint(UICamera.lastEventPosition);
            // Raycasting from the press-time pose instead of the moving one keeps the hit points
            // from shifting with the camera's own pan.
            Vector3 tempCamParentPosition = camParent.localPosition;
            camParent.localPosition = startCameraPos;

            Ray ray = cam.ViewportPointToRay(coordCenter);
            float enter = 0.0f;
            if (mPlane.Raycast(ray, out enter))
            {
                var hit = ray.GetPoint(enter);
                var deltaH = hit - mLastPos;
                mLastPos = hit;

                if (!mStarted)
                {
                    mStarted = true;
                    deltaH = Vector3.zero;
                }

                if (deltaH.x != 0.0f || deltaH.y != 0.0f)
                {
                    deltaH = camParent.InverseTransformDirection(deltaH);
                    deltaH = camParent.TransformDirection(deltaH);
                }
                
                // Spring the momentum to the updated value
                momentum = NGUIMath.SpringLerp(momentum, deltaH, momentumAmount, Time.deltaTime);
                
                // The pivot is restored before moving, so the delta adds to where the camera
                // actually was.
                if (dragEnabled == true)
                {
                    camParent.localPosition = tempCamParentPosition;
                    // Move subtracts the delta, so the ground point under the finger stays under
                    // it as the finger moves.
                    Move(deltaH);
                }

                if (CamState == State.Follow)
                {
                    EndFollow();
                }
            }
        }
    }

    /// <summary>
    /// Mouse-wheel input from NGUI fall-through, routed through the same zoom path as pinch, using
    /// the mouse position as focus.
    /// </summary>
    private void OnScroll(float delta)
    {
        if (lockPosition)
        {
            return;
        }
        OnZoom(delta, Input.mousePosition);
    }

    /// <summary>
    /// Applies raw zoom without clamping; CheckZoomLimits pulls overshoot back during LateUpdate.
    /// The screenPos focus is not used by the shown code.
    /// </summary>
    private void OnZoom(float delta, Vector3 screenPos)
    {
        if (lockPosition)
        {
            return;
        }

        GameManager.Instance.ClosePopups();

        if (camState == State.ScriptFollowCam)
        {
            return;
        }
        
        // zoomEnabled is cleared at game over and can be set by CAMERA_LOCK, which turns both
        // pinch and wheel zoom off.
        if (zoomEnabled == true)
        {
            float zoomDelta = delta * zoomSpeed;
            currentZoom -= zoomDelta;
        
            // Spring the zoom momentum as well
            zoomMomentum = NGUIMath.SpringLerp(zoomMomentum, zoomDelta, zoomMomentumAmount, Time.deltaTime);
            
            UpdateZoom();
        }
    }

    /// <summary>
    /// Places the camera on its orbit around the pivot from currentZoom; it is the only place where
    /// zoom turns into a camera pose.
    /// </summary>
    private void UpdateZoom()
    {
        if (lockPosition)
        {
            return;
        }
        
        // Example with minZoom 1 and maxZoom 3: currentZoom 2 gives t 0.5, the ease-in-out curve
        // gives 0.5, and the tilt is 50 degrees between 40 and 60.
        float t = Mathf.InverseLerp(minZoom, maxZoom, currentZoom);
        float k = zoomAngleCurve.Evaluate(t);
        float beta = Mathf.Lerp(zoomAngleMin, zoomAngleMax, k);
        Vector3 camNorm = Quaternion.AngleAxis(beta, camLeft) * camBaseFront;
        
        // InverseLerp clamps t, so past the limits the angle stays fixed while the distance still
        // scales with currentZoom.
        Vector3 newCamPos = camParent.transform.position + Vector3.Normalize(camNorm) * camDistance * currentZoom;
        Vector3 parentPosition = camParent.transform.position;

        //transition for script transitions back into normal cam
        if (recoverFromScriptCam)
        {
            // Springs position and rotation separately using the per-event strengths set by
            // CAMERA_FOLLOW.
            this.transform.position = NGUIMath.SpringLerp(this.transform.position, newCamPos, scriptTransitionTranslationStrength, Time.deltaTime);
            Quaternion newRotation = Quaternion.LookRotation(parentPosition - this.transform.position, Vector3.up);
            this.transform.rotation = NGUIMath.SpringLerp(this.transform.rotation, newRotation, scriptTransitionRotationStrength, Time.deltaTime);

            // Recovery ends once the camera is within 0.1 units (0.01 squared) and 0.1 degrees of
            // the orbit pose; after that the pose is snapped.
            recoverFromScriptCam = (newCamPos - this.transform.position).sqrMagnitude > 0.01f || Quaternion.Angle(newRotation, this.transform.rotation) > 0.1f;
        }
        else
        {
            this.transform.position = newCamPos;
            this.transform.LookAt(parentPosition, Vector3.up);
        }
    }

    /// <summary>
    /// Each frame blends pivot, camera position and rotation from the snapshot toward the anchor
    /// pose along scriptTransition.
    /// </summary>
    private void UpdateScriptFollowCam()
    {
        Vector3 followTarget = scriptFollowCamTarget.position;
        // The pivot keeps its own height and moves only horizontally over the target.
        followTarget.y = camParent.position.y;

        scriptCamStart.time += Time.deltaTime;
        // scriptTransition is built by OnCameraFollow with its last key at (time, 1), so the blend
        // reaches the anchor pose after that many seconds.
        float t = scriptTransition.Evaluate(scriptCamStart.time);

        camParent.position = Vector3.Lerp(scriptCamStart.camParentPosition, followTarget, t);

        this.transform.position = Vector3.Lerp(scriptCamStart.transformPosition, scriptFollowCamEye.position, t);
        Quaternion targetRotation = Quaternion.LookRotation(scriptFollowCamTarget.position - scriptFollowCamEye.position, Vector3.up);
        this.transform.rotation = Quaternion.Lerp(scriptCamStart.transformRotation, targetRotation, t);
    }

    /// <summary>
    /// minimapFollow is a one-frame request set from outside; LateUpdate clears it and keeps
    /// pulling through minimapKeepFollowing until within 0.001 units.
    /// </summary>
    private bool minimapKeepFollowing;
    internal Vector3 minimapFollowPosition;
    internal bool minimapFollow;

    /// <summary>
    /// Zoom is corrected first so the position limits use the corrected zoom; the result is true
    /// while the pivot is inside its hard limit band.
    /// </summary>
    private bool CheckLimits()
    {
        CheckZoomLimits();
        return CheckPositionLimits();
    }

    /// <summary>
    /// Lets zoom go past a limit by at most zoomHardLimitIn or zoomHardLimitOut and springs it back
    /// toward the limit.
    /// </summary>
    private void CheckZoomLimits()
    {
        bool limitIn = currentZoom < minZoom;
        bool limitOut = currentZoom > maxZoom;

        if (limitIn || limitOut)
        {
            float zoomDiff = !limitIn ? (currentZoom - maxZoom) : (minZoom - currentZoom);
            // Example: maxZoom 3, zoomHardLimitOut 0.01, currentZoom 3.05 gives ratio 5, so
            // momentum is dropped and zoom snaps to 3.01 before springing toward 3.
            float normalizedZoomDiff = zoomDiff / (!limitIn ? zoomHardLimitOut : zoomHardLimitIn);
            if (normalizedZoomDiff > 1.0f)
            {
                zoomMomentum = 0.0f;
                currentZoom = !limitIn ? (maxZoom + zoomHardLimitOut) : (minZoom - zoomHardLimitIn);
            }

            currentZoom = NGUIMath.SpringLerp(currentZoom, !limitIn ? maxZoom : minZoom, zoomLimitSpringStrength, Time.deltaTime);
        
            UpdateZoom();
        }
    }

    /// <summary>
    /// Keeps the pivot inside a rectangle on the x-z plane, allowing a soft overshoot that springs
    /// back harder the farther it goes.
    /// </summary>
    private bool CheckPositionLimits()
    {
        // Shrink grows linearly from zero at minZoom to zoomOutLimitShrink at maxZoom; y of the
        // shrink applies to world z.
        Vector2 shrink = (currentZoom - minZoom) / (maxZoom - minZoom) * zoomOutLimitShrink;
        Vector3 middle = leftLimit.position + (rightLimit.position - leftLimit.position) / 2.0f;
        // Both corners move toward the middle as zoom goes from minZoom to
        // startingTransitionEndZoom, so the rectangle shrinks to its centre at that zoom.
        Vector3 newLeft = Vector3.Lerp(leftLimit.position, middle, Mathf.InverseLerp(minZoom, startingTransitionEndZoom, currentZoom));
        Vector3 newRight = Vector3.Lerp(rightLimit.position, middle, Mathf.InverseLerp(minZoom, startingTransitionEndZoom, currentZoom));
        // Min and Max per component make the result independent of which corner transform is
        // which.
        Vector3 min = Vector3.Min(newLeft, newRight);
        Vector3 max = Vector3.Max(newLeft, newRight);
        Vector2 limitMin = new Vector2(min.x + shrink.x, min.z + shrink.y);
        Vector2 limitMax = new Vector2(max.x - shrink.x, max.z - shrink.y);
        Vector2 camPos2D = new Vector2(camParent.position.x, camParent.position.z);
        // The 0.0001 margin keeps a pivot lying on an edge from counting as outside.
        var left = limitMin.x >= camPos2D.x + 0.0001f;
        var down = limitMin.y >= camPos2D.y + 0.0001f;
        var right = limitMax.x <= camPos2D.x - 0.0001f;
        var up = limitMax.y <= camPos2D.y - 0.0001f;
        // Picks the nearest point of the rectangle: a corner when two sides are crossed, the edge
        // point when one is, and the pivot itself when inside.
        Vector2 target =
            left && down ? limitMin :
                right && up ? limitMax :
                    left && up ? new Vector2(limitMin.x, limitMax.y) :
                        right && down ? new Vector2(limitMax.x, limitMin.y) :
                            left ? new Vector2(limitMin.x, camPos2D.y) :
                                down ? new Vector2(camPos2D.x, limitMin.y) :
                                    right ? new Vector2(limitMax.x, camPos2D.y) :
                                        up ? new Vector2(camPos2D.x, limitMax.y) : camPos2D;

        if (target != camPos2D)
        {
            minimapFollow = false;
            
            var dt = target - camPos2D;
            
            // Uses currentZoom directly, not normalised: with defaults, zoom 1 allows 12.5 units
            // of overshoot and zoom 2 allows 15.
            var magnitude = hardLimitMin + (hardLimitMax - hardLimitMin) * (currentZoom);
            // Squared distance over the squared band, so the ratio is 1 at the band's edge.
            var normalizedMagnitude = dt.sqrMagnitude / (magnitude * magnitude);
            float strength;
            
            if (normalizedMagnitude > 1.0f)
            {
                // Beyond the band, the pivot is first placed exactly one band width from the
                // limit, then springs at full strength.
                camPos2D = target - dt.normalized * magnitude;
                strength = softLimitStrengthMax;
            }
            else
            {
                // Example: overshoot 6.25 with band 12.5 gives ratio 0.25 and strength 2 + 8 *
                // 0.25 = 4.
                strength = softLimitStrengthMin + (softLimitStrengthMax - softLimitStrengthMin) * normalizedMagnitude;
            }

            camPos2D = NGUIMath.SpringLerp(camPos2D, target, strength, Time.deltaTime);
            camParent.position = new Vector3(camPos2D.x, camParent.position.y, camPos2D.y);
            
            // False when the pivot had reached the band's edge; Follow mode skips following on
            // such frames.
            return normalizedMagnitude < 1.0f;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Pans in the pivot's local x and z only; the sign is inverted so drag deltas move the ground
    /// with the finger.
    /// </summary>
    private void Move(Vector3 worldDelta)
    {
        Vector3 pos = this.camParent.localPosition;
        pos.x -= worldDelta.x;
        pos.z -= worldDelta.z;

        this.camParent.localPosition = pos;
    }

    /// <summary>
    /// Runs after all Update calls, so the pivot reacts to this frame's input and messages before
    /// rendering.
    /// </summary>
    void LateUpdate()
    {
        switch (CamState)
        {
            case State.Normal:
            {
                if (minimapFollow || minimapKeepFollowing)
                {
                    // Springs the pivot toward the minimap's requested point and keeps doing so on
                    // later frames until it is within 0.001 units.
                    camParent.position = NGUIMath.SpringLerp(camParent.position, minimapFollowPosition, minimapStrength, Time.deltaTime);
                    minimapKeepFollowing = Vector3.Distance(camParent.position, minimapFollowPosition) >= 0.001f;
                    minimapFollow = false;
                }

                // Momentum is applied before the limits so any glide past an edge is corrected in
                // the same frame.
                ApplyMomentum();
                CheckLimits();
            }
                break;
            case State.Follow:
            {
                minimapKeepFollowing = false;
                minimapFollow = false;
                
                var modelConnection = objToFollow == null? null : objToFollow.GetComponent<ModelConnection>();
                
                // Follow ends when the target is destroyed or its model's health is zero or below;
                // the limits still run that frame.
                if (objToFollow == null || (modelConnection != null && modelConnection.model.health <= 0))
                {
                    EndFollow();
                    CheckLimits();
                }
                else
                {
                    ApplyMomentum();
                    if (CheckLimits())
                    {
                        //unless the player is interacting with the camera, follow the invoker
						if (mPressed == false || (mPressed == true && UICamera.dragCount <= 0) || dragEnabled == false)
                        {
                            // Following waits until the limits report the pivot inside the band
                            // and the player is not dragging.
                            Follow();
                        }
                    }
                }
            }
                break;
            case State.ScriptFollowCam:
            {
                UpdateScriptFollowCam();
            }
                break;
        }

        // Orbit updates that must run every frame, not only on input: the start zoom and the
        // spring-back from a scripted camera.
        if (startTransitionEnabled || recoverFromScriptCam)
        {
            UpdateZoom();
        }
        
        // Shake runs last so its offset sits on top of every other position change this frame.
        Shake();
    }

    /// <summary>
    /// Applies pan and zoom glide after release; while the screen is held, both only decay, at the
    /// held rates.
    /// </summary>
    private void ApplyMomentum()
    {
        float d = Time.deltaTime;

        // Apply momentum
        if (momentum.magnitude >= 0.0001f)
        {
            // SpringDampen decays the vector in place and returns this frame's step, which Move
            // applies as a pan.
            if (!mPressed)
            {
                Move(NGUIMath.SpringDampen(ref momentum, momentumDampen, d));

                // Eliminate really small values so they don't draw the camera into an incorrect position
                if (momentum.magnitude < 0.0001f)
                {
                    momentum = Vector3.zero;
                }
            } 
            else
            {
                NGUIMath.SpringDampen(ref momentum, momentumDampenHeld, d);
            }
        }

        // Apply zoom momentum
        if (Mathf.Abs(zoomMomentum) >= 0.0001f)
        {
            if (!mPressed)
            {
                // Subtracted like OnZoom's delta, so the glide continues in the pinch's direction.
                currentZoom -= InGame.Utils.MathUtils.SpringDampen(ref zoomMomentum, zoomMomentumDampen, d);

                // Eliminate really small values so they don't draw the camera into an incorrect position
                if (Mathf.Abs(zoomMomentum) < 0.0001f)
                {
                    zoomMomentum = 0.0f;
                }

                // Zoom changed, so the camera pose is rebuilt; drag momentum needs no rebuild
                // because it moves only the pivot.
                UpdateZoom();
            }
            else
            {
                InGame.Utils.MathUtils.SpringDampen(ref zoomMomentum, zoomMomentumDampenHeld, d);
            }
        }
    }

    /// <summary>
    /// Jitters the pivot in local x and y for shakeTime seconds, then restores its local height.
    /// </summary>
    private void Shake()
    {
        if (shakeTime > 0.0f)
        {
            shakeTimer += Time.deltaTime;
            if (shakeTimer < shakeTime)
            {
                // Full strength until 75% of the duration, then a linear fall to zero: at k 0.875,
                // 4k - 3 is 0.5, giving strength 0.5.
                float k = shakeTimer / shakeTime;

                float strength = 1.0f - Mathf.Clamp(4.0f * k - 3.0f, 0.0f, 1.0f);
                float shakeX = (UnityEngine.Random.value * 2.0f - 1.0f) * shakeIntensity * strength;
                float shakeY = (UnityEngine.Random.value * 2.0f - 1.0f) * shakeIntensity * strength;
                // Offsets add up over frames instead of being measured from shakeBasePosition.
                camParent.localPosition += new Vector3(shakeX, shakeY, 0.0f);
            }
            else
            {
                Vector3 currentPos = this.camParent.localPosition;
                // Only y is reset to the base; x and z keep their values.
                this.camParent.localPosition = new Vector3(currentPos.x, shakeBasePosition.y, currentPos.z);

                shakeTime = 0.0f;
            }
        }
    }

    private void Follow()
    {
        //find the pivot point of the camera
        Plane plane = new Plane(Vector3.up, camParent.position);
        // Distance along the camera's forward ray to the horizontal plane at the pivot's height.
        float planeDistToCamera;
        plane.Raycast(new Ray(this.transform.position, this.transform.forward), out planeDistToCamera);
        // Point the camera is actually looking at on that plane; diffToParent is its offset from
        // the pivot, zero when the camera aims straight at it.
        Vector3 pivot = transform.position + transform.forward * planeDistToCamera;
        Vector3 diffToParent = pivot - camParent.position;
        // transform the position of the unit into screen position and screen position into 3d space
        Vector3 objToFollowPos = objToFollow.transform.position;
        // Removing that offset gives the pivot position that would put the unit where the camera
        // looks.
        Vector3 unitTravelVector = objToFollowPos - diffToParent;
        
        //viewport position
        Vector3 vp = cam.WorldToViewportPoint(unitTravelVector);
        
        // World line at the pivot scene's starting centre z; its two projected points, one unit
        // apart in x, define the central axis on screen.
        float ymax = centerPosition.z;
        Vector3 currentCenterPos3v_LS = new Vector3(unitTravelVector.x, unitTravelVector.y, ymax);
        Vector2 currentCenterPos2v_VS = cam.WorldToViewportPoint(currentCenterPos3v_LS);
        Vector2 otherCenterPos2v_VS = cam.WorldToViewportPoint(currentCenterPos3v_LS + Vector3.right);

        //finding the line intersection is more complicated
        //the vertical line through the point to follow
        Vector2 followLineStart = vp;
        // A vertical line in viewport space through the unit; where it crosses the central axis
        // gives the vertical distance used below.
        Vector2 followLineEnd = vp + Vector3.up;

        Vector2 centerLineStart = currentCenterPos2v_VS;
        Vector2 centerLineEnd = otherCenterPos2v_VS;
        
        Vector2 clamped = InGame.Utils.MathUtils.LineIntersectionPoint(followLineStart, followLineEnd, centerLineStart, centerLineEnd);
            
        // Viewport height of the unit above the central axis; followCenterWeight scales how much
        // of it is removed, from 0 (ignore) to 1 (centre on the axis).
        var currentCenterDist = vp.y - clamped.y;
        
                
        if (objToFollow != null)
        {
            var mc = objToFollow.GetComponent<ModelConnection>();
            
            if (mc != null && mc.model != null)
            {
                var globals = GameManager.Instance.Globals;
                
                // Skew grows with the model's position along the lane: with followHorizontalSkewX
                // 0.6, a model at half of laneLength - invokerOffset adds 0.3 to the horizontal
                // shift.
                var xShiftCorrectionToInvokerPos = globals != null ? followHorizontalSkewX * (mc.model.posx / (globals.laneLength - globals.invokerOffset)) : 0;
                // Units not on the player's team use the right-side shifts. Subtracting the shift
                // picks another viewport point to centre on: a horizontal shift of -0.25 aims 0.25
                // viewport widths right of the unit, leaving the unit left of centre.
                vp -= mc.model.team != CoreGame.GameUtils.GetPlayerTeam() ? new Vector3(followRightHorizontalShift + xShiftCorrectionToInvokerPos, followRightVerticalShift + followCenterWeight * currentCenterDist, 0) : new Vector3(followLeftHorizontalShift + xShiftCorrectionToInvokerPos,followLeftVerticalShift + followCenterWeight * currentCenterDist , 0);
            }
        }


        // vp keeps the unit's depth in z from WorldToViewportPoint, so the unprojected point lies
        // at that distance from the camera.
        Vector3 worldPoint = cam.ViewportToWorldPoint(vp);
        
        Vector3 unitToCam = worldPoint - transform.position;
        var camToPointDir = unitToCam.normalized;

        float portionOfHypThatsNeeded;

        // 0.017453292 converts degrees to radians, so c0 is the cosine of the ray's angle from
        // straight down.
        float c0 = Mathf.Cos(0.017453292f * Vector3.Angle(camToPointDir, Vector3.down));

        // Ray length at which the ray drops from the camera's height to the pivot's height, the
        // right-triangle hypotenuse.
        portionOfHypThatsNeeded = (transform.position.y-camParent.position.y) / c0;


        //recalc world point
        worldPoint = transform.position + camToPointDir * portionOfHypThatsNeeded;
        worldPoint.y = camParent.position.y;
        
        // Only the horizontal part of the look-point offset is removed; the pivot's height is
        // kept.
        worldPoint -= Vector3.ProjectOnPlane(diffToParent, Vector3.up);
        
        // The start follow uses the gentler followStartPointStrength; a normal follow uses
        // followStrength.
        camParent.position = NGUIMath.SpringLerp(camParent.position, worldPoint, followingInvokerOnStart? followStartPointStrength : followStrength, Time.deltaTime);
        // The start follow ends, returning to Normal, once the pivot moves 0.01 units or less in a
        // frame.
        if (followingInvokerOnStart && Vector3.SqrMagnitude(camParent.position - prevPos) <= InGame.Utils.MathUtils.Sqr(0.01f))
        {
            followingInvokerOnStart = false;
            EndFollow();
        }
        prevPos = camParent.position;
    }

    /// <summary>
    /// Reads "time", "locked", "zoom" and "scroll"; a lock takes zoom and scroll permissions from
    /// the event, defaulting both to off.
    /// </summary>
    private void OnCameraLock(Common.Parameters eventParams)
    {
        float time = eventParams.ParseFloat("time", 0.0f);

        bool locked = eventParams.ParseBool("locked", true);

        if (locked == true)
        {
            zoomEnabled = eventParams.ParseBool("zoom", false);
            dragEnabled = eventParams.ParseBool("scroll", false);

            if (time > 0.0f)
            {
                // Pending unlock coroutines are not stopped by later events, so an earlier unlock
                // timer can re-enable input after a newer lock.
                StartCoroutine(UnlockCamera(time));
            }
        }
        else if (time > 0.0f)
        {
            StartCoroutine(UnlockCamera(time));
        }
        else
        {
            dragEnabled = true;
            zoomEnabled = true;
            // An immediate unlock also resets the state, ending a follow or scripted camera;
            // leaving the scripted camera starts the spring-back.
            CamState = State.Normal;
        }
    }

    /// <summary>
    /// Logs through the tutorial, then re-enables both drag and zoom after the wait, whatever they
    /// were set to meanwhile.
    /// </summary>
    private IEnumerator UnlockCamera(float timeSecs)
    {
        Tutorial.Instance.Log(string.Format("OnCameraUnlock time:{0}", timeSecs));
        
        yield return new WaitForSeconds(timeSecs);

        dragEnabled = true;
        zoomEnabled = true;
    }

    /// <summary>
    /// "target" names a scene object; with "anchor" the scripted camera blends onto that child,
    /// without it the object is force-followed, and an empty target force-ends following.
    /// </summary>
    private void OnCameraFollow(Common.Parameters eventParams)
    {
        string path = eventParams.ParseString("target", string.Empty);
        if (!string.IsNullOrEmpty(path))
        {
            GameObject go = GameObject.Find(path);
            if (go)
            {
                if (eventParams.Contains("anchor"))
                {
                    string anchor = eventParams.ParseString("anchor", string.Empty);
                    // These values replace the fields for every later spring-back, not only this
                    // event; scriptTransition is also rebuilt over "time" seconds, default 1.
                    scriptTransitionTranslationStrength = eventParams.ParseFloat("translationStrength", defaultScriptTransitionTranslationStrength);
                    scriptTransitionRotationStrength = eventParams.ParseFloat("rotationStrength", defaultScriptTransitionRotationStrength);
                    scriptTransition = AnimationCurve.EaseInOut(0.0f, 0.0f, eventParams.ParseFloat("time", 1.0f), 1.0f);

                    Transform anchorTransform = go.transform.Find(anchor);
                    if (anchorTransform != null)
                    {
                        // The snapshot must be taken before the state changes, since
                        // UpdateScriptFollowCam lerps from it starting next LateUpdate.
                        scriptCamStart.camParentPosition = camParent.position;
                        scriptCamStart.transformPosition = this.transform.position;
                        scriptCamStart.transformRotation = this.transform.rotation;
                        scriptCamStart.time = 0.0f;

                        scriptFollowCamTarget = go.transform;
                        scriptFollowCamEye = anchorTransform;

                        CamState = State.ScriptFollowCam;
                    }
                    else
                    {
                        Tutorial.Instance.LogWarning(string.Format("OnCameraFollow : anchor '{0}' NOT FOUND", anchor));
                    }
                }
                else
                {
                    // Forced, so a plain follow command takes over even from a running scripted
                    // camera.
                    StartFollow(go, true);
                }
            }
            else
            {
                Tutorial.Instance.LogWarning(string.Format("OnCameraFollow : '{0}' NOT FOUND", path));
            }
        }
        else
        {
            EndFollow(true);
        }
    }

    /// <summary>
    /// Forwards the "name" parameter to the lane selection controller when a VisualManager was
    /// found at Start.
    /// </summary>
    private void OnCameraLockLane(Common.Parameters eventParams)
    {
        if(vm)
        {
            vm.laneSelectionController.LockLane(eventParams.ParseString("name", string.Empty));
        }
    }

    /// <summary>
    /// Coarse game phase used to gate click handling and the start transition.
    /// </summary>
    public enum GameState
    {
        GameStart,
        GameStarted,
        GameOver
    }

    /// <summary>
    /// Camera behaviour selected in LateUpdate; transitions go through the CamState setter, which
    /// tracks the script-camera spring-back.
    /// </summary>
    public enum State
    {
        Normal, 
        Follow,
        ScriptFollowCam
    }

    public Plane groundPlane;

    [Header("Other")]
    public bool lockPosition;
    /// <summary>
    /// Inspector toggle; Update consumes it and runs one Shake(1, 1).
    /// </summary>
    public bool forceShake;
    
    //! Flag indicating whether the CameraController should follow the invoker on start or not.
    [SerializeField] private bool followingInvokerOnStart = false;

    //! time since the GAME_START event
    private float startTransitionElapsed = 0.0f;

    /// <summary>
    /// Controls the start zoom transition; Update enables it once after game start and clears it
    /// when elapsed passes startTransitionTime + startTransitionDelay. Setting lockPosition makes
    /// UpdateZoom return early, so the transition cannot move the camera.
    /// </summary>
    private bool startTransitionEnabled = false;
}
