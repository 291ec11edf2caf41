/*
 * Lets the user drag an environment object around the grid cube in EDITOR mode, keeping it at a
 * fixed distance and turned to face the cube. Start registers with TouchControl after
 * PartController. It also records, in local space, the axis that points at the cube and its up
 * direction. Touch grabs on a hit of touchCollider and builds a drag sphere. Move slides the
 * object over that sphere via GetHitPosition, re-aims it, and orbits or tilts the camera near the
 * screen edges. End saves the pose by index along with the structure, and OnDestroy unregisters
 * and saves a zero pose.
 */
using UnityEngine;

[System.Serializable]
public class EnvironmentController : Controller {
    public Collider touchCollider;
    private bool grabbed;
    private Vector3 touchOffset;
    private Vector3 center;
    /// <summary>
    /// Squared radius of the drag sphere; it equals the collider's squared distance from the grid
    /// cube.
    /// </summary>
    private float radiusSquared;
    /// <summary>
    /// Stored in local space so it turns with the object; Move converts it back to world space.
    /// </summary>
    private Vector3 facingVector;
    private Vector3 upVector;
    public float minHeight = -100;
    public int index;

    private Vector3 originalPosition;
    private Quaternion originalRotation;

    public virtual void Start() {
        if (touchCollider) {
            TouchControl.instance.AddAfter(typeof(PartController), this);
            radiusSquared = (touchCollider.transform.position - StateControl.gridCube.transform.position).sqrMagnitude;
            facingVector = StateControl.gridCube.transform.position - touchCollider.transform.position;
            // Grid cube up projected onto the plane normal to the facing axis, so the two stay
            // perpendicular.
            upVector = transform.InverseTransformDirection(Vector3.ProjectOnPlane(StateControl.gridCube.transform.up, facingVector));
            facingVector = transform.InverseTransformDirection(facingVector);
        }
    }

    public override bool Touch(Finger finger, int catchOrder) {
        // Declines when another controller caught the finger first, the environment is off, the
        // mode is not EDITOR, or the camera is being moved.
        if (catchOrder > 0 || !StateControl.activeBotControl.environmentActive 
            || StateControl.mode != Modes.EDITOR || StateControl.movingCamera)
            return false;
        if (!grabbed && (bool)touchCollider && Util.IsPointOnCollider(touchCollider, finger.position)) {
            touchOffset = Util.GetPointOnCollider(touchCollider, finger.position) - touchCollider.transform.position;
            // The sphere centre is shifted by the same offset as the touched point. The radius
            // still equals the collider-to-cube distance, and the grabbed point, not the collider
            // centre, follows the finger.
            center = StateControl.gridCube.transform.position + touchOffset;
            radiusSquared = ((touchCollider.transform.position + touchOffset) - center).sqrMagnitude;
            grabbed = true;
            return true;
        }
        return false;
    }

    public override bool Move(Finger finger, int catchOrder) {
        if (catchOrder > 0) {
            grabbed = false;
            return false;
        }
        // A camera gesture releases the grab.
        if (StateControl.movingCamera) {
            grabbed = false;
            return false;
        }
        //setup
        Vector3 hitPosition = GetHitPosition(finger.position);
        //move body
        transform.position = transform.position + (Vector3.Slerp(touchCollider.transform.position, hitPosition - touchOffset, Time.deltaTime * 10) - touchCollider.transform.position);
        // The body has just been moved so the collider eases a step toward the finger's sphere
        // point, by factor Time.deltaTime * 10 (about a sixth at 60 fps). point keeps that
        // collider position for use after the rotations.
        Vector3 point = touchCollider.transform.position;
        //move control
        Vector3 worldFacingVector = transform.TransformDirection(facingVector);
        Vector3 toPosition = StateControl.gridCube.transform.position - touchCollider.transform.position;
        // First aims the stored facing axis at the grid cube, then rolls so the stored up axis
        // matches the cube's up projected across the line of sight.
        transform.rotation = Quaternion.FromToRotation(worldFacingVector, toPosition) * transform.rotation;
        Vector3 controlUpVector = transform.TransformDirection(upVector);
        Vector3 toUpVector = Vector3.ProjectOnPlane(StateControl.gridCube.transform.up, toPosition);
        transform.rotation = Quaternion.FromToRotation(controlUpVector, toUpVector) * transform.rotation;
        // The rotations pivot on the transform, which shifts the collider; this restores the
        // collider to point.
        transform.position = transform.position + (point - touchCollider.transform.position);
        //camera control
        float camForce = 30;
        // Edge bands are 17% of width and 22% of height. weight rises from 0 at a band's inner
        // edge to 1 at the screen edge: on a 1000 px screen, x = 85 gives 0.5 and an orbit of 15
        // per second.
        float boxX = Screen.width * 0.17f;
        float boxY = Screen.height * 0.22f;
        float weight = 0;
        if (finger.position.x < boxX) {
            weight = (boxX - finger.position.x) / boxX;
            StateControl.activeBotControl.CameraOrbit(camForce * weight * Time.deltaTime);
        } else if (finger.position.x > Screen.width - boxX) {
            weight = (finger.position.x - (Screen.width - boxX)) / boxX;
            StateControl.activeBotControl.CameraOrbit(-camForce * weight * Time.deltaTime);
        }
        // The bottom band tilts negative and the top band positive, as the left band orbits
        // positive and the right band negative.
        if (finger.position.y < boxY) {
            weight = (boxY - finger.position.y) / boxY;
            StateControl.activeBotControl.CameraTilt(-camForce * weight * Time.deltaTime);
        } else if (finger.position.y > Screen.height - boxY) {
            weight = (finger.position.y - (Screen.height - boxY)) / boxY;
            StateControl.activeBotControl.CameraTilt(camForce * weight * Time.deltaTime);
        }
        
        return true;
    }

    /// <summary>
    /// Finds where the view ray meets the drag sphere, taking the far hit along the ray. A ray that
    /// misses takes the point on the ray nearest the sphere's centre.
    /// </summary>
    public virtual Vector3 GetHitPosition(Vector2 screenPosition) {
        Ray ray = StateControl.editorCamera.ScreenPointToRay(screenPosition);

        Vector3 toPoint = center - ray.origin;
        //Create point on line
        Vector3 pointOnLine = ray.origin + Vector3.Project(toPoint, ray.direction);
        float sq_distanceFromCenterToProjection = (pointOnLine - center).sqrMagnitude;
        // Half the chord by Pythagoras; zero when the line misses the sphere.
        float halfChord = Mathf.Sqrt(Mathf.Max(0f, radiusSquared - sq_distanceFromCenterToProjection));
        float hitDist;
        if (Vector3.Dot(toPoint, ray.direction) >= 0) hitDist = Vector3.Distance(ray.origin, pointOnLine) + halfChord;
        else hitDist = halfChord - Vector3.Distance(ray.origin, pointOnLine);
        
        return ray.GetPoint(hitDist);
    }

    public override bool Stationary(Finger finger, int catchOrder) {
        return Move(finger, catchOrder);
    }

    public override bool End(Finger finger, int catchOrder) {
        grabbed = false;
        // Saves only for a movable object while the environment is active; the local pose is
        // stored under index before the whole structure is saved.
        if ((bool)touchCollider && (bool)StateControl.activeBotControl && StateControl.activeBotControl.environmentActive) {
            StateControl.activeBotControl.SaveEnvironmentPositionAndRotation(index, 
                transform.localPosition, transform.localRotation);
            StateControl.SaveActiveStructure();
        }
        return true;
    }

    public override bool Cancel(Finger finger, int catchOrder) {
        return End(finger, catchOrder);
    }

    public virtual Vector3 GetPosition() {
        return touchCollider ? touchCollider.transform.position : transform.position;
    }

    public virtual void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
        // Only movable objects accept a pose.
        if (touchCollider) {
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
    }

    public virtual bool IsMovable() {
        return touchCollider != null;
    }

    public virtual void OnDestroy() {
        // Unregisters, then resets the saved pose for index to zero position and identity rotation
        // while the environment is active.
        TouchControl.instance.Remove(this);
        if ((bool)touchCollider && (bool)StateControl.activeBotControl && StateControl.activeBotControl.environmentActive)
            StateControl.activeBotControl.SaveEnvironmentPositionAndRotation(index, Vector3.zero, Quaternion.identity);
    }
}
