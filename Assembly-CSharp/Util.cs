using UnityEngine;
using System.IO;
using System.IO.Compression;

[System.Serializable]
public class Util : MonoBehaviour {
        [System.NonSerialized]
		static public Rect screen = LandscapeScreen();
        [System.NonSerialized]
        public static float HFOV = 0;

    /// <summary>
    /// Checks if a screen point is on a collider.
    /// </summary>
    /// <returns><c>true</c>, if point on a collider, <c>false</c> otherwise.</returns>
    /// <param name="collider">Collider to raycast.</param>
    /// <param name="position">Position to check.</param>
    public static bool IsPointOnCollider(Collider collider, Vector2 position) {
        return Sharp.Utils.IsPointOnCollider(collider, position, StateControl.editorCamera);
    }

    /// <summary>
    /// Finds where a point on screen in on a collider.
    /// </summary>
    /// <returns>The point on the collider in world coordinates.</returns>
    /// <param name="collider">The collider.</param>
    /// <param name="position">A point on the screen.</param>
    public static Vector3 GetPointOnCollider(Collider collider, Vector2 position) {
        return Sharp.Utils.GetPointOnCollider(collider, position, StateControl.editorCamera);
    }

    /// <summary>
    /// Gets the point in an imaginary plane where a screen touch is detected.
    /// </summary>
    /// <returns>The point in plane.</returns>
    /// <param name="plane">The plane.</param>
    /// <param name="position">Touch position.</param>
    public static Vector3 GetPointInPlane(Plane plane, Vector2 position, Camera camera) {
        Ray ray = camera.ScreenPointToRay (position);
        float distance;
        Vector3 result;
        // When the ray is parallel to the plane or points away from it, the method logs and
        // returns Vector3.zero. Callers cannot tell that apart from a real hit at the origin.
        if (plane.Raycast (ray, out distance))
            result = ray.GetPoint (distance);
        else {
            Debug.Log ("Raycast failed.");
            result = Vector3.zero;
        }
        return result;
    }

    public static Vector3 GetPointInPlane(Plane plane, Vector2 position) {
        return Util.GetPointInPlane (plane, position, StateControl.editorCamera);
    }

    /// <summary>
    /// Gets the point at the depth of a given screen position.
    /// </summary>
    /// <returns>The point at depth.</returns>
    /// <param name="position">Position on the screen.</param>
    /// <param name="depth">Depth.</param>
    public static Vector3 GetPointAtDepth (Vector2 position, float depth) {
        // The plane has normal -Z at distance depth, which makes it the plane z = -depth. For
        // example, a depth of 5 gives points with z = -5.
        Plane mapPlane = new Plane (-Vector3.forward, depth);
        return Util.GetPointInPlane (mapPlane, position);
    }

    public static PartControl GetPartControlAtScreenPoint(Vector2 point) {
        return Util.GetPartControlAtScreenPoint (point, 0);
    }

    public static PartControl GetPartControlAtScreenPoint(Vector2 point, int layerMask) {
        return Util.GetPartControlAtScreenPoint (point, layerMask, StateControl.editorCamera);
    }

    /// <summary>
    /// Returns the PartControl associated with the collider at a screen point.
    /// </summary>
    /// <returns>Part control, null if none found.</returns>
    /// <param name="point">Screen point.</param>
    public static PartControl GetPartControlAtScreenPoint (Vector2 point, int layerMask, Camera camera) {
        // Points outside the viewport, beyond the 0 to 1 range on either axis, return null before
        // any ray is cast, so off-camera touches never pick parts.
        Vector2 viewportPoint = camera.ScreenToViewportPoint(point);
        if (viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1)
            return null;
        Ray ray = camera.ScreenPointToRay (point);
        RaycastHit hit = new RaycastHit ();
        bool rayHit;
        // A layerMask of 0 is treated as "no mask given", so every layer is tested rather than
        // none.
        if (layerMask == 0)
            rayHit = Physics.Raycast (ray, out hit);
        else
            rayHit = Physics.Raycast (ray, out hit, Mathf.Infinity, layerMask);
        // Returns null both when nothing is hit and when the hit collider's object has no
        // PartControl.
        return rayHit ? (PartControl) hit.collider.transform.gameObject.GetComponent (typeof(PartControl)) : null;
    }
    
    public static PartControl GetPartControlAtScreenSphere(Vector2 point, float radius) {
        return Util.GetPartControlAtScreenSphere (point, radius, 0);
    }

    public static PartControl GetPartControlAtScreenSphere(Vector2 point, float radius, int layerMask) {
        return Util.GetPartControlAtScreenSphere (point, radius, layerMask, StateControl.editorCamera);
    }

    public static PartControl GetPartControlAtScreenSphere (Vector2 point, float radius, int layerMask, Camera camera) {
        Vector2 viewportPoint = camera.ScreenToViewportPoint(point);
        if (viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1)
            return null;
        Ray ray = camera.ScreenPointToRay (point);
        RaycastHit hit = new RaycastHit ();
        bool sphereHit;
		// The active bot's colliders are untriggered only for the sphere cast and restored
		// straight after. This pair must stay in order, and nothing may return between them.
		StateControl.activeBotControl.UnTriggerColliders ();
        if (layerMask == 0)
            sphereHit = Physics.SphereCast(ray, radius, out hit);
        else
            sphereHit = Physics.SphereCast(ray, radius, out hit, Mathf.Infinity, layerMask);
		StateControl.activeBotControl.ReTriggerColliders ();
        return sphereHit ? (PartControl) hit.collider.transform.gameObject.GetComponent (typeof(PartControl)) : null;
    }

    public static BotControl GetStructureAtScreenPoint(Vector2 point, int layerMask, Camera camera) {
        Vector2 viewportPoint = camera.ScreenToViewportPoint(point);
        if (viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1)
            return null;
        Ray ray = camera.ScreenPointToRay (point);
        RaycastHit hit = new RaycastHit ();
        bool rayHit;
        if (layerMask == 0)
            rayHit = Physics.Raycast (ray, out hit);
        else
            rayHit = Physics.Raycast (ray, out hit, Mathf.Infinity, layerMask);
        // The structure comes from the parent of the hit collider's transform, so a hit on a
        // collider with no parent will throw.
        return rayHit ? (BotControl) hit.collider.transform.parent.gameObject.GetComponent (typeof(BotControl)) : null;
    }

    /// <summary>
    /// Rotates a vector around a point.
    /// </summary>
    /// <returns>The rotated vector.</returns>
    /// <param name="vector">Vector to be rotated.</param>
    /// <param name="point">Point for rotation.</param>
    /// <param name="angle">Angle.</param>
    /// <param name="axis">Axis for rotation.</param>
    public static Vector3 RotateVectorAroundPoint (Vector3 vector, Vector3 point, float angle, Vector3 axis) {
        return Util.RotateVectorAroundPoint (vector, point, Quaternion.AngleAxis (angle, axis));
    }

    public static Vector3 RotateVectorAroundPoint (Vector3 vector, Vector3 point, Quaternion angle) {
        Vector3 shiftedVector = vector - point;
        shiftedVector = angle * shiftedVector;
        shiftedVector += point;
        return shiftedVector;
    }

    /// <summary>
    /// Rotate a Vector2 by angle theta.
    /// </summary>
    /// <returns>The rotated vector.</returns>
    /// <param name="vector">Vector to rotate.</param>
    /// <param name="angle">Angle in radians.</param>
    public static Vector2 RotateVector2(Vector2 vector, float angle) {
        float cosTheta = Mathf.Cos (angle);
        float sinTheta = Mathf.Sin (angle);
        float x = vector.x * cosTheta - vector.y * sinTheta;
        float y = vector.x * sinTheta + vector.y * cosTheta;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Aligns a transform.
    /// </summary>
    /// <param name="t">Transform to rotate.</param>
    /// <param name="target">Final orientation of the end tip.</param>
    /// <param name="end">Current orientation of the end.</param>
    /// <param name="around">The point of rotation</param>
    public static void AlignTransform (Transform t, Vector3 target, Vector3 end, Vector3 around) {
        // FromToRotation gives the shortest turn taking end onto target about the pivot.
        // Converting it to an angle and axis lets RotateAround apply it in world space around the
        // point.
        Quaternion rotation = Quaternion.FromToRotation (end - around, target - around);
        float angle;
        Vector3 axis;
        rotation.ToAngleAxis (out angle, out axis);
        t.RotateAround (around, axis, angle);
    }

    /// <summary>
    /// Returns the index of the socket that connects to a part.
    /// </summary>
    /// <returns>Index, -1 if the part is not connected.</returns>
    /// <param name="socketPart">Part to be indexed.</param>
    /// <param name="jointPart">Connected part.</param>
	public static int GetSocketIndex(PartControl socketPart, PartControl jointPart) {
		// The loop is bounded by sockets.Length but indexes socketConnections, so both arrays must
		// have at least that many entries.
		for (int i = 0; i < socketPart.sockets.Length; i++)
            if (socketPart.socketConnections[i] == jointPart)
                return i;
        return -1;
    }

    /// <summary>
    /// Returns the index of the joint that connects to a part.
    /// </summary>
    /// <returns>Index, -1 if the part isn't connected.</returns>
    /// <param name="jointPart">Part to index.</param>
    /// <param name="socketPart">Part connected to jointPart.</param>
    public static int GetJointIndex(PartControl jointPart, PartControl socketPart) {
        for (int i = 0; i < jointPart.jointConnections.Length; i++)
        {
            // Unset joint slots are skipped.
            if (!jointPart.jointConnections[i])
                continue;
            if (jointPart.jointConnections[i] == socketPart)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Return the index of a connection between two parts on the indexing part.
    /// </summary>
    /// <returns>Connection index.</returns>
    /// <param name="indexPart">Index part.</param>
    /// <param name="connectedPart">Connected part.</param>
    public static int GetConnectionIndex (PartControl indexPart, PartControl connectedPart) {
        // Socket and joint indices share one return value, so the caller cannot tell which list
        // the index refers to.
        int result = GetSocketIndex(indexPart, connectedPart);
        if (result != -1)
            return result;
        result = GetJointIndex (indexPart, connectedPart);
        if (result != -1)
            return result;
        return -1;
    }

    /// <summary>
    /// Returns the normal of a connection between a parent and its child in world space parented to the camera.
    /// </summary>
    /// <returns>The camera-parented connection normal.</returns>
    /// <param name="part">Child part.</param>
    public static Vector3 GetConnectionNormal(PartControl part) {
        if (part.parentPart == null)
            return Vector3.zero;

		// Both indices are looked up, but the socket match takes precedence. If the part is on
		// neither list, both vectors stay zero and the method returns zero.
		int socketIndex = Util.GetSocketIndex(part.parentPart, part);
		int jointIndex = Util.GetJointIndex(part.parentPart, part);
		Vector3 foundVector = Vector3.zero;
        Vector3 foundUp = Vector3.zero;
		if (socketIndex != -1) {
			foundVector = part.parentPart.transform.TransformDirection(part.parentPart.socketDirections[socketIndex]);
			foundUp = part.parentPart.transform.TransformDirection(part.parentPart.socketDirectionsUp[socketIndex]);
		}
		else if (jointIndex != -1) {
			foundVector = part.parentPart.transform.TransformDirection(part.parentPart.jointDirections[jointIndex]);
			foundUp = part.parentPart.transform.TransformDirection(part.parentPart.jointDirectionsUp[jointIndex]);
		}
		// Normalising here makes each dot product a true cosine, so the three candidates are
		// compared on equal terms.
		foundVector = foundVector.normalized;
        foundUp = foundUp.normalized;
        Vector3 cross = Vector3.Cross (foundVector, foundUp).normalized;
        // bestCos starts at 0, so an axis lying exactly in the XY plane is never chosen. If no
        // axis has any Z component, the result is the zero vector.
        float bestCos = 0;
        Vector3 bestVector = Vector3.zero;

        // Of the connection direction, its up vector and their cross product, keep the one most
        // aligned with -Z, flipped to face -Z. For example, a dot of -0.9 beats 0.5 and the vector
        // is negated.
        float dot = Vector3.Dot (foundVector, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = foundVector;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (foundUp, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = foundUp;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (cross, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = cross;
            if (dot < 0)
				bestVector *= -1;
        }
        return bestVector.normalized;
    }

    /// <summary>
    /// Gets the normal of a part's plane in world space parented to the camera.
    /// </summary>
    /// <returns>The camera-parented part normal.</returns>
    /// <param name="part">The part to query.</param>
    public static Vector3 GetPartNormal(PartControl part) {
        float bestCos = 0;
        Vector3 bestVector = new Vector3 ();
        float dot = Vector3.Dot (part.transform.right, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = part.transform.right;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (part.transform.forward, -Vector3.forward);
        // GetPartNormal picks the local axis of the part most parallel to -Z (towards a camera
        // looking down +Z) and flips it so it points that way. The up axis must beat twice the
        // best score so far, so up wins only when the part clearly faces the camera with it.
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = part.transform.forward;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (part.transform.up, -Vector3.forward);
        // The 2x factor biases the choice away from up. With right scoring 0.6 and up 0.8, right
        // is still kept, because 0.8 is not greater than 1.2.
        if (Mathf.Abs (dot) > 2 * bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = part.transform.up;
            if (dot < 0)
				bestVector *= -1;
        }
        return bestVector;
    }
    /// <summary>
    /// Same axis choice as GetConnectionNormal, but the inputs are not normalised. Longer vectors
    /// score higher, and the vector is returned with its original length.
    /// </summary>
    public static Vector3 GetClosestNormal(Vector3 axis, Vector3 secondary) {
        Vector3 cross = Vector3.Cross(axis, secondary);
        float bestCos = 0;
        Vector3 bestVector = new Vector3 ();
        float dot = Vector3.Dot (axis, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = axis;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (secondary, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = secondary;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (cross, -Vector3.forward);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = cross;
            if (dot < 0)
				bestVector *= -1;
        }
        return bestVector;
    }
    /// <summary>
    /// Same choice, but measured against an arbitrary target instead of -Z. A result of zero means
    /// every candidate is perpendicular to the target.
    /// </summary>
    public static Vector3 GetClosestNormal(Vector3 axis, Vector3 secondary, Vector3 target) {
        Vector3 cross = Vector3.Cross(axis, secondary);
        float bestCos = 0;
        Vector3 bestVector = new Vector3 ();
        float dot = Vector3.Dot (axis, target);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = axis;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (secondary, target);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = secondary;
            if (dot < 0)
				bestVector *= -1;
        }
        dot = Vector3.Dot (cross, target);
        if (Mathf.Abs (dot) > bestCos) {
            bestCos = Mathf.Abs(dot);
            bestVector = cross;
            if (dot < 0)
				bestVector *= -1;
        }
        return bestVector;
    }

    /// <summary>
    /// The start at negative infinity means the first vector is always accepted, even if it points
    /// away from the target. Only the direction counts, and the original unnormalised vector is
    /// returned. An empty array gives zero.
    /// </summary>
    public static Vector3 ClosestVector (Vector3[] vectors, Vector3 target) {
        float cosOfClosest = Mathf.NegativeInfinity;
        Vector3 closestVector = new Vector3 ();
        target = target.normalized;
        for (int i = 0; i < vectors.Length; i++) {
            float cosTheta = Vector3.Dot (vectors[i].normalized, target);
            if (cosTheta > cosOfClosest) {
                cosOfClosest = cosTheta;
                closestVector = vectors[i];
            }
        }
        return closestVector;
    }

    // Set the layer of the game object and all child game objects recursively.
    public static void SetLayerRecursively(GameObject obj, int newLayer) {
        obj.layer = newLayer;
        foreach (Transform child in obj.transform) {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    // Change the z-value of a gui object and all of its children recursively by a delta.
    public static void ChangeGUIDepth(GameObject obj, float deltaZ) {
        obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, obj.transform.localPosition.z + deltaZ);
        foreach(Transform child in obj.transform) {
            ChangeGUIDepth(child.gameObject, deltaZ);
        }
    }

    /// <summary>
    /// Find the screen-space distance of a world-space distance at a world-space depth.
    /// </summary>
    /// <returns>The dist sized in pixels at the specified depth.</returns>
    /// <param name="dist">World space distance.</param>
    /// <param name="depth">World space depth.</param>
    public static int WorldToScreenDist (float dist, float depth) {
        // The world depth is turned into a distance along the camera axis by subtracting the
        // camera's z. This assumes the camera looks along world Z.
        return Util.WorldToScreenDist (dist, depth - StateControl.editorCamera.transform.position.z, StateControl.editorCamera);
    }

    /// <summary>
    /// Find the screen-space distance of a world-space distance on a given camera a certain depth away.
    /// </summary>
    /// <returns>The dist sized in pixels at the specified world space depth on a camera.</returns>
    /// <param name="dist">World space distance.</param>
    /// <param name="depth">World space depth.</param>
    /// <param name="camera">Camera.</param>
    public static int WorldToScreenDist (float dist, float depth, Camera camera) {
        // One world-space span is measured along the camera's right vector at the given depth. The
        // result is truncated to whole pixels, so spans under one pixel give 0.
        Vector3 worldPoint = camera.transform.position + camera.transform.forward * depth;
        Vector2 start = camera.WorldToScreenPoint(worldPoint);
        Vector2 end = camera.WorldToScreenPoint(worldPoint + camera.transform.right * dist);
        return (int) Vector2.Distance(start, end);
    }

    public static float AbsAngle (Vector2 from, Vector2 to) {
        float angle = Vector2.Angle(from, to);
        // Vector2 values are widened to Vector3 for the cross product. A positive z means a
        // counter-clockwise turn, which is reported as a negative angle.
        if (Vector3.Cross (from, to).z > 0)
            angle *= -1;
        return angle;
    }

    public static Rect GetObjectScreenRectCol (GameObject go) {
        Collider col = go.GetComponent<Collider>();
        if (col == null)
            col = (Collider)go.GetComponentInChildren(typeof(Collider));
        if (col == null) {
            Debug.Log("No collider found on " + go + " or children.");
            return new Rect();
        }
        Vector3 center = col.bounds.center;
        Vector3 extents = col.bounds.extents;
        // All eight corners of the world bounding box are projected, because under perspective any
        // of them can be the extreme point on screen.
        Vector3[] points = {StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
				            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
				            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
		};
        Vector3 minPoint = points[0];
        Vector3 maxPoint = points[0];
        for(int i = 0; i < points.Length; i++) {
            minPoint = Vector3.Min(minPoint, points[i]);
            maxPoint = Vector3.Max(maxPoint, points[i]);
        }
        // The rect uses screen coordinates with the origin at the bottom left. Its z (depth) is
        // ignored.
        return new Rect(minPoint.x, minPoint.y, maxPoint.x - minPoint.x, maxPoint.y - minPoint.y);
    }

    public static Rect GetObjectScreenRectRen(GameObject go) {
        Renderer ren = go.GetComponent<Renderer>();
        if (ren == null) 
            ren = go.GetComponentInChildren<Renderer>();
        if (ren == null) {
            Debug.Log("No renderer found on " + go + " or children.");
            return new Rect();
        }
        Vector3 center = ren.bounds.center;
        Vector3 extents = ren.bounds.extents;
        Vector3[] points = {StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
                            StateControl.editorCamera.WorldToScreenPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
        };
        Vector3 minPoint = points[0];
		Vector3 maxPoint = points[0];
        for(int i = 0; i < points.Length; i++) {
            minPoint = Vector3.Min(minPoint, points[i]);
            maxPoint = Vector3.Max(maxPoint, points[i]);
        }
        return new Rect(minPoint.x, minPoint.y, maxPoint.x - minPoint.x, maxPoint.y - minPoint.y);
    }

    public static UnityScript.Lang.Array ScreenPointCollision (Collider collider, Vector2 point) {
        Ray ray = StateControl.editorCamera.ScreenPointToRay(point);
        RaycastHit hit = new RaycastHit();
        // Hits farther than 1000 units are ignored. On success the array holds {true, hit},
        // otherwise only {false}.
        if (collider.Raycast(ray, out hit, 1000))
            return (UnityScript.Lang.Array) new object[]{true, hit};
        return (UnityScript.Lang.Array) new bool[]{false};
    }
	public static bool ScreenPointCollision2D(Collider2D collider, Vector2 point) {
		// Unity's constructor here is Plane(inNormal, inPoint), so -Z is passed as the normal and
		// the collider position as the point.
		Vector3 pointInPlane = GetPointInPlane (new Plane (-Vector3.forward, collider.transform.position), point);
		return collider.OverlapPoint(pointInPlane);
	}

    // Convert pixel-space to centimeters
    public static float PixelsToCm (int pixels) {
        // We'll assume Screen.DPI refers to points and not pixels
        float dpi = Screen.dpi;
        // Screen.dpi is 0 when the platform cannot report it, so 100 dpi is used instead. At that
        // value, 100 pixels give 2.54 cm.
        if (dpi == 0)
            dpi = 100;
        return pixels / dpi * 2.54f;
    }

    // Convert centimeters to pixel-space
    public static int CmToPixels(float cm) {
        float dpi = Screen.dpi;
        if (dpi == 0)
            dpi = 100;
        // Floors the result, so 1 cm at 100 dpi gives 39 pixels, not 39.37.
        return Mathf.FloorToInt(cm / 2.54f * dpi);
    }

    // Gets essential screen data with W and H being the long and short edge of the screen respectively
    public static Rect LandscapeScreen () {
		// Width is always the longer edge, whatever the orientation. A portrait 750x1334 screen
		// becomes 1334x750.
		return Screen.width <= Screen.height ? new Rect (0,0,Screen.height,Screen.width) : new Rect (0,0,Screen.width,Screen.height);
    }

    public static float DevicePixelScale() {
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            Rect rect = LandscapeScreen();
            if ((rect.height == 320 && rect.width == 480) || (rect.height == 768 && rect.width == 1024))
                return 1f; // iPhone 3g, iPhone 4, iPad and iPad-mini yields a scale of 1
            else if ((rect.height == 750 && rect.width == 1334) || (rect.height == 1080 && rect.width == 1920))
                return 2f; // iPhone 6 and iPhone 6 Plus yields a scale of 2
            else
                return 2f; // Everything else no matter what size will yield a scale of 2
        } else {
            // Everything but iPhone yields a scale of 1.  This means if we are running the
            // application via the unity editor it will remain normal size.
            return 1f;
        }
    }

    /// <summary>
    /// Create a GUI texture based upon a specified texture file.
    /// </summary>
    /// <returns>The GUI texture.</returns>
    /// <param name="texFile">Texture file in the Resources folder.</param>
    /// <param name="objName">Object name.</param>
    public static GUITexture CreateGUITexture (string texFile, string objName) {
        Texture2D tex = Resources.Load(texFile, typeof(Texture2D)) as Texture2D;
        if (!tex) {
            Debug.Log (objName + " texture resource " + texFile + " not found");
            return null;
        }
        
        GameObject go = new GameObject(objName);
        // The zero scale keeps the new object invisible until the caller sizes it.
        go.transform.localScale = Vector3.zero;
        GUITexture gui = go.AddComponent<GUITexture>();
        gui.texture = tex;
        
        return gui;
    }
    public static SpriteRenderer CreateSprite(string sprFile, string objName) {
        Sprite spr = Resources.Load(sprFile, typeof(Sprite)) as Sprite;
        if (!spr) {
            Debug.Log (objName + " sprite resource " + sprFile + " not found");
            return null;
        }
        GameObject go = new GameObject(objName);
        go.transform.localScale = Vector3.zero;
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = spr;

        return sr;
    }

    /// <summary>
    /// Projects a point onto a ray.
    /// </summary>
    /// <returns>The projected point.</returns>
    /// <param name="point">Point to be projected.</param>
    /// <param name="ray">Ray to project onto.</param>
    public static Vector3 ProjectPointOnRay(Vector3 point, Ray ray) {
        // Assumes ray.direction has unit length. The projection can fall behind the origin when t
        // is negative, since it is not clamped.
        Vector3 ptm = point - ray.origin;
        float t = Vector3.Dot (ray.direction, ptm);
        return ray.GetPoint (t);
    }

    /// <summary>
    /// Saves the image to disk.
    /// </summary>
    /// <param name="texture">Texture to save.</param>
    /// <param name="path">Save path.</param>
    public static void SaveImage (Texture2D texture, string path) {
        byte[] bytes = texture.EncodeToPNG();
        // A bare file name gives an empty folder name, which Directory.CreateDirectory rejects.
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            Directory.CreateDirectory(folder);
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// Gets the screen rectangle of a transform.
    /// </summary>
    /// <returns>The screen rect.</returns>
    /// <param name="transform">Transform.</param>
    public static Rect GetScreenRect(Transform transform) {
        Vector3 p1 = transform.position - transform.localScale.x * 0.5f * Vector3.right - transform.localScale.y * 0.5f * Vector3.up;
        Vector3 p2 = transform.position + transform.localScale.x * 0.5f * Vector3.right + transform.localScale.y * 0.5f * Vector3.up;
		Vector2 screenP1 = StateControl.editorCamera.WorldToScreenPoint(p1);
		Vector2 screenP2 = StateControl.editorCamera.WorldToScreenPoint(p2);
        // The y origin is taken from the upper corner and the height is positive when p2 is above
        // p1 on screen. Only x and y scale are used, and rotation is ignored.
        return new Rect(screenP1.x, screenP2.y, screenP2.x - screenP1.x, screenP2.y - screenP1.y);
    }

    public static bool CompareArrays(object[] ar1, object[] ar2) {
        if (ar1.Length != ar2.Length)
            return false;
        for (int i = 0; i < ar1.Length; i++)
            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(ar1[i], ar2[i]))
                return false;
        return true;
    }

    public static bool CompareDrawerItems(DrawerItem[] ar1, DrawerItem[] ar2) {
        if (ar1.Length != ar2.Length)
            return false;
        for (int i = 0; i < ar1.Length; i++)
            if (ar1[i].GetIdentifier() != ar2[i].GetIdentifier())
                return false;
        return true;
    }

    public static float[] ValuesFromString(string str) {
        // Strips the first and last character, which are expected to be brackets, as in "(1,2,3)".
        // A string shorter than 2 characters throws.
        str = str.Substring(1, str.Length - 2);
        string[] values = str.Split(","[0]);
        float[] result = new float[values.Length];
        for (int i = 0; i < values.Length; i++)
            result[i] = float.Parse(values[i]);
        return result;
    }

    public static Vector3 Vector3FromString (string str) {
        float[] values = ValuesFromString (str);
        if (values.Length < 3)
            return Vector3.zero;
        return new Vector3 (values [0], values [1], values [2]);
    }

    public static Quaternion QuaternionFromString(string str) {
        float[] values = ValuesFromString(str);
        if (values.Length < 4)
            return Quaternion.identity;
        return new Quaternion(values[0], values[1], values[2], values[3]);
    }

    /// <summary>
    /// Calculates the bounds of objects and its children
    /// </summary>
    public static Bounds CalculateBounds (GameObject go) {
        // The bounds start at the object's position with zero size, so the pivot is always
        // included even if it lies outside every mesh.
        Bounds b = new Bounds(go.transform.position, Vector3.zero);
        MeshRenderer[] rs = go.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < rs.Length; i++) {
            b.Encapsulate(rs[i].bounds.min);
            b.Encapsulate(rs[i].bounds.max);
        }
        return b;
    }

    /// <summary>
    /// Calculates the horizontal FOV of the main camera.
    /// </summary>
    /// <returns>FOV in radians</returns>
    public static float GetHorizontalFOV () {
        // Cached on the first call. Later changes to the camera's FOV or aspect are not picked up
        // until HFOV is reset to 0.
        if (HFOV == 0) {
            float vFOVRad = StateControl.editorCamera.fieldOfView * Mathf.Deg2Rad;
            // For example, a 60 degree vertical FOV at 16:9 gives 2·atan(tan 30° · 1.778), which
            // is about 1.83 rad, or 105 degrees.
            HFOV = 2 * Mathf.Atan(Mathf.Tan(vFOVRad / 2) * StateControl.editorCamera.aspect);
        }
        return HFOV;
    }

    public static Vector3 RGBToYUV (Color rgb) {
        Vector3 yuv = new Vector3();
        // These are the BT.601 luma weights with the analogue U and V scales.
        yuv.x = 0.299f * rgb.r + 0.587f * rgb.g + 0.114f * rgb.b;
        yuv.y = 0.492f * (rgb.b - yuv.x);
        yuv.z = 0.877f * (rgb.r - yuv.x);
        return yuv;
    }

    public static Vector3 RGBToHSV (Color rgb) {
        // Chooses the largest channel. Its hue sector offset is 0 for red, 2 for green and 4 for
        // blue, in units of 60 degrees, before the helper divides by 6.
        if (rgb.b <= rgb.g || rgb.b <= rgb.r) {
            if (rgb.g <= rgb.r)
                return RGBToHSVHelper(0,   rgb.r, rgb.g, rgb.b);
            return RGBToHSVHelper(2,   rgb.g, rgb.b, rgb.r);
        }
        return     RGBToHSVHelper(4,   rgb.b, rgb.r, rgb.g);
    }

    private static Vector3 RGBToHSVHelper(float offset, float dominantColor, float secondColor, float thirdColor) {
        Vector3 hsv = new Vector3();
        hsv[2] = dominantColor;

        // Black keeps hue and saturation at 0.
        if (dominantColor != 0) {
            float x = 0;
            if (secondColor <= thirdColor)
                x = secondColor;
            else
                x = thirdColor;

            float f = dominantColor - x;
            if (f != 0) {
                hsv[1] = f / dominantColor;
                hsv[0] = offset + (secondColor - thirdColor) / f;
            }
            else {
                hsv[1] = 0.0f;
                // With f equal to 0, the second and third channels are both equal to the dominant
                // one, so this just adds the offset. Grey therefore keeps the sector offset as its
                // hue, with saturation 0.
                hsv[0] = offset + (secondColor - thirdColor);
            }
            hsv[0] = hsv[0] / 6;
            // A negative hue, from the red sector when blue exceeds green, wraps into 0 to 1. For
            // example, -1/6 becomes 5/6.
            if (hsv[0] < 0)
                hsv[0] = hsv[0] + 1;
        }

        return hsv;
    }
}
