/*
 * Turns finger and mouse-wheel input into camera motion around the active bot: one finger orbits
 * and tilts, two fingers pan and pinch-zoom, and the wheel zooms toward the cursor. Touch and Move
 * collect up to two fingers in activeFingers. Move hands tracked fingers to MoveCamera, and End or
 * Cancel drop them and reset the zoom and pan flags. PanTo and CorrectZoom only build eased
 * curves; Update plays them each frame in EDITOR or CONSTRUCTION mode and discards them in any
 * other mode. Manual zooming clears the zoom curve and a new touch clears the orbit and tilt
 * curves, so user input overrides a running animation.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CameraController : Controller {
    /// <summary>
    /// Fingers steering the camera, at most two, in arrival order; with two fingers, the one at
    /// index 1 drives the pinch and pan calculations.
    /// </summary>
    public List<Finger> activeFingers = new List<Finger>();
    /// <summary>
    /// Fingers here also count for single-finger orbiting in MoveCamera; End removes a finger from
    /// both lists.
    /// </summary>
    public List<Finger> listeningFingers = new List<Finger>();

    private float panThreshold = 0.007f;
    private bool zooming = false;
    private bool zoomingOut = false;
    private bool panning = false;
    private bool panZoom = false;
    /// <summary>
    /// Seconds a zoom-out pinch must last in DETAIL mode before Update leaves that mode.
    /// </summary>
    private float zoomingOutTime = 0.15f;
    private float zoomingOutTimer = 0;
    private float panTimer = 0;
    private float panLockTime = 0.1f;
    /// <summary>
    /// Set by CorrectZoom, played by Update along z only, and cleared by any manual zoom.
    /// </summary>
    private Curve zoomCurve;
    private float zoomTime = 3;
    /// <summary>
    /// Orbit and tilt curves run from 0 to a total angle; Update applies only the change since the
    /// last frame, tracked in lastOrbitAngle and lastTiltAngle.
    /// </summary>
    private Curve orbitCurve;
    private float lastOrbitAngle = 0;
    private Curve tiltCurve;
    private float lastTiltAngle = 0;
    /// <summary>
    /// Dead band, in screen widths, that the finger separation must leave around currentPinchDist
    /// before a panning pinch counts as zoom.
    /// </summary>
    private float pinchBuffer = 0.01f;
    private float initialPinchDist;
    private float currentPinchDist;
    private float initialZoom;
    /// <summary>
    /// Zoom distance per screen width of pinch change in PinchZoom.
    /// </summary>
    private float zoomScale = 10f;
    /// <summary>
    /// Orbit or tilt per screen width of finger travel per second; see MoveCamera.
    /// </summary>
    private float rotateRate = 12000f;
    private float maxCameraDistance = 7;
    private bool mousePanning = false;
    private Vector2 lastMousePosition;
    

	public virtual void Update() {
        // A positive wheel value gives direction -1, the zoom-in branch of Zoom, aimed at the
        // cursor with a fixed amount.
        float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
        if (scrollWheel != 0)
            Zoom(-scrollWheel, Input.mousePosition, 0.045f);
        // Pinching outward is the gesture that leaves DETAIL mode; it must persist for
        // zoomingOutTime, and the timer restarts whenever the condition breaks.
        if (StateControl.mode == Modes.DETAIL && zooming && zoomingOut) {
            zoomingOutTimer += Time.deltaTime;
            if (zoomingOutTimer >= zoomingOutTime) {
                StateControl.ExitDetailMode();
                // ToArray copies are needed because End removes each finger from the lists being
                // walked; ending them stops the pinch from acting on the mode just entered.
                foreach (Finger finger in activeFingers.ToArray()) {
                    End(finger, 0);
                }
                foreach (Finger finger in listeningFingers.ToArray()) {
                    End(finger, 0);
                }
            }
        } else {
            zoomingOutTimer = 0;
        }
        if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.CONSTRUCTION) {
            Vector3 delta;
            if (zoomCurve != null) {
                // Only the z part of the gap between the curve value and the bot's position is
                // passed on, so this curve changes depth only.
                delta = zoomCurve.VVector3() - StateControl.activeBotControl.transform.position;
                StateControl.activeBotControl.CameraTranslate(new Vector3(0, 0, delta.z));
                if (zoomCurve.Position(Time.time) >= 1)
                    zoomCurve = null;
            }
            if (orbitCurve != null) {
                // CameraOrbit receives the per-frame change, not the curve value: values 0, 4, 9
                // give steps of 4 and then 5.
                float nextAngle = orbitCurve.V();
                var delAngle = nextAngle - lastOrbitAngle;
                lastOrbitAngle = nextAngle;
                StateControl.activeBotControl.CameraOrbit(delAngle);
                if (orbitCurve.Position() >= 1)
                    orbitCurve = null;
            }
            if (tiltCurve != null) {
                float nextAngle = tiltCurve.V();
                var delAngle = nextAngle - lastTiltAngle;
                lastTiltAngle = nextAngle;
                StateControl.activeBotControl.CameraTilt(delAngle);
                if (tiltCurve.Position() >= 1)
                    tiltCurve = null;
            }
        } else {
            // Curves are dropped outside these modes rather than paused.
            zoomCurve = null;
            orbitCurve = null;
            tiltCurve = null;
        }
    }

    /// <summary>
    /// Builds orbit and tilt curves that turn the view toward a world position over time seconds,
    /// eased at both ends; Update plays them.
    /// </summary>
    public virtual void PanTo(Vector3 position, float time, bool stopWhenOnScreen) {
        Vector3 direction = position - StateControl.activeBot.transform.position;

        //calculate orbit
        float orbitAngle;
        // Vector3.forward projected onto the plane normal to the bot's up is zero when up is
        // exactly forward or back. Those two cases measure from -up and +up instead.
        var upness = Vector3.Dot(Vector3.forward, StateControl.activeBot.transform.up);
        if (upness == 1) {
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(-Vector3.up, StateControl.activeBot.transform.up),
                            Vector3.ProjectOnPlane(direction, StateControl.activeBot.transform.up));
        } else if (upness == -1) {
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(Vector3.up, StateControl.activeBot.transform.up),
                            Vector3.ProjectOnPlane(direction, StateControl.activeBot.transform.up));
        } else {
            // Vector3.Angle is unsigned, from 0 to 180, so the turning direction is set below.
            orbitAngle = Vector3.Angle(Vector3.ProjectOnPlane(Vector3.forward, StateControl.activeBot.transform.up),
                            Vector3.ProjectOnPlane(direction, StateControl.activeBot.transform.up));
        }
        //in certain directions, just want the ship to end up in the center of the screen
        if (stopWhenOnScreen) {
            var fovy = StateControl.editorCamera.fieldOfView * Mathf.Deg2Rad;
            // Horizontal field of view from the vertical one and the aspect: 60° vertical at 16:9
            // gives about 91.5°, so modAngle is about 41°.
            var fovx = 2 * Mathf.Atan(Mathf.Tan(fovy / 2) * StateControl.editorCamera.aspect);
            float modAngle = Mathf.Rad2Deg * fovx * 0.45f;
            // Shrinks the angle toward zero by up to modAngle without crossing zero: 30° becomes 0
            // and 60° becomes about 19°, so the target ends inside the view instead of at its
            // centre.
            orbitAngle -= Mathf.Min(modAngle, Mathf.Abs(orbitAngle)) * Mathf.Sign(orbitAngle);
        }
        // Targets with positive x turn the other way.
        if (Vector3.Dot(Vector3.right, direction) > 0) {
            orbitAngle *= -1;
        }
        orbitCurve = new LinearInterpol(0, orbitAngle, time);
        orbitCurve.timeWarp = Interpol.SineSlowStartEnd;
        // Must match the curve's start so the first step in Update is not a jump.
        lastOrbitAngle = 0;

        //calculate tilt
        var tiltAngle = Vector3.Angle(Vector3.forward, StateControl.activeBot.transform.up) -
                            Vector3.Angle(direction, StateControl.activeBot.transform.up);
        // Same trim as the orbit, using 45% of the vertical field of view (27° for 60°).
        if (stopWhenOnScreen) {
            float modAngle = StateControl.editorCamera.fieldOfView * 0.45f;
            tiltAngle -= Mathf.Min(modAngle, Mathf.Abs(tiltAngle)) * Mathf.Sign(tiltAngle);
        }
        tiltCurve = new LinearInterpol(0, tiltAngle, time);
        tiltCurve.timeWarp = Interpol.SineSlowStartEnd;
        lastTiltAngle = 0;
    }

    public virtual void PanTo(Vector3 position, float time) {
        PanTo(position, time, false);
    }

    public override bool Touch(Finger finger, int catchOrder) {
        // Returns false in SELECTOR and STARTUP so the touch is not taken; every other path
        // returns true, even when the finger is not added.
        if (StateControl.mode == Modes.SELECTOR || StateControl.mode == Modes.STARTUP) return false;
        if (!StateControl.posing && catchOrder == 0 && activeFingers.Count < 2) {
            activeFingers.Add(finger);
            StateControl.movingCamera = true;
            // Seeds the pinch reference with the current separation in screen widths: 300 px apart
            // on a 1000 px screen gives 0.3.
            if (activeFingers.Count == 2) {
                float d = Vector2.Distance(activeFingers[0].position, activeFingers[1].position);
                d /= Screen.width;
                currentPinchDist = Mathf.Abs(d);
            }
            if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.CONSTRUCTION)
                StateControl.ReOpenPartDrawer();
            // A new touch stops any PanTo animation.
            orbitCurve = null;
            tiltCurve = null;
            return true;
        }
        return true;
    }

    public override bool Move(Finger finger, int catchOrder) {
        if (catchOrder != 0) return true;
        // A finger that first arrives through Move while a slot is free is only registered here;
        // it moves the camera from its next event.
        if (!StateControl.posing && activeFingers.IndexOf(finger) == -1 && activeFingers.Count < 2) {
            activeFingers.Add(finger);
            StateControl.movingCamera = true;
        } else if (activeFingers.IndexOf(finger) != -1) {
            MoveCamera(finger);
        }
        return true;
    }
    public override bool Stationary(Finger finger, int catchOrder) {
        return Move(finger, catchOrder);
    }
    public override bool End(Finger finger, int catchOrder) {
        activeFingers.Remove(finger);
        listeningFingers.Remove(finger);
        if (activeFingers.Count == 0) StateControl.movingCamera = false;
        // With fewer than two fingers the pinch state resets, which also stops the detail-mode
        // exit timer in Update.
        if (activeFingers.Count < 2) {
            zooming = false;
            panning = false;
        }
        return true;
    }

    public override bool Tap(Finger finger, int catchOrder) {
        // Tapping empty space removes every ModifyGizmo and closes any open Poser gizmo.
        if (catchOrder > 0) return true;
        ModifyGizmo[] gizmos = (ModifyGizmo[])FindObjectsOfType(typeof(ModifyGizmo));
        for (int i = 0; i < gizmos.Length; ++i) {
            gizmos[i].Destroy();
        }
        //close gizmo
        Poser[] posers = FindObjectsOfType(typeof(Poser)) as Poser[];
        for (int i = 0; i < posers.Length; ++i) {
            if (posers[i].IsGizmoOpen()) posers[i].CloseGizmo();
        }
        return true;
    }

    public override bool Cancel(Finger finger, int catchOrder) {
        return End(finger, catchOrder);
    }

    public virtual bool MoveCamera(Finger finger) {
        // Ignores input while detail mode is opening or closing.
        if (StateControl.enteringDetailMode || StateControl.exitingDetailMode || mousePanning) {
            return false;
        }
        // With two fingers only the second finger's event does the work, so the pair is handled
        // once per update; activeFingers[0] is its partner.
        if (activeFingers.Count == 2 && activeFingers.IndexOf(finger) == 1) {
            int secondFingerIndex = activeFingers.IndexOf(finger);
            Finger secondFinger = activeFingers[0];

            // Change in separation since the previous frame, in screen widths: positive when the
            // fingers spread, negative when they close.
            float d = Vector2.Distance(finger.position, secondFinger.position) - Vector2.Distance(finger.position - finger.deltaPosition, secondFinger.position - secondFinger.deltaPosition);
            d /= Screen.width;
            //for zoom out detection
            float directionalScaledPinchDist = Mathf.Abs(d);
            //for threshold stuff
            float scaledPinchDist = Vector2.Distance(finger.position, secondFinger.position) / Screen.width;
            float panOffset = panThreshold * Screen.width;

            //pan
            if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.CONSTRUCTION) {
                // Pans only when both fingers moved this frame, by the shift of their midpoint
                // from last frame to now.
                if (finger.deltaPosition.sqrMagnitude > 0 && secondFinger.deltaPosition.sqrMagnitude > 0) {
                    Pan((finger.position - finger.deltaPosition + (secondFinger.position -
                            secondFinger.deltaPosition)) / 2, (finger.position + secondFinger.position) / 2);
                    if (!panning) panning = true;
                } else {
                    panning = false;
                }
            }
            //zoom
            if ((!panning && d > 0) || (panning && scaledPinchDist > currentPinchDist + pinchBuffer)) { //zoom in
                if (!zooming) zooming = true;
                // DETAIL and REALIZER do not zoom, but zooming and zoomingOut are still set for
                // the exit check in Update.
                if (StateControl.mode != Modes.DETAIL && StateControl.mode != Modes.REALIZER)
                    Zoom(-1, (finger.position + secondFinger.position) / 2, directionalScaledPinchDist);
                zoomingOut = false;
                // Drags the reference so it trails the separation by pinchBuffer: a reference of
                // 0.30 and a separation of 0.32 give 0.31.
                if (panning) currentPinchDist += scaledPinchDist - (currentPinchDist + pinchBuffer);
            } else if ((!panning && d < 0) || (panning && scaledPinchDist < currentPinchDist - pinchBuffer)) { //zoom out
                if (!zooming) zooming = true;
                if (StateControl.mode != Modes.DETAIL && StateControl.mode != Modes.REALIZER)
                    Zoom(1, (finger.position + secondFinger.position) / 2, directionalScaledPinchDist);
                zoomingOut = true;
                if (panning) currentPinchDist += scaledPinchDist - (currentPinchDist - pinchBuffer);
            } else {
                zooming = false;
                panZoom = false;
            }
        } else if (activeFingers.Count == 1 &&
                        (activeFingers.IndexOf(finger) != -1 || listeningFingers.IndexOf(finger) != -1)) {
            // One finger: REALIZER turns the bot, DETAIL turns the bot about the active part, and
            // other modes turn the camera.
            if (StateControl.mode != Modes.DETAIL) {
                if (StateControl.mode == Modes.REALIZER) {
                    // The rate scales with travel relative to screen width: 10 px in a 0.016 s
                    // frame on a 1000 px screen gives 10*0.016*12000/1000 = 1.92.
                    StateControl.activeBotControl.BotOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width);
                    StateControl.activeBotControl.BotTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width);
                } else {
                    StateControl.activeBotControl.CameraOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width);
                    StateControl.activeBotControl.CameraTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width);
                }
            } else {
                StateControl.activeBotControl.BotOrbit(-finger.deltaPosition.x * Time.deltaTime * rotateRate / Screen.width, StateControl.activePart.transform.position);
                StateControl.activeBotControl.BotTilt(finger.deltaPosition.y * Time.deltaTime * rotateRate / Screen.width, StateControl.activePart.transform.position);
            }
        }
        return true;
    }

    /// <summary>
    /// Converts the midpoint shift to a world offset at the bot's depth, then limits it so the
    /// bot's bounds stay near the screen centre.
    /// </summary>
    public virtual void Pan(Vector2 position0, Vector2 position1) {
        if (StateControl.activeBotControl.isEmpty) return;

        StateControl.SetMaxZ();

        //calculate translation
        Vector3 p1 = Util.GetPointInPlane(new Plane(-Vector3.forward, StateControl.activeBot.transform.position), position1);
        Vector3 p0 = Util.GetPointInPlane(new Plane(-Vector3.forward, StateControl.activeBot.transform.position), position0);
        Vector3 pan = p1 - p0;
        //keep ship on screen regardless of zoom state
        Bounds shipBox = StateControl.activeBotControl.GetBounds(); ;
        Vector3 cameraCompare = shipBox.center + pan;
        // 0 with the camera at minZoom, 1 at maxZoom.
        float shipBoxLerp = (Vector3.Distance(StateControl.activeBot.transform.position, StateControl.editorCamera.transform.position) - StateControl.minZoom)
                        / (StateControl.maxZoom - StateControl.minZoom);
        Vector3 camDiff = shipBox.max - shipBox.min;
        // The guard corners move from the box corners when zoomed in to the box centre when zoomed
        // out. A zoomed-in bot may be panned until its edge reaches mid-screen, a zoomed-out one
        // until its centre does.
        Vector3 lowerBoundBase = shipBox.min + (shipBox.size * shipBoxLerp) * 0.5f;
        Vector3 upperBoundBase = shipBox.max - (shipBox.size * shipBoxLerp) * 0.5f;
        Vector3 upperBound = StateControl.editorCamera.WorldToViewportPoint(upperBoundBase);
        Vector3 lowerBound = StateControl.editorCamera.WorldToViewportPoint(lowerBoundBase);
        Vector3 modUpperBound = StateControl.editorCamera.WorldToViewportPoint(upperBoundBase + pan);
        Vector3 modLowerBound = StateControl.editorCamera.WorldToViewportPoint(lowerBoundBase + pan);

        // Scales the pan so the guard point stops at viewport 0.5: lowerBound.x 0.3 and
        // modLowerBound.x 0.7 give (0.5-0.3)/(0.7-0.3) = 0.5, half the pan. If the point is
        // already past 0.5, the ratio clamps to 0 and that axis does not move.
        if (pan.x > 0 && modLowerBound.x > 0.5f) {
            pan.x = pan.x * Mathf.Clamp((0.5f - lowerBound.x) / (modLowerBound.x - lowerBound.x), 0, 1);
        }
        if (pan.y > 0 && modLowerBound.y > 0.5f) {
            pan.y = pan.y * Mathf.Clamp((0.5f - lowerBound.y) / (modLowerBound.y - lowerBound.y), 0, 1);
        }
        // Mirror cases for a negative pan, using the upper guard corner.
        if (pan.x < 0 && modUpperBound.x < 0.5f) {
            pan.x = pan.x * Mathf.Clamp((upperBound.x - 0.5f) / (upperBound.x - modUpperBound.x), 0, 1);
        }
        if (pan.y < 0 && modUpperBound.y < 0.5f) {
            pan.y = pan.y * Mathf.Clamp((upperBound.y - 0.5f) / (upperBound.y - modUpperBound.y), 0, 1);
        }

        StateControl.activeBotControl.CameraTranslate(pan);
    }

    /// <summary>
    /// Takes one step toward or away from a screen point; direction &gt; 0 zooms out, anything else
    /// zooms in, and amount scales the step together with pinchSpeed and frame time.
    /// </summary>
    public virtual void Zoom(float direction, Vector2 position, float amount) {
        if (StateControl.mode == Modes.SELECTOR || StateControl.activeBotControl == null) return;

        //bounded to protect from z-fighting
        
        StateControl.SetMaxZ();

        //calculate translation
        Vector3 focal = new Vector3();
        if (StateControl.activeBotControl.isEmpty) focal = StateControl.activeBotControl.transform.position;
        else focal = StateControl.activeBotControl.rootPart.transform.position;
        // The plane z = focal.z (normal -forward, distance focal.z).
        Plane rootPlane = new Plane(-Vector3.forward, focal.z);
        Ray ray = StateControl.editorCamera.ScreenPointToRay(position);
        float hitDist;
        // Raycast fails when the ray is parallel to the plane or the plane lies behind it; nothing
        // moves then.
        if (!rootPlane.Raycast(ray, out hitDist)) {
            Debug.Log("Zoom raycast failed.");
            return;
        }
        Vector3 point = new Vector3();
        point = ray.GetPoint(hitDist);
        if (StateControl.activeBotControl.isEmpty)
            point = focal;
        else {
            //point is in box bounds
            Bounds modBox = StateControl.activeBotControl.GetBounds();
            // Keeps the zoom target over the bot's bounds in x and y.
            point.x = Mathf.Clamp(point.x, modBox.min.x, modBox.max.x);
            point.y = Mathf.Clamp(point.y, modBox.min.y, modBox.max.y);
        }

        Vector3 tDir = new Vector3();
        Vector3 zAdjust = new Vector3();
        if (direction > 0) { //zoon out
            tDir = (point - StateControl.editorCamera.transform.position).normalized;
            zAdjust = StateControl.editorCamera.transform.position;
            zAdjust.z = StateControl.cameraMaxZ;
            // Zoom out heads from the focal point toward the camera's x,y at cameraMaxZ.
            // ClampMagnitude only shortens, so the direction has unit length unless the two points
            // are closer than 1.
            tDir = Vector3.ClampMagnitude(zAdjust - focal, 1) *
                                StateControl.pinchSpeed * amount * Time.deltaTime; //zoom
            // Caps the step at the remaining distance so it cannot pass its end point.
            tDir = Vector3.ClampMagnitude(tDir, Vector3.Distance(zAdjust, focal));
        } else { //zoom in
            //protect from zfighting
            
            zAdjust = StateControl.editorCamera.transform.position + new Vector3(0, 0, 1);
            // Zoom in heads from the target point toward one unit in front of the camera; the cap
            // that follows stops the step there.
            tDir = Vector3.ClampMagnitude(zAdjust - point, 1) *
                                StateControl.pinchSpeed * amount * Time.deltaTime; //zoom
            tDir = Vector3.ClampMagnitude(tDir, Vector3.Distance(zAdjust, point));
        }

        StateControl.activeBotControl.CameraTranslate(tDir);
        // Manual zoom cancels a running CorrectZoom animation.
        if (zoomCurve != null) zoomCurve = null;

    }

    //0 - 10
    //multiplied by pinchScale to get new z target.
    //uses initial and current pinch dist to adjust zoom appropriately. (locks or oscilates otherwise)
    public virtual void PinchZoom(Vector2 position0, Vector2 position1, bool initial) {
        if (StateControl.mode == Modes.SELECTOR || StateControl.activeBotControl.isEmpty) return;

        //bounded to protect from z-fighting

        StateControl.SetMaxZ();

        // Zooms toward the midpoint of the two fingers.
        Vector2 position = (position0 + position1) * 0.5f;
        //calculate translation
        Plane rootPlane = new Plane(-Vector3.forward, StateControl.activeBotControl.rootPart.transform.position.z);
        Ray ray = StateControl.editorCamera.ScreenPointToRay(position);
        float hitDist;
        if (!rootPlane.Raycast(ray, out hitDist)) {
            Debug.Log("Zoom raycast failed.");
            return;
        }
        Vector3 point = ray.GetPoint(hitDist);
        Bounds modBox = StateControl.activeBotControl.GetBounds();
        point.x = Mathf.Clamp(point.x, modBox.min.x, modBox.max.x);
        point.y = Mathf.Clamp(point.y, modBox.min.y, modBox.max.y);

        //calculate zoom amount
        float currentPinchScale = Vector2.Distance(position0, position1) / Screen.width;
        // initial must be true on the first call of a pinch to record the reference separation and
        // the bot's starting z; later calls measure from these.
        if (initial) {
            initialPinchDist = currentPinchScale;
            currentPinchDist = currentPinchScale;
            initialZoom = StateControl.activeBotControl.transform.position.z;
        }
        //prevents jitter from changing finger directions
        //maintains zoom space for zoom out calculations
        float lastPinchDist = currentPinchDist;
        // The reference trails the separation by pinchBuffer, so reversing direction inside the
        // band causes no zoom.
        if (currentPinchScale > currentPinchDist + pinchBuffer) {
            currentPinchDist += currentPinchScale - (currentPinchDist + pinchBuffer);
        } else if (currentPinchScale < currentPinchDist - pinchBuffer) {
            currentPinchDist += currentPinchScale - (currentPinchDist - pinchBuffer);
        }
        var pinchDelta = currentPinchDist - initialPinchDist;
        // With initialPinchDist 0.2 and currentPinchDist 0.35: 0.15 * 10 = 1.5 below initialZoom.
        var zoomTarget = initialZoom - pinchDelta * zoomScale;

        //constrain
        zoomTarget = Mathf.Clamp(zoomTarget, StateControl.editorCamera.transform.position.z + 1, StateControl.cameraMaxZ);
        var zoomAmount = zoomTarget - StateControl.activeBotControl.transform.position.z;

        Vector3 translate = Vector3.zero;
        // Compared with the reference from before this call, so a direction is chosen only when
        // the pinch leaves the dead band; otherwise translate stays zero.
        if (currentPinchScale > lastPinchDist + pinchBuffer) {   //zoom in
            translate = StateControl.editorCamera.transform.position + Vector3.forward - point;
        }
        if (currentPinchScale < lastPinchDist - pinchBuffer) {     //zoom out
            Vector3 zAdjust = StateControl.editorCamera.transform.position;
            zAdjust.z = StateControl.cameraMaxZ;
            translate = StateControl.activeBotControl.rootPart.transform.position - zAdjust;
        }
        // Rescaled so its z part equals zoomAmount; each branch only sets the x/y drift per unit
        // of z. A zero z part would divide by zero, so it is skipped.
        if (translate.z != 0) {
            float multiplier = zoomAmount / translate.z;
            translate *= multiplier;
            StateControl.activeBotControl.CameraTranslate(translate);
        }
        if (zoomCurve != null) zoomCurve = null;
    }

    //default zoom
    public virtual void CorrectZoom() {
        // Eases the bot back toward origin's x,y with z at cameraTargetZ over zoomTime seconds,
        // but Update applies only the z part.
        Vector3 target = StateControl.origin;
        StateControl.SetMaxZ();
        target.z = StateControl.cameraTargetZ;
        zoomCurve = new LinearInterpol(StateControl.activeBotControl.transform.position, target, zoomTime);
        zoomCurve.timeWarp = Interpol.SineSlowStartEnd;
    }
}
