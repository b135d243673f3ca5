/*
 * Tracks touch-screen input each frame and turns it into one TouchInfo per finger plus callbacks.
 * LateUpdate keys each TouchInfo by Unity fingerId. It resets the record when a finger first
 * appears or reuses a released id, then updates position, timing and GUI state and raycasts from
 * Camera.main against the interactive and collision layers. A second pass derives click, down, up,
 * move and held flags from the touch phases, raises the matching events and the registered
 * OnInput_Touch handlers, and marks lifted fingers as released so they are dropped on the
 * following LateUpdate. Init must run before use, and m_Active, set through Reset or Activate,
 * gates the whole per-touch pass.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using FrimaEngine;

/// <summary>
/// Gère l'input pour le touch.
/// </summary>
[FrimaManager]
public class InputManager : FrimaEngine.MonoSingleton<InputManager> {
    /// <summary>
    /// Signature of the handlers kept in m_Delegates_Touch; each registered handler is called once
    /// per frame for every tracked touch, after the events.
    /// </summary>
    public delegate void OnInput_Touch(TouchInfo aTouchInfo);

    /// <summary>
    /// Each event starts with an empty handler so it is never null; OnClick fires only when a
    /// release lands on the same object the touch started on.
    /// </summary>
    public event InputEvent OnClick = delegate {};
    public event InputEvent OnDown = delegate {};
    public event InputEvent OnUp = delegate {};
    public event InputEvent OnMove = delegate {};
    public event InputEvent OnHeld = delegate {};
    
    /// <summary>
    /// Added to the origin of every touch ray; Reset sets it back to zero, so a value must be
    /// assigned after Init or Activate to take effect.
    /// </summary>
    public Vector3 m_RaycastOffset = Vector3.zero;
    public LayerMask m_CollisionLayer;	//Layer on objects to calculate collision with the screen. For example: pipes for the mouse line.
    /// <summary>
    /// Objects on this mask take priority over m_CollisionLayer when choosing m_StartedOn and the
    /// click target.
    /// </summary>
    public LayerMask m_InteractiveObjectLayer;
    public LayerMask m_NGUILayer;		//Layer on ngui element. Will NOT allow any touch on gameplay element

    private bool m_TouchingScreen;			//for the whole input
    private bool m_TouchingScreenRightB;
    private float m_DoubleClickTimer;                   //timer for double click function
    public bool m_ClearDelegatesOnNewLevel = true;      //If true, the list containing the observers will be cleared when a new level is initialized.
    public bool m_DoubleTapDetectionOnRelease = false;  //Change the way the double tap is detected. If false, the delegate will be called as soon the second click happen. If true, the delegate will be called when the finger is lifted off the screen.
    /// <summary>
    /// A second new touch while m_DoubleClickTimer is still above zero is a double tap. Example:
    /// taps 0.15 s apart give a double tap; taps 0.25 s apart find the timer expired, so the second
    /// tap just restarts the 0.2 s window.
    /// </summary>
    private float m_DoubleClickDetectionDelay = 0.2f;   //delay before a single touch is called after having hit the ground
    private bool m_Active;
    
    //Cache variable
    private Vector3 m_AverageTouchGroundPos;
    private List<OnInput_Touch> m_Delegates_Touch;
    /// <summary>
    /// Live touches keyed by fingerId; an entry stays until the LateUpdate after it is marked
    /// released.
    /// </summary>
    private Dictionary<int, TouchInfo> m_TouchById;

    /// <summary>
    /// Initializes a new instance of the InputManager class.
    /// Called only by Awake(), must not be called directly.
    /// </summary>
    protected override void Init() {
        // Both collections must exist before LateUpdate or the delegate methods run, so Init
        // creates them before calling Reset.
        m_TouchById = new Dictionary<int, TouchInfo>();
        m_Delegates_Touch = new List<OnInput_Touch>();
        
        // Reset's default argument leaves the manager active from Awake on.
        Reset();
    }

    /// <summary>
    /// Activates or stops the manager
    /// </summary>
    /// <param name="aActivate"></param>
    public void Activate(bool aActivate = true) {
        // Activation only sets m_Active and clears per-frame state; tracked TouchInfo entries and
        // registered handlers stay in place.
        Reset(aActivate);
    }
    
    
    
    /// <summary>
    /// Init the manager
    /// </summary>
    /// <returns></returns>
    public IEnumerator InitManager()
    {
        // Activates at once, then yields one frame before the coroutine ends.
        Activate(true);
        yield return null;
    }

    public IEnumerator UnloadManager()
    {
        Activate(false);
        yield return null;
    }
    
    public void Reset(bool aActivate = true) {
        // Zeroing m_DoubleClickTimer means a tap before a Reset and a tap after it never pair into
        // a double tap.
        m_Active = aActivate;
        m_TouchingScreen = false;
        m_TouchingScreenRightB = false;
        m_DoubleClickTimer = 0;
        m_RaycastOffset = Vector3.zero;
    }

    /// <summary>
    /// With no main camera the whole pass returns early, which also skips the timer countdown at
    /// the end.
    /// </summary>
    private void LateUpdate() {
        if (m_Active){
            if (Camera.main == null) {return;}
            int i = 0;
            int n = 0, nbTouches = 0;

            m_TouchingScreen = false;
            
            if (Input.touchCount > 0) {
                nbTouches = Input.touchCount;
                m_TouchingScreen = true;
            }
            else {
                m_TouchingScreen = false;
            }
            
            for (i = 0; i < nbTouches; i++) {
                int touchId = 0;
                var newTouchInfo = false;
                touchId = Input.GetTouch(i).fingerId; //Id of the track
                
                if (!m_TouchById.ContainsKey(touchId)) {
                    m_TouchById[touchId]=new TouchInfo(touchId);
                    newTouchInfo = true;
                }
                TouchInfo touchInfo = m_TouchById[touchId];
                
                // A tracked entry flagged as released is reinitialised as a new touch; clearing
                // its flag below also keeps it from being removed this frame.
                if (touchInfo.m_Released) {
                    newTouchInfo=true;
                }
                if (newTouchInfo) {
                    touchInfo.m_UIHit = UICamera.hoveredObject;
                    touchInfo.m_ScreenPosStart = GetTouchPos(i);
                    touchInfo.m_ScreenPosLast = touchInfo.m_ScreenPosStart;
                    touchInfo.m_ScreenPosCur = touchInfo.m_ScreenPosStart;
                    touchInfo.m_NGUIUnderInput = GetNGUIUnderInputPosition(touchInfo.m_ScreenPosCur);
                    // At the start, "over GUI" means NGUI's hovered object is on the layer named
                    // UI, or the NGUI raycast hit something. Later frames recompute m_IsOverGUI
                    // from m_NGUILayer instead, while m_HasStartedOverGUI keeps the start value.
                    touchInfo.m_HasStartedOverGUI = (UICamera.hoveredObject != null && UICamera.hoveredObject.layer == (int)UnityEngine.LayerMask.NameToLayer("UI")) || touchInfo.m_NGUIUnderInput != null;
                    touchInfo.m_IsOverGUI = touchInfo.m_HasStartedOverGUI;
                    touchInfo.m_ScreenPosDelta = Vector3.zero;
                    touchInfo.m_TimeTouch = 0;
                    touchInfo.m_ScreenDistanceTraveled = 0;
                    touchInfo.m_Released = false;
                    touchInfo.m_DoubleTap = false;
                    // Uses this frame's touch count, so every tracked touch reports dual touching
                    // as soon as a second finger is down.
                    touchInfo.m_IsDualTouching = nbTouches > 1;
                    
                    n++;
                    //Double click detection on hit
                    if( !m_DoubleTapDetectionOnRelease ){
                        // The timer is shared by all fingers, so two fingers landing within the
                        // window, even in the same frame, also count as a double tap.
                        if (m_DoubleClickTimer > 0) {
                            touchInfo.m_DoubleTap = true;
                            m_DoubleClickTimer = 0;
                        }
                        else{
                            m_DoubleClickTimer = m_DoubleClickDetectionDelay;
                        }
                    }
                }
                else {
                    // Last is taken before Cur is replaced, so the delta is the move since the
                    // previous LateUpdate. Example: (100,200) then (110,195) gives a delta of
                    // (10,-5) and adds about 11.2 to m_ScreenDistanceTraveled.
                    touchInfo.m_ScreenPosLast = touchInfo.m_ScreenPosCur;
                    touchInfo.m_ScreenPosCur = GetTouchPos(i); //use final touch so it doesn't change
                    touchInfo.m_ScreenPosDelta = touchInfo.m_ScreenPosCur - touchInfo.m_ScreenPosLast;
                    touchInfo.m_TimeTouch += Time.deltaTime;
                    // Bit test of the hovered object's layer against the mask: layer 5 gives 1<<5
                    // = 32, which must be set in m_NGUILayer, and the object must also be active.
                    touchInfo.m_IsOverGUI = (UICamera.hoveredObject != null && UICamera.hoveredObject.activeSelf && ((1 << UICamera.hoveredObject.layer) & (int)m_NGUILayer) != 0);
                    touchInfo.m_UIHit = UICamera.hoveredObject;
                    touchInfo.m_ScreenDistanceTraveled += touchInfo.m_ScreenPosDelta.magnitude;
                    touchInfo.m_NGUIUnderInput = GetNGUIUnderInputPosition(touchInfo.m_ScreenPosCur);
                    touchInfo.m_IsDualTouching = nbTouches > 1;
                    n++;
                }
                
                // Every touch is raycast each frame from Camera.main through its current position,
                // up to 1000 units.
                Ray touchRay = Camera.main.ScreenPointToRay(touchInfo.m_ScreenPosCur);
                touchRay.origin += m_RaycastOffset;
                
                //interractive object
                RaycastHit object_hit;
                // On a miss only the flag is cleared and m_ObjectHit keeps the last hit, so
                // readers must check m_TouchingInteractiveObject first, as GetIsClick does.
                if (Physics.Raycast(touchRay, out object_hit, 1000,  (int)m_InteractiveObjectLayer)) {
                    touchInfo.m_ObjectHit = object_hit;
                    touchInfo.m_TouchingInteractiveObject = true;
                    
                    if (newTouchInfo) {
                        // m_StartedOn is set only on the frame the touch begins; an interactive
                        // hit wins, and the ground hit is used only when no interactive object was
                        // hit.
                        touchInfo.m_StartedOn = object_hit.transform.gameObject;
                    }
                }
                else {
                    touchInfo.m_TouchingInteractiveObject = false;
                }
                
                
                RaycastHit hit;
                if (Physics.Raycast(touchRay, out hit, 1000,  (int)m_CollisionLayer)) {
                    touchInfo.m_GroundHit = hit;
                    touchInfo.m_TouchingGround = true;
                    if (newTouchInfo && !touchInfo.m_TouchingInteractiveObject) {
                        touchInfo.m_StartedOn = hit.transform.gameObject;
                    }
                }
                else {
                    touchInfo.m_TouchingGround = false;
                }
            }
            
            
            
            //Send the callbacks and release finished touches
            List<int> finishedTouches=new List<int>();
            // Released entries are collected and removed after the loop, because removing from a
            // Dictionary while enumerating it makes the enumerator throw.
            foreach (KeyValuePair<int, TouchInfo> touchPair in m_TouchById) {
                TouchInfo touchInfo=m_TouchById[touchPair.Key];
                // An entry released on an earlier frame has already had its last callbacks, so it
                // is skipped and dropped now.
                if (touchInfo.m_Released) {
                    finishedTouches.Add(touchPair.Key);
                    continue;
                }
                
                // si l'input est bien grace au input manager par oposition a des changement dans le fichier InputBubbleManager qui modifiait les variables locales seulements
                if (!IsTouchingScreen(touchInfo.m_TouchID)) {
                    // A finger whose phase is Ended or Canceled, or that is gone from Input, is
                    // released here and still gets one last round of callbacks with m_Released
                    // set.
                    touchInfo.m_Released = true;
                    
                    // In release mode the same shared timer is armed and checked when the finger
                    // lifts instead of when it lands.
                    if( m_DoubleTapDetectionOnRelease ){
                        if (m_DoubleClickTimer > 0) {
                            touchInfo.m_DoubleTap = true;
                            m_DoubleClickTimer = 0;
                        }
                        else{
                            m_DoubleClickTimer = m_DoubleClickDetectionDelay;
                        }
                    }
                }
                
                touchInfo.m_IsClick = GetIsClick(touchInfo);
                // GetTouchIndex returns Input.touchCount for a finger no longer present, which
                // makes every phase helper below return false.
                int touchIndex = GetTouchIndex(touchInfo.m_TouchID);
                touchInfo.m_IsDown = GetIsDown (touchIndex);
                touchInfo.m_IsUp = GetIsUp (touchIndex);
                touchInfo.m_IsMove = GetIsMove (touchIndex, touchInfo.m_ScreenPosDelta);
                // Held needs a Stationary or Moved phase and m_TimeTouch above zero, so it can't
                // fire on the frame the touch begins, when the time was just reset.
                touchInfo.m_IsHeldDown = GetIsHeldDown(touchIndex, touchInfo.m_TimeTouch);
                // Callbacks fire in a fixed order: click, up, down, move, held, then each
                // OnInput_Touch handler.
                if (touchInfo.m_IsClick && OnClick != null) {
                    OnClick(touchInfo);
                }
                if (touchInfo.m_IsUp && OnUp != null) {
                    OnUp(touchInfo);
                }
                if (touchInfo.m_IsDown && OnDown != null) {
                    OnDown(touchInfo);
                }
                if (touchInfo.m_IsMove && OnMove != null) {
                    OnMove(touchInfo);
                }
                if (touchInfo.m_IsHeldDown && OnHeld != null) {
                    OnHeld(touchInfo);
                }
                
                for (int j = 0; j < m_Delegates_Touch.Count; j++) {
                    m_Delegates_Touch[j](touchInfo);
                }
            }
            
            for (i = 0; i < finishedTouches.Count; i++) {
                m_TouchById.Remove(finishedTouches[i]);
            }
        }
        
        // Counts down outside the m_Active check; the timer may end slightly below zero, which the
        // > 0 checks treat as closed.
        if (m_DoubleClickTimer > 0) {m_DoubleClickTimer -= Time.deltaTime;}
    }
    
    /// <summary>
    /// Get the ground world position from the given screen pos. Takes the m_RaycastOffset into account.
    /// </summary>
    /// <param name="aScreenPos"></param>
    /// <returns></returns>
    public Vector3 GetGroundWorldPositionFromScreenPos(Vector3 aScreenPos) {
        // Uses the same ray setup as touch rays; returns the hit point on m_CollisionLayer within
        // 1000 units, or Vector3.zero when nothing is hit.
        Ray screenPosRay = Camera.main.ScreenPointToRay(aScreenPos);
        screenPosRay.origin += m_RaycastOffset;
        RaycastHit hit;
        if (Physics.Raycast(screenPosRay, out hit, 1000,  (int)m_CollisionLayer)) {
            return hit.point;
        }
        return Vector3.zero;
    }
    
    /// <summary>
    /// Check if there's an element under the touch position (on NGUI layer). Take the collider of the camera over the ones of other cameras on top.
    /// </summary>
    /// <param name="aPosition"></param>
    /// <returns></returns>
    private GameObject GetNGUIUnderInputPosition(Vector3 aPosition) {
        // Cameras are tried in UICamera.list order, and the first one whose ray hits m_NGUILayer
        // decides the result.
        BetterList<UICamera> cameras = UICamera.list;
        for (int idx = 0; idx < cameras.size; ++idx) {
            UICamera cam = cameras[idx];
            // Disabled cameras are skipped, as is the camera at index 1 when its parent's name
            // contains ScrollListFeedbacks.
            if(!cam.enabled || (idx == 1 && cam.gameObject.transform.parent.name.Contains("ScrollListFeedbacks")) ) continue;
            //Skipping camera[1] if it is ScrollListFeedbacks 
            // ------------------------------------------------------------------------ HUB GESTION CAMERA UI NGUI
            Ray scrollRay = cam.cachedCamera.ScreenPointToRay(aPosition);
            scrollRay.origin+=m_RaycastOffset;
            RaycastHit hit;
            if (Physics.Raycast(scrollRay, out hit, 10000000, (int)m_NGUILayer) ) {
                return hit.transform.gameObject;
            }
            // ------------------------------------------------------------------------
            
        }
        return null;
    }

    /// <summary>
    /// Check is the input released on the same object as it started.
    /// </summary>
    /// <param name="aTouchInfo"></param>
    /// <returns></returns>
    private bool GetIsClick(TouchInfo aTouchInfo) {
        // The ground hit is taken first and then overridden by an interactive hit, matching how
        // m_StartedOn is chosen in LateUpdate.
        GameObject currentObject = null;
        if (aTouchInfo.m_TouchingGround && aTouchInfo.m_GroundHit.transform != null) {
            currentObject = aTouchInfo.m_GroundHit.transform.gameObject;
        }
        if (aTouchInfo.m_TouchingInteractiveObject && aTouchInfo.m_ObjectHit.transform != null) {
            currentObject = aTouchInfo.m_ObjectHit.transform.gameObject;
        }
        // A finger that lifts off a different object from where it started is not a click; if no
        // ray hit at either the start or the release, both sides are null and it still counts as
        // one.
        return aTouchInfo.m_Released && currentObject == aTouchInfo.m_StartedOn;
    }

    /// <summary>
    /// Linear search over tracked touches; returns null for an unknown fingerId, and a released
    /// touch can still be found until the next LateUpdate removes it.
    /// </summary>
    public TouchInfo GetTouchInfo(int aTouchId) {
        foreach (var pair in m_TouchById) {
            var touchInfo=m_TouchById[pair.Key];
            if (touchInfo.m_TouchID==aTouchId) {
                return touchInfo;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Maps a fingerId to its current index in Input. When the finger is absent it returns
    /// Input.touchCount (3 with three touches), which every touchCount &gt; index check rejects.
    /// </summary>
    private int GetTouchIndex(int aTouchID) {
        for (int i = 0; i < Input.touchCount; i++) {
            if (Input.GetTouch(i).fingerId == aTouchID) {
                return i;
            }
        }
        return Input.touchCount;
    }

    private bool GetIsDown(int aIndex) {
        if (Input.touchCount > aIndex) {
            return Input.GetTouch(aIndex).phase== TouchPhase.Began;
        }
        
        return false;
    }

    private bool GetIsHeldDown(int aIndex, float aTouchTime) {
        if (Input.touchCount > aIndex)
        {
            Touch _touch = Input.GetTouch(aIndex);
            return (_touch.phase == TouchPhase.Stationary || _touch.phase == TouchPhase.Moved) && aTouchTime > 0;
        }
        return false;
    }
    
    private bool GetIsUp(int aIndex) {
        if (Input.touchCount > aIndex) {
            return Input.GetTouch(aIndex).phase== TouchPhase.Ended;
        }
        
        return false;
    }
    
    /// <summary>
    /// A Moved phase alone is not enough; the screen delta computed in LateUpdate must also be
    /// nonzero.
    /// </summary>
    private bool GetIsMove(int aIndex, Vector3 aMoveDelta) {
        if (Input.touchCount > aIndex) {
            return Input.GetTouch(aIndex).phase== TouchPhase.Moved && aMoveDelta != Vector3.zero;
        }
        
        return false;
    }

    /// <summary>
    /// The argument is used as an index into Input.GetTouch, not as a fingerId; an index out of
    /// range gives Vector3.zero.
    /// </summary>
    public Vector3 GetTouchPos(int aTouchID = 0) {
        if (Input.touchCount > aTouchID) {
            var touchPos=Input.GetTouch(aTouchID).position;
            return new Vector3(touchPos.x, touchPos.y, 0);
        }
        return Vector3.zero;
    }
    
    /// <summary>
    /// Looks the finger up by fingerId; Ended and Canceled count as not touching, as does a finger
    /// missing from Input.
    /// </summary>
    public bool IsTouchingScreen(int aTouchID) {
        for (int i = 0; i < Input.touchCount; i++) {
            Touch touch = Input.GetTouch(i);
            if (touch.fingerId == aTouchID) {
                return !(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
            }
        }
        return false;
    }
    /// <summary>
    /// Reflects whether any touch existed in the last active LateUpdate; Reset clears it.
    /// </summary>
    public bool IsTouchingScreen() {
        
        
        return m_TouchingScreen;
    }
    
    /// <summary>
    /// Duplicate registrations are ignored, so each handler runs at most once per touch per frame.
    /// </summary>
    public void AddDelegate_Touch(OnInput_Touch aDelegate) {
        if (!m_Delegates_Touch.Contains(aDelegate))
            m_Delegates_Touch.Add(aDelegate);
    }

    /// <summary>
    /// Removing a handler that was never added does nothing.
    /// </summary>
    public void RemoveDelegate_Touch(OnInput_Touch aDelegate) {
        if (m_Delegates_Touch.Contains(aDelegate))
            m_Delegates_Touch.Remove(aDelegate);
    }

    public void SetActive(bool aActive)
    {
        // Goes through Reset, so this also clears the double-tap timer and m_RaycastOffset.
        Activate(aActive);
    }

}
