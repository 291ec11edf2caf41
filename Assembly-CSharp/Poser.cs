/*
 * Lets the user drag, rotate and detach one part of an assembled structure in an editor.
 * ActivatePose turns the first touch into a drag plane and a grab point, then decides whether this
 * part moves its subtree rigidly or pins posing ancestors. Pose then moves the target each frame
 * and pops or detaches the part by screen distance, while Update rebuilds the chain up to a
 * pinned, hub or root part and runs IK.ChainIK toward the grab point. DeactivatePose undoes
 * parenting and popping and saves. The gizmo methods rotate the part under spline limits, and
 * EndGizmo re-aligns pin and slot connections afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Poser : MonoBehaviour
{
	[HideInInspector]
	public PartControl partControl;
	/// <summary>
	/// World vector from the grab point on the pose plane to the part's pivot, set in ActivatePose.
	/// </summary>
	private Vector3 poseOffset;
	/// <summary>
	/// Grab point relative to the pivot in local space, so TransformPoint of it gives the grabbed
	/// spot after the part has turned; IK uses it as the end effector.
	/// </summary>
	private Vector3 localPoseOffset;
	/// <summary>
	/// Plane through the touched surface point whose normal comes from the IK base part; every
	/// screen position during a drag is projected onto it.
	/// </summary>
	private Plane posePlane;
	private Vector3 poseEulers;

	/// <summary>
	/// The lower* and connection* fields describe the connection toward the parent and are filled
	/// by StartCheckTargetDist or CheckTargetDist when called with initial true.
	/// </summary>
	public PartControl lowerPart;
	public Vector3 localLowerConnectionPosition;
	public Vector3 lowerConnectionPosition;
	public Vector3 localConnectionVector;
	public Vector3 connectionVector;
	public Vector3 localLowerConnectionVector;
	public Vector3 lowerConnectionVector;
	public Vector3 polyEdgeVector;
	private Vector3 parentConnectionPosition;
	private float jointFreedom = 5f;

	[HideInInspector]
	public Axis poseAxis;

	private Vector3 poseVector;


	/// <summary>
	/// poseTarget is where the pivot should go (grab point plus offset), realPoseTarget is the raw
	/// grab point on the plane handed to IK, and poseInitial keeps the first grab point.
	/// </summary>
	private Vector3 poseTarget;
	private Vector3 realPoseTarget;
	private Vector3 poseInitial;
	public Vector3 localEndPoint;
	public Vector3 endPoint;

	public bool posing;
	[HideInInspector]
	public bool targetedEndEffector;
	/// <summary>
	/// Iteration count handed to IK.ChainIK each frame.
	/// </summary>
	private int ikIterations = 10;
	public float iterationTime;
	public float rotateTime;
	public bool isMovable = true;
	public bool isParented;
	public bool isParent;

	//IK transforms
	[HideInInspector]
	public Quaternion ikRotation;
	[HideInInspector]
	public Vector3 ikPosition;
	[HideInInspector]
	public Vector3 localScale = Vector3.one;
	[HideInInspector]
	public Vector3 rootRelativePosition;
	[HideInInspector]
	public Quaternion rootRelativeRotation;


	/// <summary>
	/// Distance tolerance handed to IK.ChainIK.
	/// </summary>
	private float ikTargetThreshold = 0.15f;

	private Transform partTransform;

	[HideInInspector]
	public Vector3 savedPosition;
	[HideInInspector]
	public Quaternion savedRotation;

	/// <summary>
	/// Parallel arrays rebuilt by FindChainTransforms; entry k describes chainTransforms[k] and the
	/// connection to its parent.
	/// </summary>
	private Transform[] chainTransforms;
	private Vector3[] chainJointPositions;
	private Vector3[] chainJointDirections;
	private Vector3[] chainConnectionDirections;
	private AnimationCurve[] chainSplineConstraints;
	private Vector3[] chainJointDirectionsUp;
	private Vector3[] chainConnectionDirectionsUp;
	private bool[] chainJointToParent;

	/// <summary>
	/// popDistance and detachDistance are fractions of screen width compared in Pose;
	/// popDisplacement is the world distance the part jumps when popped.
	/// </summary>
	private bool popped;
	private float popDistance = 0.13f;
	private float popDisplacement = 0.15f;
	private Vector3 popVector;
	private float detachDistance = 0.19f;

	/// <summary>
	/// Default limit curve for this part's socket type, used to limit rotation about connections
	/// that use this part's curve.
	/// </summary>
	private AnimationCurve splineConstraint;


	[HideInInspector]
	private RotationGizmo gizmo;

	private bool gizmoOnAccessory;

	public bool closeGizmo;

	/// <summary>
	/// The context sphere closes itself after contextSphereTime seconds, counted by
	/// contextSphereTimer in Update.
	/// </summary>
	private GameObject contextSphere;
	private float contextSphereTime = 3f;
	private float contextSphereTimer;

	public bool painted;

	private bool hasInit;





	/// <summary>
	/// Init may already have been called by other code before Start, so the flag keeps it from
	/// running twice.
	/// </summary>
	void Start ()
	{
		if (!hasInit)
			Init ();
	}

	/// <summary>
	/// Caches the PartControl and the default spline; every other method relies on these, so this
	/// must run first.
	/// </summary>
	public virtual void Init ()
	{
		partControl = this.GetComponent (typeof(PartControl)) as PartControl;
		if (!partControl)
			Debug.Log ("PartControl not found on gameObject with Poser component.");
	
		partTransform = transform;
		splineConstraint = SplineLimit.GetDefaultSpline (partControl.socketType);
		hasInit = true;
	}

	/// <summary>
	/// Refreshes the world copies of the stored local connection data each frame, runs IK while
	/// dragging, and keeps the gizmo and context sphere in step.
	/// </summary>
	void Update ()
	{

		// Snapshot of the transform before this frame's IK moves it.
		ikRotation = transform.rotation;
		ikPosition = transform.position;

		lowerConnectionPosition = transform.TransformPoint (localLowerConnectionPosition);
		// The connection vectors are refreshed only while a lower part is known.
		if (lowerPart) {
			lowerConnectionVector = lowerPart.transform.TransformDirection (localLowerConnectionVector);
			connectionVector = transform.TransformDirection (localConnectionVector);
		}

		endPoint = transform.TransformPoint (localEndPoint);

		if (posing && isMovable) {
			// The chain is rebuilt every frame because which ancestors are posing can change
			// during a drag.
			FindChainTransforms ();


			IK.ChainIK (
				realPoseTarget, 
				ikTargetThreshold, 
				transform.TransformPoint (localPoseOffset), 
				chainTransforms,
				chainJointPositions, 
				chainJointDirections, 
				chainConnectionDirections, 
				chainSplineConstraints, 
				chainJointDirectionsUp,
				chainConnectionDirectionsUp,
				chainJointToParent,
				ikIterations);

			// Runs after the chain walk, which called MarkAppendages on each parent it passed.
			partControl.botControl.ClearAllAppendages ();
			if (partControl.children.Count > 0) {
				isParent = true;
				isParent = false;
			}

		}
		
		// The gizmo follows the part. It closes when a drag starts, another part takes the gizmo,
		// the mode leaves the editor, or closeGizmo was set while the camera is still; closeGizmo
		// is reset every frame, so a request lasts one frame.
		if (gizmo != null) {
			gizmo.transform.position = transform.position;

			if (StateControl.posing || StateControl.gizmoPart != partControl || StateControl.mode != Modes.EDITOR	//close gizmo conditions
				|| (closeGizmo && !StateControl.movingCamera))											// force close gizmo
			
				CloseGizmo ();

			closeGizmo = false;
		}

		// With contextSphereTime at 3, the sphere is destroyed after three seconds, or at once on
		// camera movement, posing or leaving the editor, and the highlight it added is removed.
		if (contextSphere != null) {
			contextSphereTimer += Time.deltaTime;
			if (contextSphereTimer >= contextSphereTime || StateControl.movingCamera || StateControl.posing || StateControl.mode != Modes.EDITOR) {
				(contextSphere.GetComponent (typeof(ContextSphere)) as ContextSphere).DestroySphere ();
				partControl.UnHighlight (false);
				contextSphere = null;
			}
		}

	}

	/// <summary>
	/// Walks from this part toward the root, adding the part and its connection to its parent at
	/// each step. The walk stops once the part just reached is posing, is a hub or has no parent,
	/// and that part is not added. For example, in hand, forearm, upper arm, torso with a hub
	/// torso, the arrays hold hand, forearm and upper arm. A part with no parent gives empty
	/// arrays.
	/// </summary>
	public virtual void FindChainTransforms ()
	{

		List<Transform> chainTransformsList = new List<Transform> ();
		List<Vector3> chainJointPositionsList = new List<Vector3> ();
		List<Vector3> chainJointDirectionsList = new List<Vector3> ();
		List<Vector3> chainConnectionDirectionsList = new List<Vector3> ();
		List<AnimationCurve> chainSplineConstraintsList = new List<AnimationCurve> ();
		List<Vector3> chainJointDirectionsUpList = new List<Vector3>();
		List<Vector3> chainConnectionDirectionsUpList = new List<Vector3>();
		List<bool> chainJointToParentList = new List<bool>();


		

		PartControl lastPart = partControl;

		// Parent's socket holds this part: the joint is the parent's socket, the connection
		// direction is this part's joint, and the entry is flagged true.
		if (partControl.parentPart != null) {
			do {

				chainTransformsList.Add (lastPart.transform);

				int socketIndex = Util.GetSocketIndex (lastPart.parentPart, lastPart);
				int jointIndex = Util.GetJointIndex (lastPart.parentPart, lastPart);
				bool toParent = false;
				// In the else branch the parent's joint plugs into this part's socket, so the
				// entry is flagged false and toParent becomes true.
				if (socketIndex != -1) {
					chainJointPositionsList.Add (lastPart.parentPart.transform.TransformPoint (lastPart.parentPart.socketPositions [socketIndex]));
					chainJointDirectionsList.Add (lastPart.parentPart.transform.TransformDirection (lastPart.parentPart.socketDirections [socketIndex]));
					chainJointDirectionsUpList.Add (lastPart.parentPart.transform.TransformDirection (lastPart.parentPart.socketDirectionsUp[socketIndex]));
					jointIndex = Util.GetJointIndex (lastPart, lastPart.parentPart);
					chainConnectionDirectionsList.Add (lastPart.transform.TransformDirection (lastPart.jointDirections [jointIndex]));
					chainConnectionDirectionsUpList.Add(lastPart.transform.TransformDirection(lastPart.jointDirectionsUp[jointIndex]));
					chainJointToParentList.Add (true);
					toParent = false;
				}
				else if (jointIndex != -1) {
					chainJointPositionsList.Add (lastPart.parentPart.transform.TransformPoint (lastPart.parentPart.jointPositions [jointIndex]));
					chainJointDirectionsList.Add (lastPart.parentPart.transform.TransformDirection (lastPart.parentPart.jointDirections [jointIndex]));
					chainJointDirectionsUpList.Add(lastPart.parentPart.transform.TransformDirection(lastPart.parentPart.jointDirectionsUp[jointIndex]));
					socketIndex = Util.GetSocketIndex (lastPart, lastPart.parentPart);
					chainConnectionDirectionsList.Add (lastPart.transform.TransformDirection (lastPart.socketDirections [socketIndex]));
					chainConnectionDirectionsUpList.Add(lastPart.transform.TransformDirection(lastPart.socketDirectionsUp[socketIndex]));
					chainJointToParentList.Add (false);
					toParent = true;
				}
				else
					Debug.Log ("Cant find connection in chain transforms.");

				// Pin sockets and slot joints get the Slot curve; when the two directions are
				// within 1 degree, the joint direction is flipped to point the opposite way.
				if (toParent && System.Array.IndexOf (lastPart.pinSockets, socketIndex) != -1) {
					chainSplineConstraintsList.Add (SplineLimit.GetDefaultSpline (SocketType.Slot));
					if(Vector3.Angle(chainJointDirectionsList[chainJointDirectionsList.Count-1], chainConnectionDirectionsList[chainConnectionDirectionsList.Count-1]) < 1)
						chainJointDirectionsList[chainJointDirectionsList.Count-1] = chainJointDirectionsList[chainJointDirectionsList.Count-1]*-1;
				}
				else if (!toParent && System.Array.IndexOf(lastPart.slotJoints, jointIndex) != -1) {
					
					chainSplineConstraintsList.Add(SplineLimit.GetDefaultSpline(SocketType.Slot));

					if(Vector3.Angle(chainJointDirectionsList[chainJointDirectionsList.Count-1], chainConnectionDirectionsList[chainConnectionDirectionsList.Count-1]) < 1)
						chainJointDirectionsList[chainJointDirectionsList.Count-1] = chainJointDirectionsList[chainJointDirectionsList.Count-1]*-1;
				}
				else
				if (toParent)
					chainSplineConstraintsList.Add (lastPart.parentPart.poser.splineConstraint);
				else
					chainSplineConstraintsList.Add (lastPart.poser.splineConstraint);

				// Stepping to the parent here means the loop condition tests the part just
				// reached.
				lastPart.parentPart.MarkAppendages (lastPart);
				lastPart = lastPart.parentPart;


			
			} while (!lastPart.poser.posing && !lastPart.IsHub() && lastPart.parentPart != null);
		}



		// Arrays are what Update hands to IK.ChainIK.
		chainTransforms = chainTransformsList.ToArray () as Transform[];
		chainJointPositions = chainJointPositionsList.ToArray () as Vector3[];
		chainJointDirections = chainJointDirectionsList.ToArray ();
		chainConnectionDirections = chainConnectionDirectionsList.ToArray ();
		chainSplineConstraints = chainSplineConstraintsList.ToArray () as AnimationCurve[];
		chainJointDirectionsUp = chainJointDirectionsUpList.ToArray() as Vector3[];
		chainConnectionDirectionsUp = chainConnectionDirectionsUpList.ToArray() as Vector3[];
		chainJointToParent = chainJointToParentList.ToArray() as bool[];
	}

	public virtual void StartCheckTargetDist (Vector3 target)
	{
		StartCheckTargetDist (target, false);
	}

	/// <summary>
	/// Visits every connected part and calls CheckTargetDist with this part as the upper side, so
	/// the recursion spreads away from here. With initial true it records the connection to the
	/// parent as lowerPart. Joint connections are searched first, and finding the parent there
	/// skips the socket loop; the break also ends the visit of the remaining connections in that
	/// loop.
	/// </summary>
	public virtual void StartCheckTargetDist (Vector3 target, bool initial)
	{

		bool parentFoundInJointConnections = false;

			for (int i = 0; i < partControl.jointConnections.Length; i++) {

				if (!partControl.jointConnections [i])
					continue;
			
				PartControl part = partControl.jointConnections [i];

				if (part)
					part.poser.CheckTargetDist (target, partControl, initial);

				if (initial && part == partControl.parentPart && partControl.parentPart != null) {
					lowerPart = part;
					// Joint case: the connection point is this part's own joint position, and the
					// lower vector is the parent's socket direction.
					localLowerConnectionPosition = partControl.jointPositions [i];
					localLowerConnectionVector = lowerPart.socketDirections [Util.GetSocketIndex (lowerPart, partControl)];
					localConnectionVector = partControl.jointDirections [i];
					lowerConnectionPosition = transform.TransformPoint (localLowerConnectionPosition);
					parentFoundInJointConnections = true;
					break;
				}
			}

		if (!parentFoundInJointConnections) {
			for (int i = 0; i < partControl.socketConnections.Length; i++) {
				if (partControl.socketConnections [i])
					partControl.socketConnections [i].poser.CheckTargetDist (target, partControl, initial);
			
				if (initial && partControl.socketConnections [i] == partControl.parentPart && partControl.parentPart != null) {
					lowerPart = partControl.socketConnections [i];
					// Socket case: the socket transform's world position is stored in this part's
					// local space so Update can re-derive it as the part moves.
					localLowerConnectionPosition = transform.InverseTransformPoint (partControl.sockets [i].position);
					localLowerConnectionVector = lowerPart.jointDirections [Util.GetJointIndex (lowerPart, partControl)];
					localConnectionVector = partControl.socketDirections [i];
					lowerConnectionPosition = transform.TransformPoint (localLowerConnectionPosition);
					break;
				}
			}
		
		}
	}

	/// <summary>
	/// Recurses away from upper through every other connection. A root part or a part with more
	/// than one child gets isMovable false and stops the recursion there. With initial true, each
	/// visited neighbor overwrites lowerPart, so the last one visited is kept.
	/// </summary>
	public virtual void CheckTargetDist (Vector3 target, PartControl upper, bool initial)
	{


		if (partControl.parentPart == null || partControl.children.Count > 1)
			isMovable = false;
		else {
			for (int i = 0; i < partControl.jointConnections.Length; i++) {

				if (!partControl.jointConnections [i])
					continue;
				
				PartControl part = partControl.jointConnections [i];
			
				if (!part || upper == part)
					continue;
			
				part.poser.CheckTargetDist (target, partControl, initial);

				if (initial) {
					lowerPart = part;
					localLowerConnectionPosition = partControl.jointPositions [i];
					localLowerConnectionVector = lowerPart.socketDirections [Util.GetSocketIndex (lowerPart, partControl)];
					localConnectionVector = partControl.jointDirections [i];
					lowerConnectionPosition = transform.TransformPoint (localLowerConnectionPosition);
				}

			}
			for (int i = 0; i < partControl.socketConnections.Length; i++) {
			
				if (!partControl.socketConnections [i] || upper == partControl.socketConnections [i])
					continue;
			
				partControl.socketConnections [i].poser.CheckTargetDist (target, partControl, initial);
			
				if (initial) {
					lowerPart = partControl.socketConnections [i];
					localLowerConnectionPosition = transform.InverseTransformPoint (partControl.sockets [i].position);
					localLowerConnectionVector = lowerPart.jointDirections [Util.GetJointIndex (lowerPart, partControl)];
					localConnectionVector = partControl.socketDirections [i];
					lowerConnectionPosition = transform.TransformPoint (localLowerConnectionPosition);
				}

			}

		}

	
	}

	/// <summary>
	/// Reparents every descendant under this transform so the subtree moves rigidly with it, saving
	/// each child's localScale first. Leaves compute their end point instead. Returns the size of
	/// the subtree including this part, so a part with two leaf children returns 3.
	/// </summary>
	public virtual int ParentChildren ()
	{
		if (partControl.children.Count == 0) {
			targetedEndEffector = true;
			StartCheckTargetDist (poseTarget, true);

			// The ray starts two connection lengths beyond the pivot and points back toward the
			// lower connection, so it hits the part's own collider from outside at its far end,
			// which becomes the end point.
			Vector3 rayDirection = transform.position - lowerConnectionPosition;
		Ray ray = new Ray(transform.position + 2 * rayDirection, -rayDirection);
			RaycastHit hit = new RaycastHit();
			GetComponent<Collider>().Raycast(ray, out hit, 100.0F);
			poseTarget = hit.point;
			localEndPoint = transform.InverseTransformPoint (poseTarget);

			return 1;
		}
		int count = 0;
		foreach (PartControl part in partControl.children) {
			part.poser.localScale = part.transform.localScale;
			part.transform.parent = transform;
			part.poser.isParented = true;


			
			
			count += part.poser.ParentChildren ();
		}



		return count + 1;
	}

	/// <summary>
	/// Moves descendants to the given parent and resets their scale to one. With stopAtPosing a
	/// posing part keeps its own subtree attached, which is why DeactivatePose clears posing before
	/// calling this on itself.
	/// </summary>
	public virtual void UnParentChildren (Transform parent, bool stopAtPosing)
	{
		targetedEndEffector = false;
		if (stopAtPosing && posing)
			return;
		
		foreach (PartControl part in partControl.children) {
			part.transform.parent = parent;
			part.transform.localScale = Vector3.one;

			part.poser.isParented = false;
			
			part.poser.UnParentChildren (parent, stopAtPosing);
		}
	}

	public virtual void UnParentChildren (Transform parent)
	{
		UnParentChildren (parent, false);
	}

	/// <summary>
	/// Climbs through movable ancestors; the first posing one releases its subtree and becomes
	/// immovable, so it no longer drags this branch along and stops running IK.
	/// </summary>
	public virtual void PinUpper ()
	{
		Poser parentPoser = this;
		while (parentPoser.isMovable && parentPoser.partControl.parentPart != null) {
			parentPoser = parentPoser.partControl.parentPart.poser;
			if (parentPoser.posing) {
				parentPoser.UnParentChildren (parentPoser.transform.parent);
				parentPoser.isMovable = false;
				break;
			}
		}
	}

	/// <summary>
	/// Depth-first search; true as soon as any descendant is posing.
	/// </summary>
	public virtual bool PosingLower ()
	{
		foreach (PartControl part in partControl.children) {
			if (part.poser.posing) {
				return true;
			}
			if (part.poser.PosingLower ()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counterpart of PinUpper: the nearest posing ancestor becomes movable again and re-parents
	/// its subtree.
	/// </summary>
	public virtual void FreeNextPosing ()
	{
		Poser parentPoser = this;
		while (parentPoser.partControl.parentPart != null) {
			parentPoser = parentPoser.partControl.parentPart.poser;
			if (parentPoser.posing) {
				parentPoser.isMovable = true;
				parentPoser.ParentChildren ();
				break;
			}


		}
	}

	/// <summary>
	/// Climbs until reaching the root or a part with two or more children; its normal defines the
	/// drag plane.
	/// </summary>
	public virtual PartControl GetIKBasePart ()
	{
		PartControl part = partControl;
		while (part.parentPart != null && part.children.Count < 2) {
			part = part.parentPart;
		}
		return part;
	}

	/// <summary>
	/// Starts a drag from the finger's start position. The sequence matters: plane and offsets
	/// first, then connection data, then pinning and parenting.
	/// </summary>
	public virtual void ActivatePose (Finger finger)
	{
		if (partControl.deadPart || partControl.blueprint)
			return;
		
		partControl.Highlight ();
		Vector3 startingPosition = finger.startPosition;
		Vector3 normal = Util.GetPartNormal (GetIKBasePart ());
		// A part without a normal falls back to the plane facing -Vector3.forward.
		if (normal == Vector3.zero) {
			Debug.Log ("Normal not found");
			normal = -Vector3.forward;
		}
		Ray ray = StateControl.editorCamera.ScreenPointToRay (startingPosition);
		RaycastHit hit = new RaycastHit ();
		GetComponent<Collider>().Raycast (ray, out hit, 1000.0f);
		posePlane = new Plane (normal, hit.point);
		poseTarget = Util.GetPointInPlane (posePlane, startingPosition);
		poseInitial = poseTarget;

		// pivot minus grab point, so adding it to any later grab point gives the pivot target.
		poseOffset = transform.position - poseTarget;
		
		
		
		localPoseOffset = transform.InverseTransformDirection (-poseOffset);
		realPoseTarget = poseTarget;
		poseTarget = poseTarget + poseOffset;
		localEndPoint = transform.InverseTransformPoint (poseTarget);


		// FindClosestLocalAxis returns exactly one of the six local axes, which is what the exact
		// comparison in WhichAxis needs.
		Vector3 u = FindClosestLocalAxis(-Vector3.forward); 
		
		poseEulers = transform.localEulerAngles;
		poseAxis = WhichAxis(u);

		posing = true;

		// When a descendant is already posing, this part stays immovable and keeps its children
		// unparented; otherwise it carries its whole subtree.
		if (partControl.children.Count > 0) {
			StartCheckTargetDist (poseTarget, true);

			isMovable = true;
			PinUpper ();
			if (PosingLower ()) {
				isMovable = false;
			} else {
				ParentChildren ();
				isMovable = true;
			}
		}
		else {
			StartCheckTargetDist (poseTarget, true);

			PinUpper ();
			isMovable = true;
		}

		Vector3 up = Vector3.Cross (posePlane.normal, new Vector3 (posePlane.normal.y, posePlane.normal.z, posePlane.normal.x));
		// Pairs with the RestoreTransforms call on Pose's detach path.
		partControl.botControl.SaveTransforms ();
	}

	public virtual void DeactivatePose ()
	{
		// Defaults: unpin and save on, not detached.
		DeactivatePose (true, true, false);
	}

	public virtual void DeactivatePose (bool unpin)
	{
		DeactivatePose (unpin, true, false);
	}


	/// <summary>
	/// Ends a drag. An active pop is reversed and its connector line destroyed, parenting is
	/// undone, and pins are released. Then a context sphere is shown, and the structure is saved
	/// unless painted was set; painted then resets.
	/// </summary>
	public virtual void DeactivatePose (bool unpin, bool save, bool detached)
	{
		if (partControl.deadPart || partControl.blueprint)
			return;
		poseVector = Vector3.zero;

		posing = false;


		if (popped) {
			popped = false;
			// popVector is stored in local space, so converting it back undoes the pop even after
			// the part turned.
			Pop (-transform.TransformDirection (popVector));
			GameObject.Destroy (partControl.connectorLine);
			partControl.connectorLine = null;
		}

		UnParentChildren (transform.parent, true);

	

		// Only a movable part frees the nearest posing ancestor; an immovable one is just made
		// movable again for the next drag.
		if (isMovable) {
			if(unpin)
				FreeNextPosing ();			
		}
		else {
			isMovable = true;
		}
		if (gizmo == null && !detached) {
			OpenContextSphere ();
		}
		if (detached) {
			partControl.UnHighlight (false);
		}

		if (save && !painted) {
			StateControl.SaveActiveStructure ();
		}

		painted = false;

	}

	/// <summary>
	/// Moves the drag target to the projected screen point. Returns false when the part is dead, a
	/// blueprint or detached during this call. Pop and detach are tested only when nothing below is
	/// posing.
	/// </summary>
	public virtual bool Pose (Vector2 target)
	{
		if (partControl.deadPart || partControl.blueprint)
			return false;


		poseTarget = Util.GetPointInPlane (posePlane, target);
		realPoseTarget = poseTarget;
		poseTarget = poseTarget + transform.TransformDirection (localPoseOffset);


		localEndPoint = transform.InverseTransformPoint (poseTarget);

		Vector3 velocity = (poseTarget - transform.position) * (1 / Time.deltaTime);



		if (!PosingLower ()) {
			Vector3 a = lowerConnectionPosition;
			Vector3 b = transform.position;
			if (popped) {
				// While popped, both points are shifted back by the pop so distances are measured
				// as if unpopped; the lower connection is derived from this transform in Update,
				// so it moved too.
				a -= (transform.position - lowerConnectionPosition).normalized * popDisplacement;
				b -= (transform.position - lowerConnectionPosition).normalized * popDisplacement;
			}


			Vector2 c = StateControl.editorCamera.WorldToScreenPoint (a);
			Vector2 d = StateControl.editorCamera.WorldToScreenPoint (realPoseTarget);

			Vector2 e = StateControl.editorCamera.WorldToScreenPoint (b + transform.TransformDirection (localPoseOffset));


			// f is the screen distance from the connection to the grabbed point and g how much
			// farther the finger is. With a 1000 px screen and f = 200, a target 350 px from the
			// connection gives g/width = 0.15, above 0.13, so it pops; 400 px gives 0.2, above
			// 0.19, so it detaches.
			float f = Vector2.Distance (c, e);
			float g = Vector2.Distance (d, c) - f;

			if (!(g / Screen.width > popDistance)) {
				if (popped) {
					popped = false;
					Pop (-transform.TransformDirection (popVector));
					GameObject.Destroy (partControl.connectorLine);
					partControl.connectorLine = null;
				}
			} else {
				if (!popped) {
					popped = true;
					// The pop pushes the part outward along the connection axis by
					// popDisplacement.
					popVector = (transform.position - lowerConnectionPosition).normalized * popDisplacement;
					Pop (popVector);
					popVector = transform.InverseTransformDirection (popVector);
					// The connector line runs from the lower connection to where the part sat
					// before popping.
					if (partControl.connectorLine == null) {
						partControl.connectorLine = gameObject.AddComponent(typeof(LightningRenderer)) as LightningRenderer;
						partControl.connectorLine.SetPosition (0, lowerConnectionPosition);
						a -= (transform.position - lowerConnectionPosition).normalized * popDisplacement;
						partControl.connectorLine.SetPosition (1, a);
					}
				} else {
					partControl.connectorLine.SetPosition (0, lowerConnectionPosition);
					partControl.connectorLine.SetPosition (1, a);
				}
			}
			// Detach restores the saved transforms of the structure, saves, and ends this drag.
			if (g / Screen.width > detachDistance) {
				partControl.Detach (target);
				StateControl.guiAudio.Play("object_loose");
				partControl.botControl.RestoreTransforms();
				StateControl.SaveActiveStructure();
				return false;
			}
		}


		return true;
	}

	/// <summary>
	/// Moves only this transform; children follow only while parented to it.
	/// </summary>
	public virtual void Pop (Vector3 displacement)
	{
		transform.position = transform.position + displacement;
	}
	
	/// <summary>
	/// Records the position relative to the root part and recurses to the leaves, which find their
	/// far-end point the same way as in ParentChildren.
	/// </summary>
	public virtual void TargetEndEffectors ()
	{
		rootRelativePosition = transform.position - partControl.botControl.rootPart.transform.position;
		rootRelativeRotation = transform.rotation;
		if (partControl.children.Count == 0) {

			targetedEndEffector = true;
			StartCheckTargetDist (poseTarget, true);
			
			Vector3 rayDirection = transform.position - lowerConnectionPosition;
			Ray ray = new Ray (transform.position + 2 * rayDirection, -rayDirection);
			RaycastHit hit = new RaycastHit ();
			GetComponent<Collider>().Raycast (ray, out hit, 100.0F);
			poseTarget = hit.point;
			localEndPoint = transform.InverseTransformPoint (poseTarget);
		} else {		
		
			foreach (PartControl part in partControl.children) {
			
				part.poser.TargetEndEffectors ();
			}
		}
	}

	/// <summary>
	/// Clears the flag on the whole subtree.
	/// </summary>
	public virtual void UnTargetEndEffectors ()
	{
		targetedEndEffector = false;
		foreach (PartControl part in partControl.children) {
			
			part.poser.UnTargetEndEffectors ();
		}
	}

	public virtual void Tap ()
	{
	
		OpenGizmo ();
	
	}

	public virtual void OpenGizmoAxis (Vector3 axis)
	{
			OpenGizmo ();
			(gizmo.GetComponent(typeof(RotationGizmo)) as RotationGizmo).SetAxis(axis);
	}
	/// <summary>
	/// Does nothing for floating parts or when a gizmo is open. The gizmo is sized to the largest
	/// collider extent plus 0.8 units, then clamped to at least 2 cm on screen and at most 60% of
	/// screen height. If the size covers 40 px that PixelsToCm reports as 1 cm, the scale is
	/// doubled.
	/// </summary>
	public virtual void OpenGizmo ()
	{
		if (!partControl.floating && gizmo == null) { 
			GameObject clone = Instantiate (StateControl.gizmo) as GameObject;
			gizmo = clone.GetComponent(typeof(RotationGizmo)) as RotationGizmo;
			gizmo.transform.position = transform.position;
			gizmo.transform.rotation = transform.rotation;
			gizmo.transform.SetParent (partControl.botControl.transform);

			StateControl.gizmoPart = partControl;

			Vector3 size = GetComponent<Collider>().bounds.size;
			float maxSize = Mathf.Max(new float[] {size.x, size.y, size.z});
			float gizmoPaddingFactor = 0.8f;
			float finalSize = maxSize + gizmoPaddingFactor;

			gizmo.transform.localScale = new Vector3 (finalSize, finalSize, finalSize);			

			Vector2 screenPosition = StateControl.editorCamera.WorldToScreenPoint(gizmo.transform.position);
			Vector2 screenPositionUp = StateControl.editorCamera.WorldToScreenPoint(gizmo.transform.position + Vector3.up * finalSize);
			int screenSize = (int) (screenPositionUp.y - screenPosition.y);
			// A zero or negative screen height, as when the projection flips, is treated as one
			// pixel so the ratios stay finite.
			if (screenSize <= 0)
				screenSize = 1;
			float gizmoSize = Util.PixelsToCm(screenSize); 
			float minGizmoCMSize = 2;
			float maxGizmoScreenSize = Util.screen.height*0.6f;
		
			if (gizmoSize < minGizmoCMSize) {
				gizmo.transform.localScale = gizmo.transform.localScale * (minGizmoCMSize/gizmoSize);
			} else if (screenSize > maxGizmoScreenSize) {
				gizmo.transform.localScale = gizmo.transform.localScale * (maxGizmoScreenSize/screenSize);
			}
			
			// Only one ContextWheel is added per part.
			ContextWheel contextWheel = this.GetComponent("ContextWheel") as ContextWheel;
			if(contextWheel == null) {
				contextWheel = gameObject.AddComponent<ContextWheel>();
				contextWheel.poser = this;
			}
			
			gizmo.Init();	


			partControl.Highlight ();
		}
	}
	/// <summary>
	/// EndGizmo saves and may re-align the part before the highlight is removed.
	/// </summary>
	public virtual void CloseGizmo ()
	{
		if (gizmo == null)
			return;
		gizmo.DestroyGizmo ();
		gizmo = null;
		EndGizmo ();
		partControl.UnHighlight (false);
	}



	/// <summary>
	/// Only one sphere at a time. It is parented to the part so it follows, and its timer restarts.
	/// </summary>
	public virtual void OpenContextSphere ()
	{
		if (contextSphere != null)
			return;
		contextSphere = Instantiate (Resources.Load ("Poser/ContextSphere", typeof(GameObject))) as GameObject;
		contextSphere.transform.position = transform.position;
		(contextSphere.GetComponent (typeof(ContextSphere)) as ContextSphere).poser = this;
		contextSphere.transform.SetParent (transform);
		contextSphereTimer = 0;
		partControl.Highlight ();
	}

	/// <summary>
	/// Returns true only when the gizmo accepts the touch; it then caches the parent connection
	/// point that MoveGizmo pivots around and removes the context wheel.
	/// </summary>
	public virtual bool TouchGizmo (Finger finger)
	{
		if (gizmo == null)
			return false;
		
		if (!gizmo.Touch(finger)) {
			return false;
		}
		FindParentConnectionPosition ();
		ContextWheel contextWheel = GetComponent(typeof(ContextWheel)) as ContextWheel;
		if (contextWheel != null)
			contextWheel.Destroy();
		return true;
	}
	
	/// <summary>
	/// The root rotates freely about its own position. Other parts rotate about the cached parent
	/// connection point, so TouchGizmo must run first.
	/// </summary>
	public virtual void MoveGizmo (Finger finger)
	{
		Quaternion rotationAmount = gizmo.Move(finger);
		float angle;
		Vector3 axis;
		
		rotationAmount.ToAngleAxis(out angle, out axis);


		if (angle != 0) {
			Vector3 axis2 = Vector3.zero;
			if (!partControl.isRoot) {
				int socketIndex = Util.GetSocketIndex (partControl.parentPart, partControl);
				int jointIndex = Util.GetJointIndex (partControl.parentPart, partControl);
				bool startReversed = (jointIndex != -1);
				
				// Parent's socket holds this part and is not a pin socket: the rotation is limited
				// by this part's curve. Applying the limit to the inverse rotation and inverting
				// back keeps its direction convention.
				if ((jointIndex == -1) && System.Array.IndexOf (partControl.parentPart.pinSockets, socketIndex) == -1) {
					Vector3 partParentSocketDirection = partControl.parentPart.transform.TransformDirection (partControl.parentPart.socketDirections [socketIndex]);
					jointIndex = Util.GetJointIndex (partControl, partControl.parentPart);
					Vector3 partSocketDirection = partControl.transform.TransformDirection (partControl.jointDirections [jointIndex]);
					Vector3 partSocketDirectionUp = partControl.transform.TransformDirection (partControl.jointDirectionsUp [jointIndex]);
					
					rotationAmount = Quaternion.Inverse (SplineLimit.LimitRotation (Quaternion.Inverse (rotationAmount), -partSocketDirection, partSocketDirectionUp, partParentSocketDirection, splineConstraint));
					gizmoOnAccessory = false;
				} else if (!startReversed)
					gizmoOnAccessory = true;
				
				// Parent's joint holds this part and is not a slot joint: the parent's curve
				// limits it. Pin and slot connections stay unlimited and set gizmoOnAccessory so
				// EndGizmo re-aligns them.
				if (startReversed && System.Array.IndexOf (partControl.parentPart.slotJoints, jointIndex) == -1) {
					Vector3 partParentSocketDirection = partControl.parentPart.transform.TransformDirection (partControl.parentPart.jointDirections [jointIndex]);
					socketIndex = Util.GetSocketIndex (partControl, partControl.parentPart);
					Vector3 partSocketDirection = partControl.transform.TransformDirection (partControl.socketDirections [socketIndex]);
					Vector3 partSocketDirectionUp = partControl.transform.TransformDirection (partControl.socketDirectionsUp [socketIndex]);
					rotationAmount = Quaternion.Inverse (SplineLimit.LimitRotation (Quaternion.Inverse (rotationAmount), -partSocketDirection, partSocketDirectionUp, partParentSocketDirection, partControl.parentPart.poser.splineConstraint));
					gizmoOnAccessory = false;
				} else if (startReversed)
					gizmoOnAccessory = true;
				
				rotationAmount.ToAngleAxis (out angle, out axis2);
				
				if (rotationAmount == Quaternion.identity)
					angle = 0;
				
				// A limited axis more than 6 degrees from the gizmo axis, and not within 6 of its
				// opposite, drops the step. At 4 degrees it is applied; at 90 degrees angle
				// becomes 0.
				float maxMovementDiff = 6;
				float movementDiff = Vector3.Angle (axis2, axis);
				
				if (movementDiff < maxMovementDiff || (180 - movementDiff) < maxMovementDiff) {
					
				} else
					angle = 0;
				
				partControl.RotateWithChildrenAround (parentConnectionPosition, angle, axis2);
			} else {
				partControl.RotateWithChildrenAround (transform.position, angle, axis);
			}

		}
	}
	
	/// <summary>
	/// Saves, then after a free rotation on a pin socket or slot joint snaps the part's connection
	/// direction back onto the parent's direction or its opposite, whichever is nearer. Exactly
	/// parallel or opposite directions are left alone.
	/// </summary>
	public virtual void EndGizmo ()
	{
		StateControl.SaveActiveStructure();
		if (gizmoOnAccessory) {
			if (!partControl.isRoot) {
				
				int socketIndex = Util.GetSocketIndex (partControl.parentPart, partControl);
				int jointIndex = Util.GetJointIndex (partControl.parentPart, partControl);
				
				Vector3 partParentSocketDirection = new Vector3();
				Vector3 partParentSocketDirectionUp = new Vector3();
				Vector3 partSocketDirection = new Vector3();
				Vector3 partSocketDirectionUp = new Vector3();
				Vector3 partSocketPosition = new Vector3();
				
				if (socketIndex != -1 && System.Array.IndexOf (partControl.parentPart.pinSockets, socketIndex) != -1) {
					partParentSocketDirection = partControl.parentPart.transform.TransformDirection (partControl.parentPart.socketDirections [socketIndex]);
					partParentSocketDirectionUp = partControl.parentPart.transform.TransformDirection(partControl.parentPart.socketDirectionsUp[socketIndex]);
					jointIndex = Util.GetJointIndex (partControl, partControl.parentPart);
					partSocketDirection = partControl.transform.TransformDirection (partControl.jointDirections [jointIndex]);
					partSocketDirectionUp = partControl.transform.TransformDirection(partControl.jointDirectionsUp[jointIndex]);
					partSocketPosition = partControl.transform.TransformPoint(partControl.jointPositions[jointIndex]);
				}
				else if (jointIndex != -1 && System.Array.IndexOf (partControl.parentPart.slotJoints, jointIndex) != -1) {
					partParentSocketDirection = partControl.parentPart.transform.TransformDirection (partControl.parentPart.jointDirections [jointIndex]);
					partParentSocketDirectionUp = partControl.parentPart.transform.TransformDirection(partControl.parentPart.jointDirectionsUp[jointIndex]);
					socketIndex = Util.GetSocketIndex (partControl, partControl.parentPart);
					partSocketDirection = partControl.transform.TransformDirection (partControl.socketDirections [socketIndex]);
					partSocketDirectionUp = partControl.transform.TransformDirection (partControl.socketDirectionsUp [socketIndex]);
					partSocketPosition = partControl.sockets[socketIndex].position;
				}
				
				if (Vector3.Angle (partParentSocketDirection, partSocketDirection) > 0 && Vector3.Angle (-partParentSocketDirection, partSocketDirection) > 0) {
					Quaternion rotation = new Quaternion();
					if(Vector3.Angle(partParentSocketDirection, partSocketDirection) < Vector3.Angle(-partParentSocketDirection, partSocketDirection))
						rotation = partControl.GetAlignRotation(partParentSocketDirection, partParentSocketDirectionUp, partSocketDirection, partSocketDirectionUp, partSocketPosition);
					else
						rotation = partControl.GetAlignRotation(-partParentSocketDirection, partParentSocketDirectionUp, partSocketDirection, partSocketDirectionUp, partSocketPosition);
					
					
					// Moving the pivot as if rotated about the socket point, then rotating in
					// place, adds up to a rotation about the socket point.
					partControl.MoveWithChildrenToTarget(Util.RotateVectorAroundPoint(transform.position, partSocketPosition, rotation));
					partControl.RotateWithChildrenAround(transform.position, rotation);

					Debug.Log("Angle after " + Vector3.Angle(partParentSocketDirection, rotation*partSocketDirection));
					
				}
			}
			gizmoOnAccessory = false;
		}
	}

	public virtual bool IsGizmoOpen ()
	{
		if (gizmo == null)
			return false;
		else
			return true;
	}

	/// <summary>
	/// Returns 0 when closed; the gizmo's scale is uniform, so x stands for all axes.
	/// </summary>
	public virtual float GetGizmoScale ()
	{
		if (gizmo == null)
			return 0;
		else
			return gizmo.transform.localScale.x;
	}

	/// <summary>
	/// World point where this part meets its parent, from its own joint or its socket transform;
	/// the zero vector when the parent is not found, as for the root.
	/// </summary>
	public virtual Vector3 GetParentConnectionPosition ()
	{
		Vector3 a = new Vector3 ();
		for (int i = 0; i < partControl.jointConnections.Length; i++) {

			if (!partControl.jointConnections [i])
				continue;

			PartControl part = partControl.jointConnections [i];

			if (part == partControl.parentPart) {
				return transform.TransformPoint (partControl.jointPositions [i]);
			}
			
		}
		for (int i = 0; i < partControl.sockets.Length; i++) {

			if (partControl.socketConnections [i] == partControl.parentPart) {
				return partControl.sockets [i].position;
			}
		}
		return a;
	}

	public virtual void FindParentConnectionPosition ()
	{
		parentConnectionPosition = GetParentConnectionPosition ();
	}

	/// <summary>
	/// Exact comparison, so only vectors taken straight from this transform's axes match: up 1, -up
	/// 2, -right 3, right 4, forward 5, -forward 6, anything else 0.
	/// </summary>
	public virtual Axis WhichAxis (Vector3 vector)
	{
		int axis = 0;
		if(vector == transform.up)
			axis = 1;
		else if(vector == -transform.up)
			axis = 2;
		else if(vector == transform.right)
			axis = 4;
		else if(vector == -transform.right)
			axis = 3;
		else if(vector == transform.forward)
			axis = 5;
		else if(vector == -transform.forward)
			axis = 6;
		return (Axis) axis;
	}

	/// <summary>
	/// Picks the local axis direction at the smallest angle to the vector. The strict comparison
	/// keeps the earlier candidate on ties, in the order right, -right, forward, -forward, up, -up.
	/// </summary>
	public virtual Vector3 FindClosestLocalAxis (Vector3 vector)
	{
		float angle = Vector3.Angle (transform.right, vector);
		Vector3 point = transform.right;

		if (Vector3.Angle (-transform.right, vector) < angle) {
			angle = Vector3.Angle (-transform.right, vector);
			point = -transform.right;
		}

		if (Vector3.Angle (transform.forward, vector) < angle) {
			angle = Vector3.Angle (transform.forward, vector);
			point = transform.forward;
		}
		if (Vector3.Angle (-transform.forward, vector) < angle) {
			angle = Vector3.Angle (-transform.forward, vector);
			point = -transform.forward;
		}

		if (Vector3.Angle (transform.up, vector) < angle) {
			angle = Vector3.Angle (transform.up, vector);
			point = transform.up;
		}
		if (Vector3.Angle (-transform.up, vector) < angle) {
			angle = Vector3.Angle (-transform.up, vector);
			point = -transform.up;
		}

		return point;
	}


	/// <summary>
	/// Same search limited to the four right and forward directions.
	/// </summary>
	public virtual Vector3 FindClosestLocalHorizontalAxis (Vector3 vector)
	{
		float angle = Vector3.Angle (transform.right, vector);
		Vector3 point = transform.right;
		
		if (Vector3.Angle (-transform.right, vector) < angle) {
			angle = Vector3.Angle (-transform.right, vector);
			point = -transform.right;
		}
		
		if (Vector3.Angle (transform.forward, vector) < angle) {
			angle = Vector3.Angle (transform.forward, vector);
			point = transform.forward;
		}
		if (Vector3.Angle (-transform.forward, vector) < angle) {
			angle = Vector3.Angle (-transform.forward, vector);
			point = -transform.forward;
		}

		return point;
	}


	/// <summary>
	/// Same search limited to up and down.
	/// </summary>
	public virtual Vector3 FindClosestLocalVerticalAxis (Vector3 vector)
	{
		float angle = Vector3.Angle (transform.up, vector);
		Vector3 point = transform.up;

		if (Vector3.Angle (-transform.up, vector) < angle) {
			angle = Vector3.Angle (-transform.up, vector);
			point = -transform.up;
		}
		
		return point;
	}

	public virtual string[] GetReplacementParts ()
	{
		return partControl.GetReplacementParts ();

	}

	/// <summary>
	/// Zero-pads the displacer's part ID to five digits, so 42 gives "00042"; longer IDs are
	/// unchanged, and a part without a displacer gives an empty string.
	/// </summary>
	public virtual string GetPartIDString ()
	{
		string idString;
		if (partControl.displacer != null) {
			string output = partControl.displacer.partID.ToString ();
			while(output.Length < 5) {
				output = "0" + output;
			}
			idString = output;
		}
		else
			idString = string.Empty;
		return idString;
	}


	/// <summary>
	/// Closing an open gizmo here also runs EndGizmo, which saves the structure.
	/// </summary>
	public virtual void OnDestroy ()
	{
		if (gizmo)
			CloseGizmo ();
		if (contextSphere)
			Destroy (contextSphere);
	}

}
