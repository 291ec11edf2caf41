/*
 * Controls one buildable part: its materials and highlight tint, its joint and socket connection
 * arrays, and its place in a parent/child tree of parts owned by a BotControl. Touch input runs
 * Grab, then Move each frame, then Drop. Grab breaks the part off its parent and makes it float.
 * Move picks the nearest compatible open joint or socket (or a matching blueprint part, or the
 * empty root), draws a connector line and steers the part toward the finger. Drop attaches it,
 * replaces the blueprint, fills the root, or lets it float and possibly be swiped to the trash.
 * Update eases position and rotation toward desiredPosition and desiredRotation and runs the tint
 * pulses, while MoveWithChildren and RotateWithChildrenAround recurse through children so a whole
 * subtree moves as one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PartControl : MonoBehaviour
{
	/// <summary>
	/// World-space tolerance in SearchConnections: a raycast hit this close to the target socket or
	/// joint still counts as a clear line of sight. Half of it also pushes inset joints outward
	/// before the test.
	/// </summary>
	[System.NonSerialized]
	public static float socketRadius = 0.4F;
	public GameObject buildPlateClone; 
	/// <summary>
	/// Uses origMaterial's name when one is set; otherwise reads the renderer's current material,
	/// so mesh must already be assigned, which Start does.
	/// </summary>
	public virtual string MaterialName { get { return origMaterial != null ? origMaterial.name : mesh.material.name; } }
	/// <summary>
	/// Material held back until PaintQueuedMeshRecursively applies it.
	/// </summary>
	public Material queuedMaterial;
	/// <summary>
	/// Marks a placeholder part. In a bot that is not itself a blueprint it gets the blueprint
	/// material, Move ignores it, and SearchBlueprintConnections looks for it as a target.
	/// </summary>
	public bool blueprint;
	
	public int order;
	/// <summary>
	/// When true, Mirror reflects this part's joint and socket directions whenever its mirrored
	/// state changes.
	/// </summary>
	public bool symmetric;
	/// <summary>
	/// Joint indices at which OrientPart treats an attached child as symmetric.
	/// </summary>
	public int[] symmetricJointIndex;
	/// <summary>
	/// Socket indices at which OrientPart treats an attached child as symmetric.
	/// </summary>
	public int[] symmetricSocketIndex;
	public bool mirrored;
	/// <summary>
	/// Socket arrays share one index: socketPositions holds local points filled in Start,
	/// socketDirections and socketDirectionsUp hold local directions, and socketConnections holds
	/// the part plugged in there, or null when free.
	/// </summary>
	public Transform[] sockets;
	[HideInInspector]public Vector3[] socketPositions;
	public Vector3[] socketDirections;
	public Vector3[] socketDirectionsUp;
	public PartControl[] socketConnections;
	/// <summary>
	/// Socket indices that pair only with slot joints. In SearchConnections every other socket
	/// refuses slot joints.
	/// </summary>
	public int[] pinSockets;
	public BotControl botControl;
	/// <summary>
	/// Flags for where the part is: floating means it has left the bot's parts list; grounded means
	/// Ground has doubled its collider; hovering drives the pulse and drift in Update.
	/// </summary>
	[HideInInspector]public bool stay = false;
	public bool floating = false;
	public bool grounded = false;
	public bool hovering = false;
	/// <summary>
	/// Kept in gridCube local space so the hover target turns with the grid; hoverTimer counts down
	/// to UnHover.
	/// </summary>
	Vector3 hoverPosition;
	float hoverTimer;
	[HideInInspector]public Vector3 floatingPosition;
	/// <summary>
	/// Distance from the bot center that GetDropPoint aims for along the view ray.
	/// </summary>
	float floatDistance = 6.0f;
	/// <summary>
	/// A part shown in the drawer spins in Update, and Move skips both its connection search and
	/// its movement.
	/// </summary>
	[HideInInspector]public bool inDrawer = false;
	[HideInInspector]public bool justPulledFromDrawer = false;
	[HideInInspector]public bool partDrawerGrab = false;
	[HideInInspector]public GameObject prefab;
	
	/// <summary>
	/// Start is public so DuplicatePartAndChildren can run it on a fresh clone before painting;
	/// hasStarted makes any later call a no-op.
	/// </summary>
	public virtual void Start ()
    {
		// Unity still calls Start after the explicit call from DuplicatePartAndChildren; without
		// this guard materials, joint positions and the Poser would be set up twice.
		if (hasStarted)
			return;
		hasStarted = true;
		
        partTransform = transform;
		desiredRotation = transform.rotation;
		desiredPosition = transform.position;
		// Plane facing -Z. Its distance is overwritten with a z value before each raycast against
		// it.
		objectPlane = new Plane(-Vector3.forward, transform.position.z);
		// The bot comes from the parent transform when there is one, else from the active bot.
		// With neither, the serialized value stays.
		if (transform.parent != null)
			botControl = transform.parent.GetComponent(typeof(BotControl)) as BotControl;
		else if (StateControl.activeBot)
			botControl = StateControl.activeBot.GetComponent(typeof(BotControl)) as BotControl;
		
		// mesh.materials returns a copy of the array, so every slot is edited in the local array
		// and the whole array is written back.
		mesh = GetComponentInChildren(typeof(MeshRenderer)) as MeshRenderer;
		if (mesh != null) {
			var materials = mesh.materials; // get list
			for (var i = 0; i < materials.Length; i++) {
				var material = materials[i];
				// A placeholder in a normal bot gets the blueprint material. Otherwise a slot
				// named "defaultMat (Instance)" gets the default material when no origMaterial
				// exists, and every other slot gets origMaterial.
				if (blueprint && !botControl.isBlueprint)
					materials[i] = StateControl.blueprintMaterial;
				else if (origMaterial == null && material.name == "defaultMat (Instance)")
					materials[i] = StateControl.defaultMaterial;
				else
					materials[i] = origMaterial;
			}
			mesh.materials = materials;  // assign list
			
			// origMaterial is then read back from the renderer, so RestoreMaterial and
			// MaterialName use what is now shown.
			origMaterial = mesh.material;
			// Placeholders in a normal bot keep their previous origColor and do not take the
			// blueprint material's color.
			if (!blueprint || botControl.isBlueprint) origColor = mesh.sharedMaterial.color; 
		}
	
		// Joint points are kept in this part's local space, so TransformPoint later gives their
		// current world spot after any move or rotation.
		if (jointTransforms.Length > 0) {
			jointPositions = new Vector3[jointTransforms.Length];
			for (var i = 0; i < jointTransforms.Length; i++)
				jointPositions[i] = transform.InverseTransformPoint(jointTransforms[i].position);
		}
	
		// Socket localPositions, read through this transform's TransformPoint in ReplacePart.
		socketPositions = new Vector3[sockets.Length];
		for (var i = 0; i < sockets.Length; i++)
			socketPositions[i] = sockets[i].localPosition;

		// Includes renderers of every child transform; Update's off-screen trash test walks this
		// array.
		renderers = GetComponentsInChildren<Renderer>();
		displacer = GetComponentInChildren(typeof(Displacer)) as Displacer;
		if (displacer) {
			// Drops the last seven characters of the object name and parses the rest as the part
			// number; a shorter or non-numeric name throws.
			displacer.partID = int.Parse(gameObject.name.Substring(0,(gameObject.name.Length - 7)));
			Dictionary<string, object> json = null;
			// displacerData is JSON text, and its top level is cast to a dictionary.
			if (!string.IsNullOrEmpty(displacerData)) {
				object parsed = MiniJSON.Json.Deserialize(displacerData);
				json = (Dictionary<string, object>) parsed;	
			}
			// Drawer parts leave the displacer as it is. Other parts enable it at detail
			// subdivision and apply any saved non-empty data at once through a direct Update call.
			if (!inDrawer) {
				displacer.enabled = true;
				displacer.subdivLevel = StateControl.SUBDIVLEV_DETAIL;
				if (!string.IsNullOrEmpty(displacerData) && json.Count > 0) {
					displacer.SetJSON(json);
					displacer.Update();
				}
			}
		}

		// Connector renderers found at start are removed, including ones Instantiate copies in
		// DuplicatePartAndChildren. Move adds a fresh LightningRenderer when it needs one.
		var line = GetComponent(typeof(LightningRenderer)) as LightningRenderer;
		if (line) Destroy(line);
		var line2 = GetComponent(typeof(LineRenderer)) as LineRenderer;
		if (line2) Destroy(line2);
		
		// A Poser is added and initialised only when none is assigned.
		if (!poser) {
			poser = gameObject.AddComponent(typeof(Poser)) as Poser;
			poser.Init();
		}
    }
	
	/// <summary>
	/// Same name slicing as in Start; used as the part identifier in analytics calls.
	/// </summary>
	public virtual string PartID { get { return gameObject.name.Substring(0,(gameObject.name.Length - 7)); } }
    /// <summary>
    /// Joint arrays share one index. jointPositions comes from Start; jointDirections and
    /// jointDirectionsUp are local; jointConnections holds the attached part, which may be a
    /// placeholder tagged EmptyJoint.
    /// </summary>
    public ConfigurableJoint[] joints;
    public Transform[] jointTransforms;
	public Vector3[] jointDirections;
	public Vector3[] jointDirectionsUp;
	/// <summary>
	/// When non-empty, AttachJoint records here the rotation the attached part had at that moment.
	/// </summary>
	[HideInInspector]public Quaternion[] initialJointRotations;
	public Vector3[] jointPositions;
	public PartControl[] jointConnections;
	/// <summary>
	/// slotJoints are pin openings that only pinSockets accept; insetJoints are recessed and get
	/// pushed outward before the visibility raycast.
	/// </summary>
	public int[] slotJoints;
	public int[] insetJoints;
	
	[HideInInspector]public bool posing = false;
	
	/// <summary>
	/// Tree links. SetParent adds this part to the parent's children, RemoveChild and Separate take
	/// it out, and ReplacePart and DuplicatePartAndChildren rebuild both ends.
	/// </summary>
	[HideInInspector]public PartControl parentPart;
	
	[HideInInspector]public System.Collections.Generic.List<PartControl> children = new System.Collections.Generic.List<PartControl>();

    [HideInInspector]public MeshRenderer mesh;
	public Material origMaterial;
	public Color origColor;
	
	/// <summary>
	/// Index of the parent's joint this part's socket sits on. It stays -1 when this part's joint
	/// sits in a parent socket, or when there is no parent.
	/// </summary>
	[HideInInspector]public int parentJointIndex = -1;
	[HideInInspector]public LightningRenderer connectorLine;
	/// <summary>
	/// Connection candidate chosen during a drag. connectedJointIndex and connectedSocketIndex
	/// index the openJoints and openSockets lists, not the target part's own arrays.
	/// </summary>
	[HideInInspector]public PartControl connectedPart;
	[HideInInspector]public int connectedJointIndex = -1;
	Transform connectedSocket;
	[HideInInspector]public int connectedSocketIndex = -1;
	bool connectedToRoot = false;
	float backfaceConnection = 0.2F;
	public bool isRoot = false;
	Vector2 touchOffset;
	float rotationOffset;
	Vector3 pivot;
	/// <summary>
	/// Which of this part's own sockets or joints the candidate uses; the searches set one and
	/// reset the other to -1.
	/// </summary>
	[HideInInspector]public int closestSocket = -1;
	[HideInInspector]public int closestJoint = -1;
	bool connectedToBlueprint = false;
	bool grabbed = false;
	bool connected = false;
	Ray screenRay;
	float screenRayDist;
	Plane objectPlane;
	/// <summary>
	/// Snapshot of the bot's open joints and sockets from the last full search. Move and Drop index
	/// these lists with connectedJointIndex and connectedSocketIndex, so they must come from the
	/// same search.
	/// </summary>
	[HideInInspector]public System.Collections.Generic.List<PartIndexPair> openJoints;
	[HideInInspector]public System.Collections.Generic.List<PartIndexPair> openSockets;
	[HideInInspector]public bool frozen;
	[HideInInspector]public Vector3 grabPosition;
	float poseOrientationForce = 10;
	float maxTheta;
	bool justDetached = false;
	
	float popThreshold = 0.15F;
	float popDisplacement = 0.2F;
	
	/// <summary>
	/// Rolling window of the last deltaSampleSize drag deltas and their times; DropAndFloat reads
	/// it to detect a swipe.
	/// </summary>
	System.Collections.Generic.List<Vector2> deltaSamples;
	System.Collections.Generic.List<float> timeSamples;
	int deltaSampleSize = 2;
	float maxSwipeTime = 0.3F;
	float minSwipeDist = 0.1F;
	/// <summary>
	/// Once swiped, Update shifts the part by swipeVector every frame until it leaves the screen
	/// and is trashed.
	/// </summary>
	bool swiped = false;
	Vector3 swipeVector;
	float swipeForce = 1.0F;
	
	Renderer[] renderers;	// contains all the renderers in this part and all descendants
	
	Vector3 poseVector = Vector3.zero;	// position of the drop from last pose state
	
	/// <summary>
	/// Targets that Update eases toward while the part floats and is neither grounded nor hovering.
	/// </summary>
	Quaternion desiredRotation;
	[HideInInspector]public Vector3 desiredPosition;
	/// <summary>
	/// Used as Lerp and Slerp factors times deltaTime. At 10 and a 0.02 s frame, a fifth of the
	/// remaining gap closes each frame.
	/// </summary>
	float rotationSnapSpeed = 10.0F;
	float positionSnapSpeed = 10.0F;
	
	[HideInInspector]public Displacer displacer;
	[HideInInspector]public string displacerData;
	/// <summary>
	/// True during a two-finger rotation, so Update does not rotate the part back toward
	/// desiredRotation.
	/// </summary>
	bool rotatingGrabbed = false;
	
	[HideInInspector]public Poser poser;
	[HideInInspector]public Transform partTransform;
	/// <summary>
	/// Together with justDetached, let Move and Drop keep the current rotation when the part goes
	/// back to lastConnectedPart.
	/// </summary>
	PartControl lastConnectedPart;
	Quaternion detachOrientation;
	float baseSpecular;
	float highlightSpecular = 0.7F;
	
	/// <summary>
	/// Axis for CameraOrbit. CameraTilt turns it about world X, and a drop onto the root resets it
	/// to the part's up.
	/// </summary>
	public Vector3 orbitNormal = Vector3.up;
	
	public SocketType socketType;
	
	public bool noConstraint;

	
	private bool aligning = false;
	private bool detaching = false;
	/// <summary>
	/// Connector length in pixels from the previous Move, used to tell whether the drag is closing
	/// in.
	/// </summary>
	private float lastScreenDistance = 0.0F;
	[HideInInspector]public Transform oldParent = null;
	
	/// <summary>
	/// Fractions of Screen.width: 0.06 caps connector lines to joints and sockets, 0.25 caps the
	/// line to an empty root.
	/// </summary>
	private float connectorLineMaxLength = 0.06F;	// percent of screenwidth
	private float emptyRootLineMaxLength = 0.25F;	// percent of screenwidth
	
	/// <summary>
	/// Screen length the connector may stretch to before Move checks whether the candidate should
	/// be dropped; 0 means not yet set.
	/// </summary>
	private float stickiness;
	private bool highlighted;
	private bool hasStarted;
	/// <summary>
	/// Tint curve from 0 to 1 read in Update; null when no fade runs.
	/// </summary>
	private LinearInterpol highlightCurve;
	/// <summary>
	/// Drop passes false as the last analytics argument when this is 0, and true otherwise.
	/// </summary>
	public int drawerSource = -1;
	/// <summary>
	/// Stops Update, Grab, RotateGrab and Move at once.
	/// </summary>
	public bool deadPart;
	/// <summary>
	/// Leaf children that MarkAppendages re-parented under this transform; IsHub does not count
	/// them as branches.
	/// </summary>
	private System.Collections.Generic.List<PartControl> appendages = new System.Collections.Generic.List<PartControl>();
	
	public virtual void Update()
	{
		if (deadPart)
			return;
		// Keeps the plane at the part's depth, so raycasts elsewhere start from the current z.
		objectPlane.distance = transform.position.z;
		// Drawer parts spin at -30 degrees per second about Y; OnEnable makes up for time spent
		// disabled.
		if (inDrawer && !partDrawerGrab)
			transform.Rotate(Vector3.up*Time.deltaTime*-30.0F);
		
		// SWIPE MOVEMENT/TRASHING
		if (swiped) {
			// The shift is per frame, not scaled by deltaTime.
			MoveWithChildren(swipeVector, false);
			
			// trash part if no renderers are being rendered
			foreach(Renderer renderer in renderers) {
				if(!renderer.isVisible) {
					// toTrash becomes true when some child renderer is still visible, which blocks
					// trashing. So the part is trashed and the structure saved when one of its own
					// renderers is off-screen and no child renderer is on-screen.
					bool toTrash = false;
					foreach (PartControl part in children) {
						foreach (Renderer childRenderer in part.renderers) {
							if (childRenderer.isVisible) {
								toTrash = true;
								break;
							}
						}
					}
					if (!toTrash) {
						Trash();
						StateControl.SaveActiveStructure();
					}
				}
			}
		}
		
		// Under floatingHolder the holder moves the part, so the targets follow the real transform
		// and Update does not pull against it.
		if (floating && transform.parent == StateControl.floatingHolder.transform) {
			desiredPosition = transform.position;
			desiredRotation = transform.rotation;
		}
	    
		// SNAP MOVEMENT
		if (!swiped && floating && !grounded && !hovering ) {
			// Vector3.zero serves as "no target", so a desired spot exactly at the origin is never
			// eased to.
			if (desiredPosition != Vector3.zero)
				transform.position = Vector3.Lerp(transform.position, desiredPosition, positionSnapSpeed * Time.deltaTime);
		
			// Only tree roots rotate here; children turn through the root's recursive
			// RotateWithChildrenAround.
			if (parentPart == null ) {
				// A free part with no candidate that is not under floatingHolder turns back toward
				// identity.
				if (connectedPart == null && transform.parent != StateControl.floatingHolder.transform)
					desiredRotation = Quaternion.identity;
				// relRot is this frame's share of the remaining turn as a delta. In angle-axis
				// form it can be applied to the whole subtree around the part's position.
				Quaternion relRot = Quaternion.Inverse(transform.rotation)*Quaternion.Slerp(transform.rotation, desiredRotation, rotationSnapSpeed * Time.deltaTime);
				float rotationAngle;	
				Vector3 rotationAxis;
				relRot.ToAngleAxis(out rotationAngle, out rotationAxis);
				// aligning tells Move that an automatic turn is running. Once no turn remains,
				// both aligning and detaching are cleared.
				if (!rotatingGrabbed && !Mathf.Approximately(rotationAngle, 0)) {
					RotateWithChildrenAround(transform.position, rotationAngle, rotationAxis, true, desiredPosition);
					aligning = true;
				}
				else {
					aligning = false;
					detaching = false;
				}
				
			}
			
		}
	    
		// The tint adds up to 0.1 to each of R, G and B, scaled by the curve, on top of origColor.
		// The curve is dropped once its position reaches 1.
		if (highlightCurve != null) {
			float h = highlightCurve.V();
			Material[] materials = new Material[mesh.materials.Length];
			for (var i = 0; i < materials.Length; i++) {
				materials[i] = mesh.materials[i];
				materials[i].color = origColor + new Color(0.1F, 0.1F, 0.1F, 0.0F) * h;
			}
			mesh.materials = materials;
			
			if (highlightCurve.Position() >= 1.0f)
				highlightCurve = null;
		}
		
		if (hovering) {
			// emphasize pulse
			Material[] materials = new Material[mesh.materials.Length];
			// The pulse factor (1 + sin(4t)) / 2 runs from 0 to 1 with a period of 2π/4, about
			// 1.57 s.
			for (var i = 0; i < materials.Length; i++) {
				materials[i] = mesh.materials[i];
				materials[i].color = origColor + new Color(0.1F, 0.1F, 0.1F, 0.0F) * (1 + Mathf.Sin(Time.time*4.0F)) * 0.5F;
			}
			mesh.materials = materials;
			
			// hover away from screen
			if (parentPart == null) {
				// Easing happens in gridCube local space, so the hover spot follows grid rotation;
				// only tree roots drift, and their children come along through
				// MoveWithChildrenToTarget.
				var pos = StateControl.gridCube.transform.InverseTransformPoint(transform.position);
				var targetPos = Vector3.Lerp(pos, hoverPosition, Time.deltaTime * 10.0F);
				MoveWithChildrenToTarget(StateControl.gridCube.transform.TransformPoint(targetPos));
				
				// When the timer runs out the part is put down again through UnHover.
				hoverTimer -= Time.deltaTime;
				if (hoverTimer <= 0) 
					UnHover();
			}
		}	
	}
	
	// UNIVERSAL OVERRIDE METHODS
	
	public virtual void Highlight()
	{
		// lerp to emissive color
		if (!highlighted && mesh) {
			// origColor is re-read only when no fade is running, so a half-tinted color is never
			// stored as the base. A new curve starts from the running curve's value, so reversing
			// mid-fade does not jump.
			if (highlightCurve == null)
				origColor = mesh.sharedMaterial.color;
			float initValue = highlightCurve != null ? highlightCurve.V() : 0.0F;
			highlightCurve = new LinearInterpol(initValue, 1.0F, 0.20F);
			highlightCurve.timeWarp = Interpol.SineSlowStartEnd;
			highlighted = true;
		}
	}
	
	/// <summary>
	/// With immediately set, the base color returns at once and the curve is dropped, even if only
	/// a fade-out was still running. Otherwise a fade to 0 starts from the current value, or from 1
	/// when none is running.
	/// </summary>
	public virtual void UnHighlight(bool immediately)
	{
		// lerp to original color
		if (mesh) {
			if (highlighted || (immediately && highlightCurve != null)) {
				if (immediately) {
					SetColor(origColor);
					highlightCurve = null;
				}
				else {
					float initValue = highlightCurve != null ? highlightCurve.V() : 1.0F;
					highlightCurve = new LinearInterpol(initValue, 0.0F, 0.20F);
						highlightCurve.timeWarp = Interpol.SineSlowStartEnd;
				}
				highlighted = false;
			}
		}	
	}
	
	/// <summary>
	/// Writes the color into every material slot of mesh, which must not be null.
	/// </summary>
	public virtual void SetColor(Color color)
	{
		Material[] materials = new Material[mesh.materials.Length];
		for (var i = 0; i < materials.Length; i++) {
			materials[i] = mesh.materials[i];
			materials[i].color = color;
		}
		mesh.materials = materials;
	}
	
	/// <summary>
	/// Also sets the shader's "_SpecColor" property on every slot.
	/// </summary>
	public virtual void SetColor(Color color, Color specular)
	{
		Material[] materials = new Material[mesh.materials.Length];
		for (var i = 0; i < materials.Length; i++) {
			materials[i] = mesh.materials[i];
			materials[i].color = color;
			materials[i].SetColor("_SpecColor", specular);
			
		}
		mesh.materials = materials;
	}
	
	/// <summary>
	/// Reads slot 0 only; black when there is no renderer or the slot is empty.
	/// </summary>
	public virtual Color GetColor() {
		if (mesh == null || mesh.materials.Length <= 0 || mesh.materials[0] == null)
			return Color.black;
		return mesh.materials[0].color;
	}
	
	public virtual Color GetSpecular() {
		if (mesh == null || mesh.materials.Length <= 0 || mesh.materials[0] == null)
			return Color.black;
		return mesh.materials[0].GetColor("_SpecColor");
	}
	
	/// <summary>
	/// -1 means opaque. MakeTransparent stores the level, while RestoreMaterial and SetMaterial
	/// reset it.
	/// </summary>
	int transparencyLevel = -1;
	public virtual bool IsTransparent() {
		return transparencyLevel >= 0;
	}
	
	public virtual void MakeTransparent(int level)
	{
		Debug.Log("MakeTransparent "+level);
		if (mesh) {
			// The current material is saved first, so RestoreMaterial can bring it back.
			origMaterial = mesh.material;
			
			Material[] materials = new Material[mesh.materials.Length];
			for (var i = 0; i < materials.Length; i++) {
				// Level 0 selects transparentMaterial0; any other value selects
				// transparentMaterial1, for every slot.
				if (level == 0)
					materials[i] = StateControl.transparentMaterial0;
				else 
					materials[i] = StateControl.transparentMaterial1;
			}
			mesh.materials = materials;
			transparencyLevel = level;
		}  
	}
	
	/// <summary>
	/// Fills every slot with origMaterial and marks the part opaque.
	/// </summary>
	public virtual void RestoreMaterial()
	{
		if (mesh) {	
			Material[] materials = new Material[mesh.materials.Length];
			for (var i = 0; i < materials.Length; i++)
				materials[i] = origMaterial;
			mesh.materials = materials;
			transparencyLevel = -1;
		}
	}

    public virtual void SetMaterial(Material material)
    {
        SetMaterial(material, true);
    }
	
	/// <summary>
	/// overwriteOriginal makes the material the new base for later restores, tints and
	/// MaterialName; false gives a look that RestoreMaterial undoes.
	/// </summary>
	public virtual void SetMaterial(Material material, bool overwriteOriginal)
	{
		if (mesh) {                      
			var materials = mesh.materials;
			for (int i = 0; i < materials.Length; i++)
				materials[i] = material;
			mesh.materials = materials;
			
			if (overwriteOriginal) {
				origMaterial = material;
				origColor = material.color;
			}
			transparencyLevel = -1;
		}
	}
	
	/// <summary>
	/// Goes through X, Y, Z in turn, re-measuring world bounds each time; an axis over maxSize
	/// subtracts 1 - maxSize/size from all three scale components.
	/// </summary>
	public virtual void DownScalePart(float maxSize) {
		// reduce size of parts based on max size
		
		var size = GetComponent<Collider>().bounds.size;
		var scale = new Vector3(1.0F, 1.0F, 1.0F);
		// Example at scale 1: size.x 4 and maxSize 2 subtract 0.5, so the scale becomes 0.5 and
		// the X size about 2.
		if(size.x > maxSize)
		{
			scale.x = 1-maxSize/size.x;
			transform.localScale -= new Vector3(scale.x, scale.x, scale.x);
		}
		size = GetComponent<Collider>().bounds.size;
		if(size.y > maxSize)
		{
			scale.y = 1-maxSize/size.y;
			transform.localScale -= new Vector3(scale.y, scale.y, scale.y);
		}
		size = GetComponent<Collider>().bounds.size;
		if(size.z > maxSize)
		{
			scale.z = 1-maxSize/size.z;
			transform.localScale -= new Vector3(scale.z, scale.z, scale.z);
		}
	  	transform.localScale.Scale(scale);
	}
	
	public virtual void DownScalePartVolume(float maxVolume)
	{
		var size = GetComponent<Collider>().bounds.size;
		var meshFilter = (MeshFilter)mesh.GetComponent(typeof(MeshFilter));
		// Volume is read as element 1 of the array MeshUtils returns for the mesh at unit scale.
		// The resulting factor replaces localScale outright.
		float volume = MeshUtils.MeshAreaAndVolume(meshFilter.mesh, 1f)[1];
		if (volume > maxVolume)
		{
			// Volume grows with the cube of the scale, so the cube root of maxVolume/volume
			// brings the volume down to maxVolume. For example, 10/20 gives scale about 0.79 and
			// half of the volume.
			float reduce = Mathf.Pow(maxVolume / volume, 1f / 3f);
			transform.localScale = Vector3.one * reduce;
		}
	}
	
	/// <summary>
	/// Linear search; a null array means no joint is symmetric.
	/// </summary>
	public virtual bool IsSymmetricJoint(int joint)
	{
		if (symmetricJointIndex == null)
			return false;
		for (var i = 0; i < symmetricJointIndex.Length; i++)
			if (symmetricJointIndex[i] == joint) 
				return true;
		return false;
	}
	
	public virtual bool IsSymmetricSocket(int socket) {
		if (symmetricSocketIndex == null)
			return false;
		for (var i = 0; i < symmetricSocketIndex.Length; i++)
			if (symmetricSocketIndex[i] == socket) 
				return true;
		return false;
	}
	
	public virtual void AddChild(PartControl child)
	{
		children.Add(child);	
	}

	/// <summary>
	/// Matches by instance ID and removes only the first match; TrimExcess then shrinks the list's
	/// capacity.
	/// </summary>
	public virtual void RemoveChild(PartControl child)
	{
		var id = child.GetInstanceID();
		for (var i = 0; i < children.Count; i++) {
			if (children[i].GetInstanceID() == id) {
				children.RemoveAt(i);
				break;
			}
		}
		children.TrimExcess();
	}

	/// <summary>
	/// Writes both ends of a joint-to-socket link: this part's joint jointIndex gets socketPart,
	/// and socketPart's socket socketIndex gets this part. Separate clears them the same way.
	/// </summary>
	public virtual void AttachJoint(PartControl socketPart, int jointIndex, int socketIndex)
	{
		// remove existing connector part
		if (jointConnections[jointIndex] != null && jointConnections[jointIndex].tag == "EmptyJoint") {
			Destroy(jointConnections[jointIndex].gameObject);
			jointConnections[jointIndex] = null;
		}
		
		// attach to joint
		jointConnections[jointIndex] = socketPart;
		// initialJointRotations is only written when it has entries.
		if (initialJointRotations.Length > 0)
			initialJointRotations[jointIndex] = socketPart.transform.rotation;
		socketPart.socketConnections[socketIndex] = this;
	}
	
	public virtual void SetParent(PartControl partControl)
	{
		SetParent(partControl, -1);
	}
	
	/// <summary>
	/// Sets tree links only and does not leave a previous parent's children list; Grab and Separate
	/// do that before any new parent is set.
	/// </summary>
	public virtual void SetParent(PartControl partControl, int jointIndex) {
		// attach in tree structure
		parentPart = partControl;
        parentJointIndex = jointIndex;
		parentPart.AddChild(this);
	}

	public virtual void Align(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around )
	{
		Align(to, toUp, along, alongUp, around, false);
	}
	
	
	/// <summary>
	/// Applies the rotation from GetAlignRotation to the subtree and drops the returned value.
	/// </summary>
	public virtual void Align(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around, bool smooth ) {
		// align from along to to vector and toUp to alongUp vector, snap and smooth rotation
		GetAlignRotation(to, toUp, along, alongUp, around, true, smooth);
	}
	
	
	public virtual Quaternion GetAlignRotation(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around)
	{
		return GetAlignRotation(to, toUp, along, alongUp, around, false, false);
	}
	
	/// <summary>
	/// Two steps: FromToRotation turns along onto to, and then the carried up vector turns onto
	/// toUp about their cross product. Example: along = up and to = right gives 90 degrees about
	/// -Z.
	/// </summary>
	public virtual Quaternion GetAlignRotation(Vector3 to, Vector3 toUp, Vector3 along, Vector3 alongUp, Vector3 around, bool applyRotation, bool smooth) {
	
		// The first step is skipped when along and to are already about parallel.
		var rotation = Quaternion.identity;
		
		// rotate up to target
		if (!Mathf.Approximately(Vector3.Angle(along, to), 0.0F))
        	rotation = Quaternion.FromToRotation(along, to);
		alongUp = rotation * alongUp;
		
		// rotate to closest axis
		var angle = Vector3.Angle(alongUp, toUp);
		// When the up vectors are parallel or opposite, the cross product is zero, so `to` is used
		// as the axis and a 180 degree flip spins about the connection direction.
		var orientation = to;
		if (angle != 0 && angle != 180.0F)
        	orientation = Vector3.Cross(alongUp, toUp);
		var upRot = Quaternion.AngleAxis(angle, orientation);
		rotation = upRot * rotation; // local rot
		
		// The rotation is a world-space delta; when it is applied, the subtree turns around
		// `around`.
		if (applyRotation) {
			// apply rotation
			float rotationAngle;	
			Vector3 rotationAxis;
			rotation.ToAngleAxis(out rotationAngle, out rotationAxis);
			RotateWithChildrenAround(around, rotationAngle, rotationAxis, smooth, desiredPosition);
		}
		return rotation;
	}

	/// <summary>
	/// Sets this part's mirrored flag to parent.mirrored XOR isSymmetric, calling Mirror only when
	/// the flag must change.
	/// </summary>
	public virtual void OrientPart(PartControl parentPart, int jointIndex, int socketIndex) {
		
		// A valid joint index decides symmetry first; only without one is the socket index
		// checked.
		bool isSymmetric = false;
		if (jointIndex != -1 && parentPart.IsSymmetricJoint(jointIndex))
			isSymmetric = true;
		else if (socketIndex != -1 && parentPart.IsSymmetricSocket(socketIndex))
			isSymmetric = true;
		
		if (parentPart.mirrored) { // parent mirrored
			if (!mirrored && !isSymmetric) { 
				Mirror(true);
			} else if (mirrored) {
				if (isSymmetric)
					Mirror(false);
			}
		} else { // parent not mirrored
			if (!mirrored && isSymmetric != false) {
				Mirror(true);
			} else if (mirrored && !isSymmetric) {
				Mirror(false);
			}
		}
	}
	
	/// <summary>
	/// Only a symmetric part whose state changes reflects its directions, yet every child gets the
	/// same flag and decides for itself.
	/// </summary>
	public virtual void Mirror(bool mirror) {
		if (symmetric && mirror != mirrored)
			MirrorDirections();
		for (var i = 0; i < children.Count; i++)
			children[i].Mirror(mirror);
		mirrored = mirror;
	}
	
	/// <summary>
	/// Reflecting across the X normal negates the x component, so (1, 0, 1) becomes (-1, 0, 1). The
	/// Up arrays stay as they are.
	/// </summary>
	public virtual void MirrorDirections() {
		for (var i = 0; i < jointDirections.Length; i++)
			jointDirections[i] = Vector3.Reflect(jointDirections[i],-Vector3.right);
		for (var i = 0; i < socketDirections.Length; i++)
			socketDirections[i] = Vector3.Reflect(socketDirections[i],-Vector3.right);
	}
	
	public virtual void RemoveFromControl() {
		botControl.RemovePart(this);		
	}
	
	/// <summary>
	/// touchOffset is the XY gap between the ray's hit on the part-depth plane and the part's
	/// position. On a miss the old offset stays.
	/// </summary>
	public virtual void SetTouchOffset(Vector2 position) {
		objectPlane.distance = transform.position.z;
		
		screenRay = StateControl.editorCamera.ScreenPointToRay(position);		
		if (!objectPlane.Raycast(screenRay, out screenRayDist)) {
			Debug.Log("screen ray not intersecting with object plane "+objectPlane.distance+" "+objectPlane.normal);
		}
		else {
			touchOffset = (Vector2)(screenRay.GetPoint(screenRayDist) - transform.position);
		}
	}
	
	public virtual void Detach(Vector2 position) {
		// Any active pose is ended before the part is grabbed.
		poser.DeactivatePose(false, false, true);
		
		var childCount = 0;
		var childEnumerator = transform.GetEnumerator();
		while (childEnumerator.MoveNext()) {
			var child = childEnumerator.Current as Transform;
			childCount++;
		}
		
		Grab(position);
		
		Vector3 worldJointDirection;
		if (parentPart != null)
			worldJointDirection = (transform.position - parentPart.transform.position).normalized;
		else
			worldJointDirection = -Vector3.up;
		
		lastConnectedPart = parentPart;
		if( worldJointDirection != Vector3.zero)
			MoveWithChildren(Vector3.zero, false);
		
		// rotate back
		justDetached = true;
		// detaching keeps Move from setting stickiness until Update finishes the turn back toward
		// detachOrientation.
		detaching = true;
		detachOrientation = transform.rotation;
	}
	

	
	/// <summary>
	/// Unless the part is dead, every Grab cancels hovering, halves the collider through UnGround
	/// and takes the part out of the bot's attached structure.
	/// </summary>
	public virtual void Grab( Vector2 position ) {
		if (deadPart)
			return;
		if (hovering == true) {
			SetHovering(false);
			UnHighlight(true);
		}
		
		// grab
		grabbed = true;
		
		UnGround();
		grabPosition = transform.position;
		// The offset is measured from a screen point 0.6 cm below and 0.3 cm right of the part, so
		// later moves keep the part that far above and left of the finger.
		SetTouchOffset((Vector2)StateControl.editorCamera.WorldToScreenPoint(transform.position) + (-Vector2.up*Util.CmToPixels(0.6F))+ (Vector2.right*Util.CmToPixels(0.3F)));
		desiredPosition = transform.position;
		
		// An already-floating part is shown again with its subtree, then cut from any parent, or
		// brought to the finger when it did not come from the drawer.
		if (floating) {
			// grabbing mid-air
			
			// show parts
			ShowWithChildren();
				
			if (parentPart != null) {
				Separate();
				parentPart = null;
			} else if (!justPulledFromDrawer) {
				// move disembodied part
				if (!botControl.isEmpty) {
					// Plane depth is the bot's center when the bot has parts, else the bot's own
					// position.
					objectPlane.distance = botControl.GetCenter().z;
				} else {
					objectPlane.distance = botControl.transform.position.z;
				}
				// This ray is offset 0.6 cm up and 0.3 cm left of the touch, the mirror of the
				// offset above.
				screenRay = StateControl.editorCamera.ScreenPointToRay(position + Vector2.up*Util.CmToPixels(0.6F) + -Vector2.right*Util.CmToPixels(0.3F));		
				if (!objectPlane.Raycast(screenRay, out screenRayDist)) {
					Debug.Log("screen ray not intersecting with object plane");
				}
				else {
					// touchOffset spans the offset ray's hit to the touch hit on the same plane;
					// the part then jumps to the touch point at once.
					var nowPos = screenRay.GetPoint(screenRayDist);
					var touchPos = Util.GetPointInPlane(objectPlane, position); 
					touchOffset = (Vector2)(touchPos - nowPos); // 2D screen offset
					
					// desired positions were set to object plane, don't set in real space!
					MoveWithChildren(touchPos - desiredPosition, false);
				}
			}
		}
		
		// break connections to object and objects in tree
		else if (parentPart != null) {	
			Separate();
			parentPart = null;
			Float();
		} else if (!floating && !inDrawer) {
			// A grounded root that is not in the drawer becomes a floating root, and the bot's
			// root slot is emptied.
			Float();
			isRoot = true;
			botControl.EmptyRoot();
		}

		// Each grab starts empty swipe samples.
		deltaSamples = new System.Collections.Generic.List<Vector2>();
		timeSamples = new System.Collections.Generic.List<float>();
		
		// The part and its subtree go onto the bot's grabbed list.
		RemoveFromFloatingList();
	}
	
	/// <summary>
	/// The sign of the gap between the drag direction and the finger-to-part direction picks the
	/// turn direction; the amount is half the drag length, in degrees.
	/// </summary>
	public virtual void RotateGrab(Vector2 position, Vector2 deltaPosition) {
		if (deadPart)
			return;
		var controlVec = deltaPosition;
		Vector2 partVec = new Vector2();
		partVec = (Vector2)StateControl.editorCamera.WorldToScreenPoint(transform.position) - position;
		
		var tanControl = Mathf.Atan2(controlVec.y,controlVec.x);
		var tanPart = Mathf.Atan2(partVec.y,partVec.x);
		float angle = tanPart - tanControl;
		if (angle > Mathf.PI)
			angle = -angle+Mathf.PI/2;
		else if (angle < -Mathf.PI)
			angle = -angle-Mathf.PI/2;
				
		// make sure that the angle is rotated the correct direction, based on orientation of parts
		float mag = controlVec.magnitude;
		if(angle < 0)
			mag *= -1;
		
		// Example: a 10 pixel drag turns 5 degrees about Z around the part's position, with
		// desiredPosition following.
		RotateWithChildrenAround(transform.position, mag*0.5F, Vector3.forward, true, desiredPosition); // snap
		rotatingGrabbed = true;
	}
	
	public virtual void StopRotateGrab() {
		rotatingGrabbed = false;
	}
	
	/// <summary>
	/// Two passes over on-screen distances. First, this part's free non-slot joints against open
	/// sockets not reserved for pins; then its free sockets against open joints of matching pin
	/// type. The nearest stored candidate must be shorter than the line cap, and count tallies
	/// every visible pairing within that cap.
	/// </summary>
	public virtual int SearchConnections(bool onlyCount, bool fromIdentity) {	
		float connectorLineThreshold = 0.2F; // hand-tuned -- actual connector between each is 0.022F
		// In pixels: at 1920 wide the cap is about 115.
		float connectorLineMaxLength = this.connectorLineMaxLength * Screen.width; // in pixels
		float closest = connectorLineMaxLength;
		float screenDistance;
		int count = 0;
		var disconnectThresh = -Mathf.Sqrt(2)/2;
		
		Vector3 jointPosition;
		Vector3 jointNormal;
		Vector3 socketNormal;
		Vector3 socketPosition;
		Vector3 screenJointPosition;
		Vector3 screenSocketPosition;
		Vector3 objectScreenPosition;
		Plane screenPlane;
		var hitObj = new RaycastHit();
		
		// The bot's lists are fetched on every call but stored only when onlyCount is false, so
		// the stored lists match the indices picked.
		var openJoints = botControl.GetOpenJoints();
		var openSockets = botControl.GetOpenSockets();
		
		if (!onlyCount) {
			this.openJoints = openJoints;
			this.openSockets = openSockets;
		}
		
		var oldRotation = default(Quaternion);
		// With fromIdentity the search runs as if the part had no rotation, and the rotation is
		// put back before returning.
		if (fromIdentity) {
			oldRotation = transform.rotation;
			transform.rotation = Quaternion.identity;
		}

		for (int i = 0; i < jointConnections.Length; i++) {
			if (Array.IndexOf(slotJoints, i) != -1) // opening for a pin
				continue;
			// Joints holding an EmptyJoint placeholder still count as free.
			if (jointConnections[i] != null && jointConnections[i].tag != "EmptyJoint")
				continue;
			jointPosition = transform.TransformPoint(jointPositions[i]);
			screenPlane = new Plane(-Vector3.forward, Vector3.zero);
			objectScreenPosition = StateControl.editorCamera.WorldToScreenPoint(jointPosition);
			
			// The target point used is 0.2 units from the socket toward this joint, so the
			// distance is measured to the near end of the connector.
			for (int j = 0; j < openSockets.Count; j++) {
				if (Array.IndexOf(openSockets[j].part.pinSockets, openSockets[j].index) != -1) // openining reserved for a pin
					continue;
				socketPosition = openSockets[j].part.sockets[openSockets[j].index].position;
				var dir = socketPosition - StateControl.editorCamera.transform.position;
								
				bool traceClear = false;
				// The part goes on the "Ignore" layer so its own colliders cannot block the ray,
				// then back to "Default", whatever layer it had before.
				Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Ignore"));
				if (!Physics.Raycast(StateControl.editorCamera.transform.position, dir, out hitObj, dir.magnitude, ~(1 << LayerMask.NameToLayer("Ignore")))) {
					traceClear = true;
					Debug.DrawLine(StateControl.editorCamera.transform.position, socketPosition, Color.blue);
				} else if (Vector3.Distance(socketPosition, hitObj.point) <= socketRadius) {
					// The target sits on its own part's surface, so a hit within socketRadius of
					// it still counts as clear.
					traceClear = true;	
					Debug.DrawLine(StateControl.editorCamera.transform.position, hitObj.point, Color.blue);
				} else {
					Debug.DrawLine(StateControl.editorCamera.transform.position, hitObj.point, Color.red);
				}
				Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));
				
				socketNormal = openSockets[j].part.transform.TransformDirection(
					openSockets[j].part.socketDirections[openSockets[j].index]);
				
				// Sockets on this part and hidden targets are skipped.
				if (openSockets[j].part.gameObject == gameObject || !traceClear) {
					continue;
				}
				
				// screen position from socket and connected joint normal
				screenJointPosition = StateControl.editorCamera.WorldToScreenPoint(socketPosition + (jointPosition - socketPosition).normalized * connectorLineThreshold);
					
				// distance between the part's joint and the candidate connection part's socket
				screenDistance = Vector2.Distance( objectScreenPosition, screenJointPosition);
				
				// Only a strictly shorter distance replaces the candidate, and closest carries
				// into the second pass, so a socket pairing can replace a joint pairing.
				if (!(screenDistance>=closest)) {
					if(!onlyCount) {
						closestJoint = i;
						connectedSocketIndex = j; // note!  not actual index if array has empty sockets, index points to object in 'openSockets' list
						connectedJointIndex = -1;
						closest = screenDistance;
						closestSocket = -1;
					}
				}
				if (!(screenDistance>connectorLineMaxLength))
					count++;
			}
		}
		// Sockets that already hold a part are skipped.
		for (int i = 0; i < sockets.Length; i++) {
			if (socketConnections[i] != null)
				continue;
			socketPosition = sockets[i].position;
			screenPlane = new Plane(-Vector3.forward, Vector3.zero);
        	objectScreenPosition = StateControl.editorCamera.WorldToScreenPoint(socketPosition);
			// A pin socket accepts only slot joints, and a normal socket accepts only non-slot
			// joints.
			bool isPinSocket = Array.IndexOf(pinSockets, i) != -1;
			
			for (int j = 0; j < openJoints.Count; j++) {
				if (isPinSocket && Array.IndexOf(openJoints[j].part.slotJoints, openJoints[j].index) == -1) // pin socket only accepts pin opening
					continue;
				if (!isPinSocket && Array.IndexOf(openJoints[j].part.slotJoints, openJoints[j].index) != -1) // non-pin socket does not accept pin opening
					continue;
				jointPosition = openJoints[j].part.transform.TransformPoint(openJoints[j].part.jointPositions[openJoints[j].index]);
				if (Array.IndexOf(openJoints[j].part.insetJoints, openJoints[j].index) != -1) // joint is an inset socket, move forward to check
					jointPosition += openJoints[j].part.transform.TransformDirection(openJoints[j].part.jointDirections[openJoints[j].index]).normalized * socketRadius*0.5F;
				var dir = jointPosition - StateControl.editorCamera.transform.position;
				
				bool traceClear = false;
				Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Ignore"));
				if (!Physics.Raycast(StateControl.editorCamera.transform.position, dir, out hitObj, dir.magnitude, ~(1 << LayerMask.NameToLayer("Ignore")))) {
					Debug.DrawLine(StateControl.editorCamera.transform.position, jointPosition, Color.blue);
					traceClear = true;
				} else if (Vector3.Distance(jointPosition, hitObj.point) <= socketRadius) {
					Debug.DrawLine(StateControl.editorCamera.transform.position, hitObj.point, Color.blue);
					traceClear = true;
				}
				else {
					Debug.DrawLine(StateControl.editorCamera.transform.position, jointPosition, Color.red);
				}
				Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));
				
				jointNormal = openJoints[j].part.transform.TransformDirection(
					openJoints[j].part.jointDirections[openJoints[j].index]);
				
				if (openJoints[j].part.gameObject == gameObject || !traceClear) {
					continue;
				}
				
				// screen position from closest socket and joint normal
				screenSocketPosition = StateControl.editorCamera.WorldToScreenPoint(jointPosition);
				screenDistance = Vector2.Distance( objectScreenPosition, screenSocketPosition + (socketPosition-jointPosition).normalized * connectorLineThreshold);
					
				if (closest < 0 || !(screenDistance >= closest)) {
					if (!onlyCount) {
						closestSocket = i;
						connectedJointIndex = j;
						connectedSocketIndex = -1;
						closest = screenDistance;
						closestJoint = -1;
					}
				}
				if (!(screenDistance>connectorLineMaxLength))
					count++;
			}
		}

		// The rotation saved under fromIdentity is put back here.
		if (fromIdentity)
			transform.rotation = oldRotation;
		
		return (count);
	}
	
	/// <summary>
	/// Runs the full search to set the candidate fields and returns 0 regardless of how many were
	/// found.
	/// </summary>
	public virtual int SearchConnections() {
		SearchConnections(false, false);
		return 0;
	}
	
	/// <summary>
	/// Candidates are active blueprint parts in the bot with the same object name as this part. The
	/// XY distance to each is measured, and the nearest under 1 unit becomes connectedPart.
	/// </summary>
	public virtual int SearchBlueprintConnections() {
		// purpose-built joint and socket search for connecting to blueprint during construction mode
		// cache connection type (joint or socket), search results, and connected part
		int count = 0; // returns the number of connections within the line connector max length
		closestSocket = -1;
		closestJoint = -1;
		
		connectedSocketIndex = -1; // note!  not actual index if array has empty sockets, index points to object in 'openSockets' list
		connectedJointIndex  = -1;
		float closest = 1.0F;
		
		connectedToBlueprint = false;
		foreach (PartControl cand in botControl.parts) {
			if (!cand.blueprint)
				continue;
			if (cand.gameObject.name != gameObject.name)
				continue;
			if (!cand.gameObject.activeInHierarchy)
				continue;
			
			// Assigning to a Vector2 drops z, so depth is ignored.
			Vector2 pos = transform.position - cand.transform.position;
			var distance = pos.magnitude;
			
			if (!(distance >= closest)) {
				connectedPart = cand;
				connectedToBlueprint = true;
				closest = distance;
			}
			// The returned count tallies matching placeholders within 1 unit.
			if (!(distance >= 1))
				count++;
		}
		return count;
	}

	/// <summary>
	/// Each drag frame: check whether the held candidate should be released, find a new one if none
	/// is held, draw the connector and set rotation targets, then move the part smoothly under the
	/// finger.
	/// </summary>
	public virtual void Move(Vector2 position, Vector2 deltaPosition) {
		// Dead parts, placeholders and parts not grabbed are ignored.
		if (!grabbed || deadPart || blueprint)
			return;
		
		// place line connections under object as it aligns
		if (connectedPart != null) {
			// connectedPos is the connector end on the target and closestPos the end on this part;
			// their on-screen distance drives the stickiness rules.
			Vector3 connectedPos = new Vector3();
			
			// from connected part/joint
			if (connectedToBlueprint) {
				connectedPos = connectedPart.transform.position;
			} else if (connectedJointIndex != -1) {
				connectedPos = openJoints[connectedJointIndex].part.transform.TransformPoint(
					openJoints[connectedJointIndex].part.jointPositions[openJoints[connectedJointIndex].index]);
			} else {
				connectedPos = openSockets[connectedSocketIndex].part.sockets[openSockets[connectedSocketIndex].index].position;
			}
			
			// from closest part/joint
			Vector3 closestPos = new Vector3();
			if (connectedToBlueprint) {
				closestPos = transform.position; // should be safe even when transform is close to blueprint
			} else if (closestSocket != -1) {
				closestPos = sockets[closestSocket].position;
			} else {
				closestPos = transform.TransformPoint(jointPositions[closestJoint]);
			}
			
			var connectedScreenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(connectedPos);
			var closestScreenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(closestPos);
			var screenDistance = Vector2.Distance(connectedScreenPos, closestScreenPos);

			// The first time Update is auto-turning, stickiness becomes the screen gap from the
			// target to where this part's point will land once desiredRotation is reached.
			if (aligning && !detaching && stickiness == 0) { // some part of auto alignment
				// apply rotation to see where the part ends up 
				// not possible with parent part only aligns...
				var deltaRot = desiredRotation*Quaternion.Inverse(transform.rotation);
				var relativePosition = Util.RotateVectorAroundPoint(closestPos, transform.position, deltaRot);
				
				var screenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(relativePosition);
				stickiness = Vector2.Distance(connectedScreenPos, screenPos);
			} else if (!aligning && screenDistance <= stickiness) {
				// if moving closer, reset stickiness
				if(!(screenDistance >= lastScreenDistance))
					stickiness = screenDistance;
			} else if (screenDistance > stickiness) { 
				// Past stickiness, the candidate is tested; the lines below work out whether it
				// should be kept.
				var radDistance = 2 * Vector2.Distance((Vector2)StateControl.editorCamera.WorldToScreenPoint(transform.position), closestScreenPos);
				
				// predict where the part will be after the stickiness is broken
				var inverseRot = Quaternion.Inverse(transform.rotation);
				var relPos = Util.RotateVectorAroundPoint(closestPos, transform.position, inverseRot);
				var screenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(relPos);
				
				// The part is turned so its point aims at the target, the other candidates in
				// range are counted without changing any fields, and the turn is undone.
				var closestPosition = closestPos - transform.position;
				var connectedPosition = connectedPos - transform.position;
				var deltaRot = Quaternion.FromToRotation(closestPosition, connectedPosition);
				transform.rotation = deltaRot*transform.rotation;
				var newConnectionNeeded = SearchConnections(true, false);
				transform.rotation = Quaternion.Inverse(deltaRot)*transform.rotation;

				// Predicted landing point: the target direction from the part's center at the
				// current center-to-point distance.
				var finalDistance = Vector3.Distance(transform.position, closestPos);
				var finalPosition = transform.position+connectedPosition.normalized * finalDistance;
				var finalScreenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(finalPosition);
				
				// The candidate is dropped when the predicted gap exceeds the line cap or more
				// than one candidate is in range; stickiness then resets.
				if (Vector2.Distance(connectedScreenPos, finalScreenPos) > connectorLineMaxLength * Screen.width
					|| newConnectionNeeded > 1) {
					
					connectedPart = null;
					closestSocket = -1;
					closestJoint = -1;
					connectedSocketIndex = -1; // note!  not actual index if array has empty sockets, index points to object in 'openSockets' list
					connectedJointIndex  = -1;
					lastConnectedPart = null;
					stickiness = 0;
				}
			}
			// Saved for the next frame's closing-in test.
			lastScreenDistance = screenDistance;
		} 
		
		// not disembodied part
		if (!inDrawer && !botControl.isEmpty) {
			int newConnectionNeeded = 0;
			// look for new position connection
			if (connectedPart == null) {
				// The editor searches joints and sockets; construction mode searches blueprint
				// placeholders.
				if (StateControl.mode == Modes.EDITOR)
					newConnectionNeeded = SearchConnections();
				else if (StateControl.mode == Modes.CONSTRUCTION)
					newConnectionNeeded = SearchBlueprintConnections();
			}
			
			// draw link indicator
			if (connectedToBlueprint) {
				// Blueprint match: the line runs part to placeholder, the mirror state and
				// rotation target copy the placeholder, and the part moves to the placeholder's
				// depth while following the finger on that plane.
				if(!connectorLine)
					connectorLine = gameObject.AddComponent<LightningRenderer>();
				connectorLine.SetPosition(0, transform.position);
				connectorLine.SetPosition(1, connectedPart.transform.position);
				
				Mirror(connectedPart.mirrored); // mirror in case of symmetric parts in weird configuration
				// Rotation is copied at once only for a part with no children; otherwise Update
				// turns it toward desiredRotation.
				if (children.Count == 0)
					transform.rotation = connectedPart.transform.rotation; // align orientation if no child parts
				desiredRotation = connectedPart.transform.rotation;
				desiredPosition = transform.position;
				MoveWithChildren(new Vector3(0,0,connectedPart.transform.position.z - transform.position.z), false); // move in Z for parallax based movement - weird hack!
				
				objectPlane.distance = desiredPosition.z;
				
				screenRay = StateControl.editorCamera.ScreenPointToRay(position);
				if (!objectPlane.Raycast(screenRay, out screenRayDist)) {
					Debug.Log("screen ray not intersecting with object plane");
				}
				else {
					MoveWithChildrenToTarget(screenRay.GetPoint(screenRayDist) - (Vector3)touchOffset, false);
				}

			} else if (closestSocket != -1 || closestJoint != -1) {
				// A joint or socket candidate: the target's world end point and directions come
				// from the stored open lists.
				if(!connectorLine)
					connectorLine = gameObject.AddComponent<LightningRenderer>();
				var z = 0.0F;
				var connectedZ = 0.0F;
				var connectedToPosition = Vector3.zero;
				var connectedToUp = Vector3.zero;
				var closestPosition = Vector3.zero;
				var closestUp = Vector3.zero;
				// A socket target's direction is negated, so this part's joint is asked to point
				// into it.
				if (connectedSocketIndex != -1) {
					connectedPart = openSockets[connectedSocketIndex].part;
					connectedSocket = connectedPart.sockets[openSockets[connectedSocketIndex].index];
					connectorLine.SetPosition(1, connectedSocket.position);
					z = connectedSocket.position.z;
					connectedZ = connectedSocket.position.z;
					connectedToPosition = (float)-1 * connectedPart.transform.TransformDirection(
						connectedPart.socketDirections[openSockets[connectedSocketIndex].index]);
					
					connectedToUp = connectedPart.transform.TransformDirection(
						connectedPart.socketDirectionsUp[openSockets[connectedSocketIndex].index]);
				} else if (connectedJointIndex != -1) {
					connectedPart = openJoints[connectedJointIndex].part;
					connectedSocket = null;
					connectorLine.SetPosition(1, connectedPart.transform.TransformPoint(
						connectedPart.jointPositions[openJoints[connectedJointIndex].index]));
					z = connectedPart.transform.TransformPoint(
						connectedPart.jointPositions[openJoints[connectedJointIndex].index]).z;
					connectedZ = connectedPart.transform.TransformPoint(
						connectedPart.jointPositions[openJoints[connectedJointIndex].index]).z;
					
					connectedToPosition = connectedPart.transform.TransformDirection(
						connectedPart.jointDirections[openJoints[connectedJointIndex].index]);

					connectedToUp = connectedPart.transform.TransformDirection(
						connectedPart.jointDirectionsUp[openJoints[connectedJointIndex].index]);
				} else {
					Debug.Log("Connect error");
				}
					
				// This part's end point. In a valid pairing its direction is signed so that after
				// alignment it points against the target: socket directions are negated against
				// joints, and joint directions kept against sockets.
				if (closestSocket != -1) {
					connectorLine.SetPosition(0, sockets[closestSocket].position);
					z -= sockets[closestSocket].position.z;
					if (connectedSocketIndex != -1) {
						closestUp = transform.TransformDirection( socketDirectionsUp[closestSocket] );
						closestPosition = transform.TransformDirection(socketDirections[closestSocket]);
					} else {
						closestUp = transform.TransformDirection( socketDirectionsUp[closestSocket] );	
						closestPosition = -transform.TransformDirection(socketDirections[closestSocket]);
					}
				} else {
					connectorLine.SetPosition(0, transform.TransformPoint(jointPositions[closestJoint]));
					z -= transform.TransformPoint(jointPositions[closestJoint]).z;
					if (connectedJointIndex != -1) {
						closestUp = transform.TransformDirection(jointDirectionsUp[closestJoint] );
						closestPosition = -transform.TransformDirection(
							jointDirections[closestJoint]);
					} else {
						closestUp = transform.TransformDirection(jointDirectionsUp[closestJoint]);
						closestPosition = transform.TransformDirection(
							jointDirections[closestJoint]);
					}
				}
				
				// Going back to the part it was just detached from keeps the orientation held at
				// detach time.
				if (justDetached && connectedPart == lastConnectedPart) {
					desiredRotation = detachOrientation;
				} else {
					// desiredRotation is the current rotation combined with the alignment delta;
					// Update eases toward it.
					var rotation = GetAlignRotation(connectedToPosition, connectedToUp, closestPosition, closestUp,
						transform.position);
					desiredRotation = transform.rotation*rotation;
				}
				
				// The finger is projected at the target's depth, and the move is smooth, so Update
				// eases the part.
				objectPlane.distance = connectedZ;
				MoveWithChildrenToTarget(Util.GetPointInPlane(objectPlane, position) - (Vector3)touchOffset, true);
				
			} else {
				// No candidate: the line and the target are cleared.
				Destroy(connectorLine);
				connectorLine = null;
				connectedPart = null;
				connectedSocket = null;
			}
		}
		// disembodied part
		else if (!inDrawer && botControl.isEmpty) {	
		    // Bot with no parts: the empty root is compared at the part's depth.
		    var emptyRootPosition = botControl.emptyRootObject.transform.position;
			emptyRootPosition.z = transform.position.z;
		    
			// measure relative to part position
			var worldPartPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(transform.position);
			var worldEmptyRootPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint(emptyRootPosition);
			// Within a quarter of screen width of the empty root, a line is drawn. The static flag
			// lets only one part claim the root at a time, and moving out of range releases it.
			if (Vector2.Distance(worldPartPos, worldEmptyRootPos) <= emptyRootLineMaxLength * Screen.width) {
				if (!connectedToRoot && !StateControl.partConnectedToRoot) {
					connectedToRoot = true;
					StateControl.partConnectedToRoot = true;
				}
				if (connectedToRoot) {
					if(!connectorLine)
						connectorLine = gameObject.AddComponent<LightningRenderer>();
					connectorLine.SetPosition(0, transform.position);
					connectorLine.SetPosition(1, botControl.emptyRootObject.transform.position);
				} 
			} else if (connectedToRoot) {
				Destroy(connectorLine);
				connectorLine = null;
				connectedToRoot = false;
				StateControl.partConnectedToRoot = false;
			}
		}
		
		// move object position last in case connection line updates relative position
		if(!inDrawer) {
			// The final smooth move follows the raw touch on a plane at desiredPosition's depth,
			// minus touchOffset.
			objectPlane.distance = desiredPosition.z;
			screenRay = StateControl.editorCamera.ScreenPointToRay(position);
			if (!objectPlane.Raycast(screenRay, out screenRayDist)) {
				Debug.Log("screen ray not intersecting with object plane");
			}
			else {
				MoveWithChildrenToTarget(screenRay.GetPoint(screenRayDist) - (Vector3)touchOffset, true);

				// Drag deltas are sampled only when the ray hits the plane.
				SampleDelta(deltaPosition);
			}
		}
    }
	
	/// <summary>
	/// Fixed window: while filling, samples are added; once full, entries shift left and the newest
	/// goes last, so with size 2, [a, b] plus c becomes [b, c].
	/// </summary>
	public virtual void SampleDelta(Vector2 deltaPosition) {
		if (deltaSamples.Count < deltaSampleSize) {
			deltaSamples.Add(deltaPosition);
			timeSamples.Add(Time.time);
		
		} else {
			for (var i = 0; i < deltaSamples.Count - 1; i++) {
				deltaSamples[i] = deltaSamples[i+1];
				timeSamples[i] = timeSamples[i+1];
			}
			deltaSamples[deltaSamples.Count-1] = deltaPosition;
			timeSamples[timeSamples.Count-1] = Time.time;
		}
	}
	
	/// <summary>
	/// Smooth moves shift only desiredPosition and leave the motion to Update. Immediate moves
	/// shift the transform and sync desiredPosition and the Poser's IK target. Each non-null child
	/// gets the same delta and mode.
	/// </summary>
	public virtual void MoveWithChildren(Vector3 deltaPosition, bool smooth)	{
		if (smooth)
			desiredPosition += deltaPosition;
		else {
			transform.position = transform.position + deltaPosition;
			desiredPosition = transform.position;
			poser.ikPosition = transform.position;
		}

		for (var i = 0; i < children.Count; i++)
			if (children[i] != null)
				children[i].MoveWithChildren(deltaPosition, smooth);
    }
	
	public virtual void MoveWithChildrenToTarget(Vector3 target) {
		MoveWithChildrenToTarget(target, false);
	}	
	
	/// <summary>
	/// Smooth deltas are measured from desiredPosition, so repeated calls in one frame do not
	/// stack; immediate ones from the real position.
	/// </summary>
	public virtual void MoveWithChildrenToTarget(Vector3 target, bool smooth) {
		Vector3 delta = new Vector3();
		if (smooth) 
			delta = target - desiredPosition;
		else 
			delta = target - transform.position;
		
		MoveWithChildren(delta, smooth);
	}
	
	
	/// <summary>
	/// Turns an absolute target rotation into a delta and applies it immediately to the subtree
	/// around point.
	/// </summary>
	public virtual void RotateWithChildrenToTarget(Vector3 point, Quaternion rotation) {
		var relRot = rotation*Quaternion.Inverse(transform.rotation);
		float rotationAngle;	
		Vector3 rotationAxis;
		relRot.ToAngleAxis(out rotationAngle, out rotationAxis);
		RotateWithChildrenAround(point, rotationAngle, rotationAxis);
	}
	
	public virtual void RotateWithChildrenAround(Vector3 point, Quaternion rotation) {
		float rotationAngle;	
		Vector3 rotationAxis;
		rotation.ToAngleAxis(out rotationAngle, out rotationAxis);
		RotateWithChildrenAround(point, rotationAngle, rotationAxis);
	}
	
	public virtual void RotateWithChildrenAround(Vector3 point, float angle, Vector3 axis) {
		RotateWithChildrenAround(point, angle, axis, false, Vector3.zero);
	}
	
	/// <summary>
	/// Both branches rotate the transform at once. smooth only changes desiredPosition: rotated
	/// around `desired` to keep a pending target's offset, or else reset to the new position.
	/// </summary>
	public virtual void RotateWithChildrenAround(Vector3 point, float angle, Vector3 axis, bool smooth, Vector3 desired) {
		if (smooth) {
			transform.RotateAround(point, axis, angle);
			desiredPosition = Util.RotateVectorAroundPoint(desiredPosition, desired, angle, axis);
		} else {
			transform.RotateAround(point, axis, angle);
			desiredPosition = transform.position;
		}
		// Children get the same pivot, angle and axis, so the subtree turns as one rigid body.
		for (var i = 0; i < children.Count; i++)
			if (children[i] != null)
				children[i].RotateWithChildrenAround(point, angle, axis, smooth, desired);
	}
	
	public virtual void RotateWithChildrenToTarget(Quaternion target) {
		var relRot = target*Quaternion.Inverse(transform.rotation);
		float rotationAngle;	
		Vector3 rotationAxis;
		relRot.ToAngleAxis(out rotationAngle, out rotationAxis);
		RotateWithChildrenAround(transform.position, rotationAngle, rotationAxis);
	}
	
	public virtual void RotateWithChildren(Quaternion rotation) {
		RotateWithChildren(rotation, transform.position);
	}
	
	/// <summary>
	/// Turns the subtree around `around` without touching desiredPosition.
	/// </summary>
	public virtual void RotateWithChildren(Quaternion rotation, Vector3 around) {
		transform.rotation = rotation*transform.rotation;
		transform.position = Util.RotateVectorAroundPoint(transform.position, around, rotation);
		
		for (var i = 0; i < children.Count; i++)
			if (children[i] != null)
				children[i].RotateWithChildren(rotation, around);
    }

	/// <summary>
	/// Turns this subtree, the grid cube and every floating part around the same point and axis, so
	/// the scene stays consistent.
	/// </summary>
	public virtual void CameraOrbit(float angle, Vector3 around)
	{
		// rotate object around round point by angle in view space
		RotateWithChildrenAround(around, angle, orbitNormal);	
		StateControl.gridCube.transform.RotateAround(around, orbitNormal, angle);
		botControl.RotateFloatingAround(around, orbitNormal, angle);
	}
	
	public virtual void CameraTilt(float angle, Vector3 around)
	{
		// orbitNormal is tilted too, so later orbits spin about the tilted up axis.
		orbitNormal = Util.RotateVectorAroundPoint(orbitNormal, Vector3.zero, angle, Vector3.right);
		RotateWithChildrenAround(around, angle, Vector3.right);	
		StateControl.gridCube.transform.RotateAround(around, Vector3.right, angle);
		botControl.RotateFloatingAround(around, Vector3.right, angle);
	}

	/// <summary>
	/// Turns the bot's root transform, and with it every part parented there, about world up
	/// through this part.
	/// </summary>
	public virtual void PartOrbit(float angle) {
		botControl.transform.RotateAround(transform.position, Vector3.up, angle);
	}
	
	public virtual void PartTilt(float angle, Vector2 point) {
		// The ray goes through the vertical middle of the screen at the touch's x.
		point.y = Screen.height / 2;
		var ray = StateControl.editorCamera.ScreenPointToRay(point);
		var direction = ray.direction;
		direction.x = direction.x * -1;
		// x is flipped and the direction turned 90 degrees about Y to get the tilt axis through
		// this part.
		var axis = Util.RotateVectorAroundPoint(direction, Vector3.zero, 90.0F, Vector3.up);
		botControl.transform.RotateAround(transform.position, axis, angle);
	}
	
	/// <summary>
	/// Tries, in order, a blueprint match, a joint or socket candidate, the empty root (unless in
	/// the trash zone), and otherwise floats the part. Returns true when the part joined the
	/// structure.
	/// </summary>
	public virtual bool Drop () {	
		var dropped = false;
		
		grabbed = false;
		// The connector line is removed on every path.
		Destroy(connectorLine);
		connectorLine = null;
		Vector3 delta = new Vector3();
		
		// blueprint connection
		if (connectedToBlueprint) {
			// The blueprint placeholder is swapped for this part, and the bot then checks its
			// construction step.
			botControl.RemoveGrabbedPart(this);
			ReplacePart(connectedPart);
			botControl.CheckStep();
			connectedPart = null;
			connectedToBlueprint = false;
			dropped = true;
			
			Mixpanel.LogPartAddedFromBlueprint(botControl.GetBlueprintName(), PartID, false);
			StateControl.guiAudio.Play("object_stick");
		}
		
		// connected to object
		else if (connectedPart != null) {
			// Same-type pairs return false before the resets at the end, so the candidate fields
			// keep their values.
			if (connectedJointIndex != -1 && closestJoint != -1) {
				Debug.Log("Cannot attach joint to joint.");
				return false;
			}
			if (connectedSocket != null && closestSocket != -1) {
				Debug.Log("Cannot attach socket to socket.");
				return false;
			}
			Vector3 jointWorldDirection = Vector3.zero; 
			Vector3 jointWorldUpDirection = Vector3.zero;
			Vector3 to = Vector3.zero;
			Vector3 toUp = Vector3.zero;
			Vector3 around = Vector3.zero;
	
			// This part's joint goes into the target's socket. The parent link carries no joint
			// index, the joint turns to point against the socket unless it is going back to its
			// old part, and the joint point is then moved onto the socket.
			if (connectedSocket != null) {
				SetParent(connectedPart);

				jointWorldDirection = transform.TransformDirection(jointDirections[closestJoint]);
				jointWorldUpDirection = transform.TransformDirection( jointDirectionsUp[closestJoint] );
				to =  (float)-1 * connectedPart.transform.TransformDirection(
					connectedPart.socketDirections[openSockets[connectedSocketIndex].index]);
				toUp = connectedPart.transform.TransformDirection(
					connectedPart.socketDirectionsUp[openSockets[connectedSocketIndex].index]); 
				around = transform.position;
				
				if (justDetached && connectedPart == lastConnectedPart) {
					// do not align rotation if hooking back at original port
				} else {
					Align(to, toUp, jointWorldDirection, jointWorldUpDirection, around);
				}
				// The offset is measured after the turn, because turning moves the joint point.
				delta = connectedSocket.position - transform.TransformPoint(jointPositions[closestJoint]);
				MoveWithChildren(delta, false);
				
				AttachJoint(connectedPart, closestJoint, openSockets[connectedSocketIndex].index);
				
			} else if (connectedJointIndex != -1) {
				// This part's socket goes onto the target's joint. The parent link records that
				// joint index, the negated socket direction is turned onto the joint direction,
				// and the socket is moved onto the joint point.
				SetParent(connectedPart, openJoints[connectedJointIndex].index);
				jointWorldDirection = connectedPart.transform.TransformDirection(connectedPart.jointDirections[openJoints[connectedJointIndex].index]);
				jointWorldUpDirection = connectedPart.transform.TransformDirection(
					connectedPart.jointDirectionsUp[openJoints[connectedJointIndex].index]);       
				to = (float)-1 * transform.TransformDirection(socketDirections[closestSocket]);
				toUp = transform.TransformDirection(socketDirectionsUp[closestSocket]);
				around = transform.position;
				
				
				Align(jointWorldDirection, jointWorldUpDirection, to, toUp, around);
				
				delta = connectedPart.transform.TransformPoint(
					connectedPart.jointPositions[openJoints[connectedJointIndex].index]) - sockets[closestSocket].position;
				MoveWithChildren(delta, false);
				// The link is written from the parent's side: its joint gets this part, and this
				// part's socket gets the parent.
				parentPart.AttachJoint(this, openJoints[connectedJointIndex].index, closestSocket);
			}
			
			// make sure children joint poses are consistent - only needed for posing
			if (parentPart.poser.posing) {
				parentPart.poser.ParentChildren();
			}
			
			// this part is no longer a root 
			UnFloat();
			
			// The part and its subtree join the bot's parts list through UnFloat above, and the
			// new neighbor is kept as lastConnectedPart.
			lastConnectedPart = connectedPart;
			connectedPart = null;
			dropped = true;
			connectedSocket = null;
	
			poser.OpenContextSphere();
			// drawerSource 0 logs with false as last argument, any other value with true.
			if (drawerSource == 0)
				Mixpanel.LogPartAddedFromScratch(PartID, false, false);
			else
				Mixpanel.LogPartAddedFromScratch(PartID, false, true);
			
			StateControl.guiAudio.Play("object_stick");
		}
		
		// connected directly to root
		else if (connectedToRoot && !IsInTrashZone()) {
			// Moves the part onto the empty root and makes it the bot's root.
			delta = botControl.emptyRootObject.transform.position - transform.position;
			MoveWithChildren(delta, false);
			botControl.FillRoot();
			botControl.SetRootPart(this);
			connectedToRoot = false;
			StateControl.partConnectedToRoot = false;
			UnFloat();
			dropped = true;
			
			// only orientation sets root rotation
			var rot = StateControl.gridCube.transform.rotation *
				Quaternion.Inverse(transform.rotation);
			// rot = grid rotation times inverse(current), so afterward the part's rotation equals
			// the grid cube's.
			RotateWithChildren(rot);
			orbitNormal = transform.up;
			
			if (drawerSource == 0)
				Mixpanel.LogPartAddedFromScratch(PartID, false, false);
			else
				Mixpanel.LogPartAddedFromScratch(PartID, false, true);

			poser.OpenContextSphere();
			StateControl.guiAudio.Play("object_stick");
		} else {
			// The root claim is released before floating.
			if (connectedToRoot) {
				connectedToRoot = false;
				StateControl.partConnectedToRoot = false;
			}
			DropAndFloat();
			if(StateControl.mode == Modes.CONSTRUCTION)
				Mixpanel.LogPartAddedFromBlueprint(botControl.GetBlueprintName(), PartID, true);
			// A swiped part plays the trash sound and logs a trash event; a non-hovering dropped
			// part plays the stick sound.
			if (!swiped) {
				if (!hovering)
					StateControl.guiAudio.Play("object_stick");
			} else {
				Mixpanel.LogPartTrashed();
				StateControl.guiAudio.Play("trash_part");
			}
		}

		// A part that ended with a parent is no longer a root.
		if (parentPart != null)
			isRoot = false;

		// reset variables
		connectedPart = null;
		connectedSocket = null;
		closestSocket = -1;
		closestJoint = -1;
		connectedSocketIndex = -1; // note!  not actual index if array has empty sockets, index points to object in 'openSockets' list
		connectedJointIndex  = -1;
		stickiness = 0;
		justDetached = false;
		
		// A part taken from the drawer reopens it when released.
		if (justPulledFromDrawer)
			StateControl.OpenPartDrawer();
		justPulledFromDrawer = false;
		
		// Swiped parts are not saved here; Update saves after trashing them.
		if (!swiped)
			StateControl.SaveActiveStructure();
		
		return dropped;
	}
	
	/// <summary>
	/// Only floating parts hover. The part snaps to the given pose, then drifts toward a point 0.8
	/// units sideways, away from the bot's center, and 0.5 units along -Z.
	/// </summary>
	public virtual void Hover(float time, Vector3 position, Quaternion rotation) {
		if (!floating)
			return;
		
		MoveWithChildrenToTarget(position);
		RotateWithChildrenToTarget(rotation);
		
		var dir = transform.position.x < botControl.transform.position.x ? -1 : 1;
		hoverPosition = position + Vector3.right * 0.8F * dir - Vector3.forward * 0.5F;
		// Stored in grid space, so Update can follow grid rotation.
		hoverPosition = StateControl.gridCube.transform.InverseTransformPoint(hoverPosition);
		hoverTimer = time;
		
		SetHovering(true);
	}
	
	/// <summary>
	/// The part is put down on the view ray at GetDropPoint, reset to identity rotation, and
	/// stripped of hover and tint.
	/// </summary>
	public virtual void UnHover() {
		if (!hovering)
			return;
		
		var dropPoint = GetDropPoint(transform.position, transform.position - StateControl.editorCamera.transform.position);
		MoveWithChildrenToTarget(dropPoint);
		RotateWithChildrenToTarget(Quaternion.identity);
		
		hoverTimer = 0;
		SetHovering(false);
		UnHighlight(true);
	}
	
	/// <summary>
	/// Resets the color to origColor and puts the part on the "Highlight" layer while hovering, or
	/// "Default" otherwise, for its subtree too.
	/// </summary>
	public virtual void SetHovering(bool state) {
		hovering = state;
		
		SetColor(origColor);
		string layer = !state ? "Default" : "Highlight";
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(layer));

		for (var i = 0; i < children.Count; i++) {
				children[i].SetHovering(state);
		}
	}
	
	/// <summary>
	/// This part takes over part's pose, tree position, both connection arrays, every neighbor's
	/// back-reference and its slot in the bot's parts list; part is then destroyed.
	/// </summary>
	public virtual void ReplacePart(PartControl part) {
		transform.position = part.transform.position;
		transform.rotation = part.transform.rotation;
		orbitNormal = part.orbitNormal;
		// This part takes part's place in the parent's children, or becomes the bot's root when
		// part had no parent.
		parentPart = part.parentPart;
		children = new System.Collections.Generic.List<PartControl>(part.children);
		botControl = part.botControl;
		if (parentPart) {
			parentPart.RemoveChild(part);
			parentPart.AddChild(this);
		} else
			botControl.SetRootPart(this);
		foreach (PartControl child in children)
			child.parentPart = this;
		
		// copy connections
		socketConnections = new PartControl[part.socketConnections.Length];
		// Copies of part's connection arrays; the lengths come from part, not from this part.
		for (var i = 0; i < socketConnections.Length; i++)
			socketConnections[i] = part.socketConnections[i];
		jointConnections = new PartControl[part.jointConnections.Length];
		for (var i = 0; i < jointConnections.Length; i++)
			jointConnections[i] = part.jointConnections[i];
		
		// point connected parts to this part
		foreach (PartControl socketPart in socketConnections) {
			// Each neighbor on a socket points its joint back at this part instead of part.
			if (socketPart == null)
				continue;
			for (var i = 0; i < socketPart.jointConnections.Length; i++) {
				if (socketPart.jointConnections[i] == part) {
					socketPart.jointConnections[i] = this;
					break;
				}
			}
		}
		// Transform parent, parent joint index and root flag carry over too.
		parentJointIndex = part.parentJointIndex;
		transform.parent = part.transform.parent;
		isRoot = part.isRoot;
		// Each neighbor on a joint points its socket back at this part.
		for (var i = 0; i < jointConnections.Length && i < part.jointConnections.Length; i++) {
			jointConnections[i] = part.jointConnections[i];
			if (!jointConnections[i])
				continue;
			var jointPart = jointConnections[i].GetComponent(typeof(PartControl)) as PartControl;
			if (!jointPart)
				continue;
			for (var j = 0; j < jointPart.socketConnections.Length; j++) {
				if (jointPart.socketConnections[j] == part) {
					jointPart.socketConnections[j] = this;
					break;
				}
			}
		}
		
		// snap connected parts if the replacement differs
		if (gameObject.name != part.gameObject.name) {
			// A part with another name may have different geometry, so connections are re-snapped.
			// This part moves its own point onto the parent's matching socket or joint, and each
			// non-parent neighbor moves its point onto this part's.
			if (parentPart != null) {
				var socketIndex = Util.GetSocketIndex(parentPart, this);
				var jointIndex = Util.GetJointIndex(parentPart, this);
				if (socketIndex != -1) {
					var parentSocketPosition = parentPart.transform.TransformPoint(parentPart.socketPositions[socketIndex]);
					jointIndex = Util.GetJointIndex(this, parentPart);
					var ownJointPosition = transform.TransformPoint(jointPositions[jointIndex]);
					MoveWithChildren(parentSocketPosition - ownJointPosition, false);
				} else if (jointIndex != -1) {
					var parentJointPosition = parentPart.transform.TransformPoint(parentPart.jointPositions[jointIndex]);
					socketIndex = Util.GetSocketIndex(this, parentPart);
					var ownSocketPosition = transform.TransformPoint(socketPositions[socketIndex]);
					MoveWithChildren(parentJointPosition - ownSocketPosition, false);
				}
			}
			for (var i = 0; i < socketConnections.Length; i++) {
				if (socketConnections[i] != null && socketConnections[i] != parentPart) {
					var childJointIndex = Util.GetJointIndex(socketConnections[i], this);
					var childJointPosition = socketConnections[i].transform.TransformPoint(socketConnections[i].jointPositions[childJointIndex]);
					var ownSocketPosition = transform.TransformPoint(socketPositions[i]);
					socketConnections[i].MoveWithChildren(ownSocketPosition - childJointPosition, false);
				}
			}
			for (var i = 0; i < jointConnections.Length; i++) {
				if (jointConnections[i] != null && jointConnections[i] != parentPart) {
					var childSocketIndex = Util.GetSocketIndex(jointConnections[i], this);
					var childSocketPosition = jointConnections[i].transform.TransformPoint(jointConnections[i].socketPositions[childSocketIndex]);
					var ownJointPosition = transform.TransformPoint(jointPositions[i]);
					jointConnections[i].MoveWithChildren(ownJointPosition - childSocketPosition, false);
				}
			}
		}
		
		// The replacement takes part's index in the bot's parts list, which keeps saved indices
		// valid.
		var partIndex = botControl.parts.IndexOf(part);
		if (partIndex != -1)
			botControl.parts[partIndex] = this;
		else
			Debug.Log("Replace part index not found.");
		floating = false;
		botControl.RemoveFloatingPart(this);
		// part is unparented at once because Destroy only takes effect at the end of the frame.
		part.transform.parent = null;
		Destroy(part.gameObject);
		// The bot then rebuilds its joint data.
		botControl.FindJoints();
	}
	
	/// <summary>
	/// Connects without dragging. A one-entry openJoints list makes index 0 the target joint,
	/// socketIndex is used as this part's socket, and Drop does the attach.
	/// </summary>
	public virtual void ConnectToJoint(PartControl part, int index, int socketIndex) {
		connectedPart = part;
		openJoints = new System.Collections.Generic.List<PartIndexPair>();
		openJoints.Add( new PartIndexPair(part, index) );
		connectedJointIndex = openJoints.Count-1;
		connectedSocket = null;
		closestSocket = socketIndex;
		closestJoint = -1;
		Drop();
	}
	
	/// <summary>
	/// Same for a socket: connectedSocket is set, so Drop takes the joint-into-socket path with
	/// jointIndex as this part's joint.
	/// </summary>
	public virtual void ConnectToSocket(PartControl part, int index, int jointIndex) {
		connectedPart = part;
		openSockets = new System.Collections.Generic.List<PartIndexPair>();
		openSockets.Add( new PartIndexPair(part, index) );
		connectedSocket = part.sockets[index];
		connectedSocketIndex  = openSockets.Count-1;
		closestJoint = jointIndex;
		closestSocket = -1;
		Drop();
	}
	
	/// <summary>
	/// A root floats and empties the bot's root. Otherwise the part leaves its parent's children
	/// and both ends of the single link are cleared, choosing the arrays by parentJointIndex.
	/// </summary>
	public virtual void Separate() {
		if(parentPart == null) {
			Float();
			isRoot = true;
			botControl.EmptyRoot();
		}
		else {
			parentPart.RemoveChild(this);
			if (parentJointIndex != -1) {
				parentPart.jointConnections[parentJointIndex] = null;
				parentJointIndex = -1;
				for (var i = 0; i < socketConnections.Length; i++) {
					if (socketConnections[i] == parentPart) {
						socketConnections[i] = null;
						break;
					}
				}
			} else {
				// No joint index means this part's joint sits in a parent socket; the first match
				// on each side is cleared.
				for (var i = 0; i < jointConnections.Length; i++) {
					if (jointConnections[i] == parentPart) {
						jointConnections[i] = null;
						break;
					}
				}
				for (var i = 0; i < parentPart.socketConnections.Length; i++) {
					if (parentPart.socketConnections[i] == this) {
						parentPart.socketConnections[i] = null;
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Every descendant goes directly under the same parent, so the transform hierarchy ends up
	/// flat.
	/// </summary>
	public virtual void SetParentWithChildren(Transform parent) {
		transform.parent = parent;
		foreach (PartControl child in children)
			child.SetParentWithChildren(parent);
	}
	
	public virtual Vector3 GetDropPoint(Vector3 position, Vector3 screenVector) // find it on line with screenVector
	{
		var botToPart = botControl.transform.position - position;
		var alpha = Mathf.Deg2Rad * Vector3.Angle(botToPart, screenVector);
		// This is the closed form of a law-of-sines solve. alpha is the angle at the part between
		// the bot direction and the view ray. The result is the distance along the ray that puts
		// the part floatDistance (6) from the bot. When the ray passes farther than floatDistance
		// from the bot, the point of closest approach is used.
		var botDistance = botToPart.magnitude;
		var sinAlpha = Mathf.Sin(alpha);
		// Examples with botDistance 10: at alpha 0 the result is 10 + 6 = 16, which is 6 past the
		// bot; at alpha 90 degrees the root term is 0 and the part stays where it is.
		var rayDistance = botDistance * Mathf.Cos(alpha) + Mathf.Sqrt(Mathf.Max(0f, floatDistance * floatDistance - botDistance * botDistance * sinAlpha * sinAlpha));
		return position + screenVector.normalized * rayDistance;
	}
	
	/// <summary>
	/// The part floats, drops along the camera ray to GetDropPoint, turns its up to the grid's up
	/// (world up for an empty bot), and grows its collider through Ground; it may then be swiped
	/// away.
	/// </summary>
	public virtual void DropAndFloat() {
		Float(); // make sure it's floating in botControl

		var dropPoint = GetDropPoint(transform.position, transform.position - StateControl.editorCamera.transform.position);
		MoveWithChildrenToTarget(dropPoint, false);
		
		// orient drop and floating points in the direction of the level grid
		if (!botControl.isEmpty)
			RotateWithChildren(Quaternion.FromToRotation(transform.up, StateControl.gridCube.transform.up));
		else 
			RotateWithChildren(Quaternion.FromToRotation(transform.up, Vector3.up));
		
		Ground();
		
		// detect swipe and trash floating parts
		if(!(deltaSamples == null) && deltaSamples.Count == deltaSampleSize ) {
			// Swipe test: the two deltas are summed and divided by screen width. Example on a 1000
			// px screen: (60, 0) and (80, 0) sum to 0.14, which is at least 0.1, so the swipe
			// direction is (1, 0) times swipeForce.
			Vector2 sampleSum = Vector2.zero;
			Vector2 avg = Vector2.zero;
			float time = 0;
			for (var i = 0; i < deltaSamples.Count; i++)
				sampleSum += deltaSamples[i];
			avg = sampleSum/(float)deltaSampleSize/(float)Screen.width;
			sampleSum = sampleSum /(float)Screen.width;
			time = timeSamples[timeSamples.Count - 1] - timeSamples[0];
			
			// check if swipe
			if (sampleSum.magnitude >= minSwipeDist) {
				swipeVector = avg.normalized * swipeForce;
				swiped = true;
				UnFloat(false);
			}
		}
		
		// In the trash zone the part drifts outward from screen center at a sixth of swipeForce.
		// UnFloat(false) parents it under the bot without adding it to the parts list.
		if (IsInTrashZone()) {
			Vector2 partPos = StateControl.editorCamera.WorldToScreenPoint(transform.position);
			Vector2 centerPos = new Vector2(Screen.width / 2, Screen.height / 2);
			swipeVector = (partPos - centerPos).normalized * swipeForce / 6;
			swiped = true;
			UnFloat(false);
		}
    }
	
	/// <summary>
	/// Screen coordinates start bottom-left. The zone is a band trashBorderSize times width wide on
	/// all four edges (width also sets the top and bottom bands), plus 0.3 width around the
	/// top-right corner while the drawer is open.
	/// </summary>
	public virtual bool IsInTrashZone() {
		Vector2 partPos = StateControl.editorCamera.WorldToScreenPoint(transform.position);
		Vector2 centerPos = new Vector2(Screen.width / 2, Screen.height / 2);
		return (
			partPos.x < StateControl.trashBorderSize * Screen.width ||
			partPos.x > Screen.width - StateControl.trashBorderSize * Screen.width ||
			partPos.y < StateControl.trashBorderSize * Screen.width ||
			partPos.y > Screen.height - StateControl.trashBorderSize * Screen.width ||
			(StateControl.PartDrawerIsOpen() && Vector2.Distance(new Vector2(Screen.width, Screen.height), partPos) < 0.3F * Screen.width) );
	}
	
	/// <summary>
	/// Unparents the part, resets it to unit scale, moves it from the bot's parts to its floating
	/// list, and does the same for every child.
	/// </summary>
	public virtual void Float()
	{
		floating = true;
		transform.parent = null;
		transform.localScale = Vector3.one; // defloat scale
		RemoveFromControl();
		botControl.AddFloatingPart(this);
		for (var i = 0; i < children.Count; i++)
			children[i].Float();
    }
	
	public virtual void UnFloat() {
		UnFloat(true);
	}

    /// <summary>
    /// Already-attached parts return at once without visiting their children. addToControl false
    /// parents under the bot without joining the parts list, as for swiped parts.
    /// </summary>
    public virtual void UnFloat(bool addToControl)
    {
		if (!floating)
			return;
        floating = false;
        transform.parent = this.botControl.transform;
        botControl.RemoveFloatingPart(this);
		if (addToControl)
        	botControl.AddPart(this);
		for (var i = 0; i < children.Count; i++)
			children[i].UnFloat(addToControl);	
    }
	
	public virtual void RemoveFromFloatingList()
	{
		botControl.AddGrabbedPart(this);
		for (var i = 0; i < children.Count; i++)
			children[i].RemoveFromFloatingList();
    }
	
	/// <summary>
	/// The grounded flag ensures the collider doubles only once; UnGround halves it, so each pair
	/// cancels. A box collider wins over a sphere.
	/// </summary>
	public virtual void Ground() {
		// increase collider size
		if (!grounded) {
			BoxCollider box = GetComponent(typeof(BoxCollider)) as BoxCollider;
			SphereCollider sphere = GetComponent(typeof(SphereCollider)) as SphereCollider;
			if (box)
				box.size *= 2;
			else if (sphere)
				sphere.radius *= 2;
		}
        // The flag is set even on parts with no box or sphere collider.
        grounded = true;
		foreach (PartControl child in children)
			child.Ground();
    }
	
	public virtual void UnGround() {
		// decrease collider size
		if (grounded) {
			BoxCollider box = GetComponent(typeof(BoxCollider)) as BoxCollider;
			SphereCollider sphere = GetComponent(typeof(SphereCollider)) as SphereCollider;
			if (box)
				box.size *= .5f;
			else if (sphere)
				sphere.radius *= .5f;
		}
        grounded = false;
		foreach (PartControl child in children)
			child.UnGround();
    }

    /// <summary>
    /// Both forward to the Poser; Pose uses only the finger's position.
    /// </summary>
    public virtual void ActivatePose(Finger finger) {
		poser.ActivatePose(finger);
    }

    public virtual bool Pose(Finger finger) {    
		return poser.Pose(finger.position);
	}
	
    /// <summary>
    /// Float first takes the part out of the bot's parts list, then the floating list; children are
    /// trashed the same way before this object is destroyed.
    /// </summary>
    public virtual void Trash() {
        Float();
        botControl.RemoveFloatingPart(this);
        
		transform.parent = null;
		for (var i = 0; i < children.Count; i++)
			children[i].Trash();
        Destroy(gameObject);
    }
	
	
	/// <summary>
	/// One entry per joint: -1 for an empty or placeholder joint, otherwise the connected part's
	/// index in the bot's parts list, or in its floating list when this part floats. A part found
	/// in neither list adds no entry.
	/// </summary>
	public virtual System.Collections.Generic.List<object> FindJointConnectedPartIndicies() {
		var indicies = new System.Collections.Generic.List<object>();
		for (var i = 0; i < jointConnections.Length; i++) {
			if (jointConnections[i] == null || jointConnections[i].tag == "EmptyJoint") {
				indicies.Add(-1);
			} else {
				PartControl connectedPart = jointConnections[i];
				if (connectedPart == null) {
					Debug.Log("PartControl not found");
				} else {
					if (!floating) {
						if (botControl == null)
							Debug.Log("no botControl");
						for (int j = 0; j < botControl.parts.Count; j++) {
							if (connectedPart == botControl.parts[j]) {
								indicies.Add(j);
								break;
							}
						}
					} else {
						for (int j = 0; j < botControl.floatingParts.Count; j++) {
							if (connectedPart == botControl.floatingParts[j]) {
								indicies.Add(j);
								break;
							}
						}
					}
				}
			}
		}
		return indicies;
    }

    /// <summary>
    /// Same for sockets: -1 when empty, else the neighbor's index in the parts or floating list.
    /// </summary>
    public virtual System.Collections.Generic.List<object> FindSocketConnectedPartIndicies() {
		var indicies = new System.Collections.Generic.List<object>();
        for (int i = 0; i < socketConnections.Length; i++) {
			if (socketConnections[i] == null) {
				indicies.Add(-1);
			} else {
				PartControl connectedPart = socketConnections[i];
				if (connectedPart == null)
					continue;
				if (!floating) {
					for (int j = 0; j < botControl.parts.Count; j++) {
						if (connectedPart == botControl.parts[j]) {
							indicies.Add(j);
							break;
						}
					}
				} else {
					for (int j = 0; j < botControl.floatingParts.Count; j++) {
						if (connectedPart == botControl.floatingParts[j]) {
							indicies.Add(j);
							break;
						}
					}
				}
			} 
        }
		return indicies;
    }
	
	// Pathfinding:

	//get the relationshipgeneration of a child.
	public virtual int GetGeneration() 
	{
		return GetGeneration(0);
	}
	
	/// <summary>
	/// Counts links up to the root: a root returns 0, its child 1.
	/// </summary>
	public virtual int GetGeneration(int gen)
	{	
		if (parentPart != null) {
			return parentPart.GetGeneration(gen += 1);
		} else {
			return gen;
		}
	}
	
	// returns this's linking neighbor to 'to' or null if not found/if link found 
	public virtual PartControl GetLinkNeighbor(PartControl to)
	{
		return GetLinkNeighbor(to, null);  // recursive
	}
	
	/// <summary>
	/// Depth-first over the tree, children first and then the parent, never going back through
	/// `last`. Returns the part just before `to` on the path; with A–B–C, A.GetLinkNeighbor(C)
	/// returns B.
	/// </summary>
	public virtual PartControl GetLinkNeighbor(PartControl to, PartControl last)
	{	
		PartControl neighbor = null;
		foreach (PartControl child in children) {
			if (child == last)
				continue;
			if (child == to)
				return this; // This should have the link neighbor as to, return it
			neighbor = child.GetLinkNeighbor(to, this);
			if (neighbor != null) {
				return neighbor;
			}
		}
		if (parentPart != null && parentPart != last) {
			if (parentPart == to)
				return this; // This link neighbor to parentPart, return the link neighbor
			neighbor = parentPart.GetLinkNeighbor(to, this);
			if (neighbor != null) {
				return neighbor;
			}
		}
		return null;
	}

	/// <summary>
	/// A hub has more than two connection points and more than one child not marked as an
	/// appendage.
	/// </summary>
	public virtual bool IsHub()
	{
		bool result = jointConnections.Length + sockets.Length > 2;
		if (result) {
			result = children.Count - appendages.Count > 1;
		}
		return result;
	}

	/// <summary>
	/// Every leaf child except `excluding` is recorded and put under this transform, so it follows
	/// this part.
	/// </summary>
	public virtual void MarkAppendages(PartControl excluding)
	{
		for (var i = 0; i < children.Count; i++) {
			if (children[i] == excluding)
				continue;
			if (children[i].children.Count == 0) {
				appendages.Add(children[i]);
				children[i].transform.SetParent(transform);
			}
		}
	}

	/// <summary>
	/// Appendages go back under this part's own parent transform and the list resets.
	/// </summary>
	public virtual void ClearAppendages()
	{
		for (var i = 0; i < appendages.Count; i++) {
			appendages[i].transform.SetParent(transform.parent);
		}
		appendages = new System.Collections.Generic.List<PartControl>();
	}

	/// <summary>
	/// True when no hubs sit above this part and every part up to the root has one child. At a
	/// two-child root the other child must be an unbranched chain. Example: root R with X and Y, Y
	/// holding leaf Z, gives true for R.IsParentBranch(X).
	/// </summary>
	public virtual bool IsParentBranch(PartControl child)
	{
		bool result;
		if (IsHub()) {
			result = false;
		} else if (parentPart != null) {
			if (children.Count == 1)
				result = parentPart.IsParentBranch(this);
			else
				result = false;
		} else {
			if (children.Count == 1) {
				result = true;
			} else if( children.Count == 2) {
				if (children[0] == child) {
					result = children[1].IsChildBranch();
				} else {
					result = children[0].IsChildBranch();
				}
			} else {
				result = false;
			}
		}
		return result;
	}
	
	/// <summary>
	/// True when this part and all its descendants form one unbranched chain with no hubs, ending
	/// in a leaf.
	/// </summary>
	public virtual bool IsChildBranch()
	{
		bool result;
		if (IsHub()) {
			result = false;
		} else if (children.Count == 0) {
			result = true;
		} else if (children.Count == 1) {
			result = children[0].IsChildBranch();
		} else {
			result = false;
		}
		return result;
	}
	
	/// <summary>
	/// Parent, grandparent and direct children count; siblings do not.
	/// </summary>
	public virtual bool IsAdjacentTo(PartControl part)
	{
		if (parentPart != null) {
			if (part == parentPart)
				return true;
			if (parentPart.parentPart != null && parentPart.parentPart == part)
				return true;
		}
		foreach (PartControl child in children)
			if (child == part)
				return true;
		return false;
	}
	
	public virtual bool IsGrabbed()
	{
		return grabbed;
	}
	
	/// <summary>
	/// Placeholders are never painted. Detail mode passes an extra true to the analytics call, and
	/// then the paint material becomes this part's material.
	/// </summary>
	public virtual void Paint(){
		if(!blueprint){
			if(StateControl.mode == Modes.DETAIL){
				Mixpanel.LogTexturesApplied("colors", StateControl.paintColorMaterial.name, true);
			}
			else{
				Mixpanel.LogTexturesApplied("colors", StateControl.paintColorMaterial.name);
			}
			PaintMeshRecursively(StateControl.paintColorMaterial);
		}
	}
	
	/// <summary>
	/// Applies any queued material and clears it when reset is set; returns false in every case.
	/// </summary>
	public virtual bool PaintQueuedMeshRecursively(bool reset) {
		if(queuedMaterial != null){
			PaintMeshRecursively(queuedMaterial);
			if(reset) queuedMaterial = null;
		}		
		return false;
	}
	
	/// <summary>
	/// origMaterial is set even without a renderer. Only this part's own renderer is painted, and
	/// origColor follows the material.
	/// </summary>
	public virtual void PaintMeshRecursively(Material material) {
		origMaterial = material;
		if (mesh != null) {
			var materials = mesh.materials; // get list
			for (var i = 0; i < materials.Length; i++) {
				materials[i] = material;
			}
			mesh.materials = materials;  // assign list
			origColor = material.color;
		}
	}
	
	public virtual void Hide () {
		gameObject.SetActive (false);	
	}
	
	/// <summary>
	/// Show also puts the object and its transform children back on the "Default" layer.
	/// </summary>
	public virtual void Show () {
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));
		gameObject.SetActive(true);
	}
	
	public virtual void ShowWithChildren() {
		Show();
		foreach (PartControl child in children)
			child.ShowWithChildren();
		
	}
	
	public virtual bool IsConnectedToRoot() {
		return connectedToRoot;
	}
    
	public virtual string[] GetReplacementParts() {
		return replacementParts;
	}
	
	[SerializeField]
    private string[] replacementParts;
	
	/// <summary>
	/// Clones this part and every non-parent neighbor's subtree, so copying only goes downward.
	/// Each copy gets new connection arrays linked to the other copies, takes its original's pose,
	/// and the whole copy floats.
	/// </summary>
	public virtual PartControl DuplicatePartAndChildren() {
		
		var clone = Instantiate(gameObject) as GameObject;
		// Keeping the name keeps PartID and blueprint name matching working on the clone.
		clone.name = gameObject.name;
		clone.transform.position = transform.position;
		clone.transform.rotation = transform.rotation;
		
		var clonePart = clone.GetComponent(typeof(PartControl)) as PartControl;
		// Start runs now so mesh and Poser exist before painting.
		clonePart.Start();
		// Starts as a copy of the original children; each slot is then swapped for the duplicate
		// at the same index, so every non-parent neighbor must also be in children.
		clonePart.children = new System.Collections.Generic.List<PartControl>(children);
		clonePart.PaintMeshRecursively(origMaterial);
		clonePart.origColor = origColor;
		clonePart.parentPart = null;
		clonePart.socketConnections = new PartControl[socketConnections.Length];
		clonePart.jointConnections = new PartControl[jointConnections.Length];
	
		// remove controls
		ContextWheel control = clone.GetComponent(typeof(ContextWheel)) as ContextWheel;
		// The clone drops any ContextWheel it copied.
		if (control != null) {
			Destroy(control);
		}
		
		// recursively duplicate parts and children
		PartControl dup = null;
		var childIndex = default(int);
		// Each socket neighbor is copied; its joint that held this part now points at the clone,
		// and the clone's socket points at the copy.
		for (var i = 0; i < socketConnections.Length; i++) {
			if (socketConnections[i] == null || socketConnections[i] == parentPart)
				continue;
			dup = socketConnections[i].DuplicatePartAndChildren();
			
			// add to child list
			childIndex = children.IndexOf(socketConnections[i]);
			clonePart.children[childIndex] = dup;
			dup.parentPart = clonePart;
			
			// add to connection array
			var newIndex = Util.GetJointIndex(socketConnections[i], this);
			dup.jointConnections[newIndex] = clonePart;
			clonePart.socketConnections[i] = dup;
			
			//align and move
			dup.RotateWithChildrenToTarget(socketConnections[i].transform.rotation);
			// The copy takes its original's rotation and position, immediately and with its
			// subtree.
			dup.MoveWithChildrenToTarget(socketConnections[i].transform.position);
		}
		
		// Joint neighbors are copied the same way through their matching socket.
		for (var i = 0; i < jointConnections.Length; i++) {
			if (jointConnections[i] == null || jointConnections[i] == parentPart)
				continue;
			dup = jointConnections[i].DuplicatePartAndChildren();
			
			// add to child list
			childIndex = children.IndexOf(jointConnections[i]);
			clonePart.children[childIndex] = dup;
			dup.parentPart = clonePart;
			
			// add to connection array
			var newIndex = Util.GetSocketIndex(jointConnections[i], this);
			dup.socketConnections[newIndex] = clonePart;
			clonePart.jointConnections[i] = dup;

			//align and move
			dup.RotateWithChildrenToTarget(jointConnections[i].transform.rotation);
			dup.MoveWithChildrenToTarget(jointConnections[i].transform.position);
		}

		// The clone and all its copies float, outside the bot's parts list.
		clonePart.Float();
        return clonePart;
    }
	
	/// <summary>
	/// Walks both the transform hierarchy and the children list.
	/// </summary>
	public virtual void SetLayer(string layer) {
		Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer(layer));
		for (var i = 0; i < children.Count; i++)
			children[i].SetLayer(layer);
	}
	
	public virtual void Tap() {
		poser.Tap();
	}

	/// <summary>
	/// Also removes the MeshFilter on this object.
	/// </summary>
	public virtual void OnDestroy() {
		var meshFilter = GetComponent(typeof(MeshFilter)) as MeshFilter;
		if (meshFilter)
			Destroy(meshFilter);
	}
	
	float disableTime;
	
	/// <summary>
	/// Disable time is saved so OnEnable can make up for the missed drawer spin.
	/// </summary>
	public virtual void OnDisable() {
		disableTime = Time.time;
	}
	
	public virtual void OnEnable()
	{		
		// Example: disabled for 2 s, the part turns -60 degrees about Y, as if it had kept
		// spinning.
		if (inDrawer && !partDrawerGrab)
			transform.Rotate(Vector3.up*(Time.time - disableTime)*-30.0F);
	}
	
	public virtual void OnGUI() {
	}
}
