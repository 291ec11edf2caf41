/*
 * Manages one bot in the scene. It tracks the bot's parts in three lists: attached parts in parts,
 * loose parts in floatingParts and held parts in grabbedParts. The Add and Remove methods move a
 * part from one list to another. The class also handles editor camera moves, which shift or turn
 * the bot, the grid cube and the floating parts together. Blueprint construction shows parts one
 * order step at a time: StartConstruction, then CheckStep, SkipCurrentStep and BackStep. In the
 * editor, while the bot is empty, Update keeps a faded copy of a part at the bot origin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BotControl : MonoBehaviour
{
		/// <summary>
		/// Cached ConfigurableJoint components under this bot, refreshed by FindJoints whenever
		/// parts is changed through AddPart or RemovePart.
		/// </summary>
		private ConfigurableJoint[] joints;
		/// <summary>
		/// Parts attached to the bot. AddGrabbedPart takes a part out of this list, and AddPart
		/// puts it back.
		/// </summary>
		public List<PartControl> parts = new List<PartControl>();
		/// <summary>
		/// Loose parts that belong to the bot but are not attached. They are usually unparented,
		/// and camera moves carry them along through the floating holder.
		/// </summary>
		public List<PartControl> floatingParts = new List<PartControl>();
        /// <summary>
        /// Parts currently held. Their connected joint or socket indices are excluded from
        /// GetOpenJoints and GetOpenSockets.
        /// </summary>
        public List<PartControl> grabbedParts = new List<PartControl>();
		public GameObject emptyRootObject;
		public bool isEmpty = false;
		public PartControl rootPart;
		public Vector3 selectorPosition;
		public bool inSelector = false;
		public bool isBlueprint = false;
		public bool inConstruction = false;
		public int currentStep = 0;
		public int totalSteps = 0;
	    /// <summary>
	    /// Last level passed to SetSubdivLevel. It is stored here and also pushed to each part's
	    /// displacer.
	    /// </summary>
	    private int subdivLevel;
		[HideInInspector]
		public int modelID = 0;
		[HideInInspector]
		public int blueprintID;
        private string _blueprintName = string.Empty;

		// ENVIRONMENT VARIABLES
		public bool environmentActive = false; // whether environment is applied or not
		public bool environmentSet = false; // whether there is an environment or not
		public int activeSky = 0;
		public int activeBackground = 0;
		/// <summary>
		/// Fixed 32 slots written by SaveEnvironmentPositionAndRotation; indices outside 0..31 are
		/// ignored there.
		/// </summary>
		public Vector3[] activeBackgroundPositions = new Vector3[32];
		public Quaternion[] activeBackgroundRotations = new Quaternion[32];
		public int activeForeground = 0;

        /// <summary>
        /// Refreshes the cached name from StructureLoader whenever the cache is not null and
        /// blueprintID is zero or above. With a negative ID it returns the stored value unchanged.
        /// </summary>
        public virtual string GetBlueprintName()
        {
            // check if we need to refresh
            if (_blueprintName != null && blueprintID > -1)
                _blueprintName = StructureLoader.GetBlueprintNameFromID(blueprintID);

            return _blueprintName;
        }

		// Use this for initialization
		public virtual void Start ()
		{
				// The joint cache is filled once here and again by FindJoints after part list
				// changes.
				joints = GetComponentsInChildren<ConfigurableJoint> ();
				emptyRootObject = transform.Find("EmptyBot").gameObject;
				if (emptyRootObject == null)
						Debug.Log ("emptyRootObject missing");
				// The placeholder object shown for an empty bot starts hidden unless the bot is
				// already empty; Update keeps it in sync afterwards.
				if (!isEmpty)
						emptyRootObject.SetActive (false);
		}

		/// <summary>
		/// Faded copy of a part, parented to this bot at its origin, shown only while the bot is
		/// empty in editor mode.
		/// </summary>
		private PartControl rootIndicator;
		/// <summary>
		/// The scene part that rootIndicator copies; the copy's alpha depends on how far this part
		/// is on screen from the copy.
		/// </summary>
		PartControl indicatorPart;
		// Update is called once per frame
		public virtual void Update ()
		{
				// Keeps the empty-root placeholder active exactly when isEmpty is set, so
				// EmptyRoot only has to flip the flag.
				if (isEmpty && !emptyRootObject.activeInHierarchy)
						emptyRootObject.SetActive (true);
				else if (!isEmpty && emptyRootObject.activeInHierarchy)
						emptyRootObject.SetActive (false);
				// Forces the placeholder to world identity rotation every frame, so it stays
				// upright however the bot is turned.
				if (emptyRootObject.activeInHierarchy)
						emptyRootObject.transform.rotation = Quaternion.identity;

				// The indicator logic runs only for an empty bot in the editor; any other state
				// falls to the else branch, which removes the indicator.
				if (isEmpty && StateControl.mode == Modes.EDITOR) {
						// Drops the indicator once its source part is destroyed or released, so a
						// fresh one can be chosen below.
						if (rootIndicator != null)
								if ((indicatorPart == null) || (!indicatorPart.IsGrabbed ())) {
										Destroy (rootIndicator.gameObject);
										rootIndicator = null;
								}
						PartControl[] sceneParts = (PartControl[])FindObjectsOfType (typeof(PartControl)); 
						// Stays true when no scene part is connected to the root; in that case a
						// grabbed part is used as the source instead.
						bool needtoadd = true;
						for (int i = 0; i < sceneParts.Length; i++)
								if (sceneParts [i].IsConnectedToRoot ()) {
										needtoadd = false;
										// Rebuilds the copy only when there is none or the
										// connected part has a different partID, so an unchanged
										// choice is not re-instantiated every frame.
										if ((rootIndicator == null) || (rootIndicator.displacer.partID != sceneParts [i].displacer.partID)) {
												if (rootIndicator != null)
														Destroy (rootIndicator.gameObject);
										
												GameObject rootobj = Instantiate (sceneParts [i].gameObject) as GameObject;
												// Unity appends "(Clone)", seven characters, to
												// instantiated names; this strips it so the copy
												// carries the source's name.
												rootobj.name = rootobj.name.Substring (0, rootobj.name.Length - 7);
												rootobj.transform.SetParent (transform);
												rootobj.transform.localPosition = Vector3.zero;
												rootobj.transform.localRotation = Quaternion.identity;
												rootIndicator = rootobj.GetComponent<PartControl> ();
												// Marked dead and blueprint so the copy is treated
												// as a display-only ghost. Start is called right
												// away so it is set up in this same frame.
												rootIndicator.deadPart = true;
                                                rootIndicator.blueprint = true;
                                                rootIndicator.Start();
                                                indicatorPart = sceneParts[i];
										}
										// Only the first part connected to the root is used.
										break;
								}
						if (needtoadd) {
								bool noneconnected = true;
								// Fallback: the first grabbed part becomes the indicator source
								// when nothing is connected to the root.
								for (int i = 0; i < sceneParts.Length; i++)
										if (sceneParts [i].IsGrabbed ()) {
												noneconnected = false;
												if ((rootIndicator == null)) {
													
														GameObject rootobj = Instantiate (sceneParts [i].gameObject) as GameObject;
														rootobj.name = rootobj.name.Substring (0, rootobj.name.Length - 7);
														rootobj.transform.SetParent (transform);
														rootobj.transform.localPosition = Vector3.zero;
														rootobj.transform.localRotation = Quaternion.identity;
														rootIndicator = rootobj.GetComponent<PartControl> ();
														rootIndicator.deadPart = true;
                                                        rootIndicator.blueprint = true;
                                                        rootIndicator.Start();
                                                        indicatorPart = sceneParts[i];
												}
												break;
										}
								// When no part is grabbed either, the existing copy is destroyed
								// and its source cleared.
								if (noneconnected & (rootIndicator != null)) {
										Destroy (rootIndicator.gameObject);
                                        indicatorPart = null;
                                }
						}

		
						// Fades the copy as the real part nears it on screen. Distance is measured
						// in screen widths, and full alpha is 0.44. Example: a gap of 0.25 screen
						// widths gives (0.5-0.25)/0.5 = 0.5, so alpha is 0.22. A gap of 0.5 or
						// more gives alpha 0.
						if (rootIndicator != null & indicatorPart != null) {
								Vector2 indicatorPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint (rootIndicator.transform.position);
								Vector2 partPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint (indicatorPart.transform.position);
								float dist = Vector2.Distance (indicatorPos, partPos) / Screen.width;
								float threshold = 0.5f;
								float alpha = (Mathf.Clamp ((threshold - dist) / threshold, 0.0f, 1.0f)) * .44f;

								Color matcolor = rootIndicator.mesh.GetComponent<Renderer> ().material.color;
								matcolor.a = alpha;
								rootIndicator.mesh.GetComponent<Renderer> ().material.color = matcolor;
						}
				} else {
						if (rootIndicator) {
								Destroy (rootIndicator.gameObject);
		
								indicatorPart = null;
						}
				}
		}

        public virtual void DisableDisplacers()
        {
            foreach (PartControl p in parts)
            {
                if (p.displacer)
                    p.displacer.enabled = false;
            }
        }

        /// <summary>
        /// Stores the level and applies it to every attached part's displacer; parts without a
        /// displacer are skipped.
        /// </summary>
        public virtual void SetSubdivLevel(int level)
        {
            subdivLevel = level;
            foreach (PartControl p in parts)
            {
                if (p.displacer)
                    p.displacer.subdivLevel = level;
            }
        }

        /// <summary>
        /// Turns colliders of attached parts into solid colliders; ReTriggerColliders reverses it.
        /// Parts without a collider are skipped.
        /// </summary>
        public virtual void UnTriggerColliders() {
				foreach (PartControl p in parts) {
						if (p.GetComponent<Collider> () != null)
								p.GetComponent<Collider> ().isTrigger = false;
				}
		}

		public virtual void ReTriggerColliders() {
				foreach (PartControl p in parts) {
						if (p.GetComponent<Collider> () != null)
								p.GetComponent<Collider> ().isTrigger = true;
				}
		}

		public virtual void UnHighlightAll (bool immediately)
		{
				for (int i = 0; i < parts.Count; i++)
						parts [i].UnHighlight (immediately);
		}

		public virtual void FocusPart (PartControl activePart)
        {
				FocusPart(activePart, 0);
        }

		/// <summary>
		/// Every part except activePart is made transparent at the given level. activePart itself
		/// is moved to the "Focus" layer only when level is 0. ResetFocus undoes both changes.
		/// </summary>
		public virtual void FocusPart(PartControl activePart, int level) {
				foreach (PartControl p in parts) {
						if (p != activePart)
								p.MakeTransparent(level);
						else {
								if (level == 0)
										p.gameObject.layer = LayerMask.NameToLayer ("Focus");
						}
				}
		}

		/// <summary>
		/// Restores all materials and returns any part still on the "Focus" layer to "Default";
		/// parts on other layers keep them.
		/// </summary>
		public virtual void ResetFocus ()
		{
				foreach (PartControl p in parts) {
						p.RestoreMaterial ();
						if (LayerMask.LayerToName (p.gameObject.layer) == "Focus")
								p.gameObject.layer = LayerMask.NameToLayer ("Default");
				}
		}

		public virtual void UnfocusAll (int level)
		{
				foreach (PartControl p in parts) {
						p.MakeTransparent(level);
				}
		}

		/// <summary>
		/// Only parts still flagged as blueprint (not yet built) get the blueprint material; built
		/// parts keep theirs.
		/// </summary>
		public virtual void ApplyBlueprintMaterial ()
		{
				foreach (PartControl p in parts) {
						if (p.blueprint)
								p.SetMaterial(StateControl.blueprintMaterial);
				}
		}

        public virtual void ApplyBlueprintThumbnailMaterial()
        {
            foreach (PartControl p in parts)
            {
                if (p.blueprint)
                    p.SetMaterial(StateControl.blueprintThumbnailMaterial);
            }
        }

        /// <summary>
        /// Moves a part into the attached list, refreshes the joint cache and clears any grabbed
        /// entry for it. The part is not checked for duplicates in parts.
        /// </summary>
        public virtual void AddPart (PartControl part)
		{
				parts.Add (part);
				FindJoints ();
                grabbedParts.Remove(part);
                grabbedParts.TrimExcess();
		}

		public virtual void RemovePart (PartControl part)
		{
				parts.Remove (part);
				parts.TrimExcess ();
				FindJoints ();
		}

		/// <summary>
		/// Adds the part once only. Its position is stored in this bot's local space, and its scale
		/// is reset to one.
		/// </summary>
		public virtual void AddFloatingPart (PartControl part)
		{
				if (floatingParts.IndexOf (part) == -1)
						floatingParts.Add (part);
				part.floatingPosition = transform.InverseTransformPoint (part.transform.position);
				part.transform.localScale = Vector3.one;
                grabbedParts.Remove(part);
                grabbedParts.TrimExcess();
		}

		public virtual void RemoveFloatingPart (PartControl part)
		{
				floatingParts.Remove (part);
				floatingParts.TrimExcess ();
		}

        /// <summary>
        /// Grabbing takes the part out of both the floating and the attached lists, so a held part
        /// belongs to only grabbedParts.
        /// </summary>
        public virtual void AddGrabbedPart(PartControl part)
        {
            floatingParts.Remove(part);
            floatingParts.TrimExcess();
            parts.Remove(part);
            parts.TrimExcess();
            grabbedParts.Add(part);
        }

        public virtual void RemoveGrabbedPart(PartControl part)
        {
            grabbedParts.Remove(part);
            grabbedParts.TrimExcess();
        }

        /// <summary>
        /// Clears the flag on the previous root so that at most one part is marked isRoot through
        /// this method.
        /// </summary>
        public virtual void SetRootPart (PartControl part)
		{
				if (rootPart)
						rootPart.isRoot = false;
				rootPart = part;
				rootPart.isRoot = true;
		}

		public virtual void EmptyRoot ()
		{
				isEmpty = true;
		}

		/// <summary>
		/// Unlike EmptyRoot, which only sets the flag and lets Update hide or show the placeholder,
		/// this hides the placeholder immediately.
		/// </summary>
		public virtual void FillRoot ()
		{
				isEmpty = false;
				emptyRootObject.SetActive (false);
		}

		public virtual void FindJoints ()
		{
				joints = GetComponentsInChildren<ConfigurableJoint> ();
		}

		/// <summary>
		/// Builds a list of free joint slots on attached, non-blueprint parts. A slot counts as
		/// free when its connection is null or tagged "EmptyJoint". A slot is excluded when a
		/// grabbed part's connectedJointIndex points at it through that part's openJoints, since
		/// the held part is already using that slot.
		/// </summary>
		public virtual List<PartIndexPair> GetOpenJoints ()
		{
				List<PartIndexPair> unobtainables = new List<PartIndexPair>();
				foreach (PartControl p in grabbedParts) {
						if (p.connectedJointIndex != -1)
								unobtainables.Add (p.openJoints [p.connectedJointIndex]);
				}

				List<PartIndexPair> openjoints = new List<PartIndexPair> ();
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i].blueprint)
                        continue;

                    for (int j = 0; j < parts[i].jointConnections.Length; j++) {
						bool unobtainable = false;
						foreach (PartIndexPair u in unobtainables) {
								if ((u.part == parts [i]) && (u.index == j)) {
										unobtainable = true;
										break;
								}
						}
						if (unobtainable)
								continue;
                        if (parts[i].jointConnections[j] == null || parts[i].jointConnections[j].tag == "EmptyJoint")
                            openjoints.Add(new PartIndexPair(parts[i], j));
				}
				}
				return openjoints;
		}

		/// <summary>
		/// Same scan as GetOpenJoints but for sockets. Here only a null connection counts as free;
		/// there is no tag check.
		/// </summary>
		public virtual List<PartIndexPair> GetOpenSockets ()
		{
				List<PartIndexPair> unobtainables = new List<PartIndexPair>();
				foreach (PartControl p in grabbedParts) {
			if (p.connectedSocketIndex != -1)
							unobtainables.Add(p.openSockets[p.connectedSocketIndex]);
				}

				List<PartIndexPair> opensockets = new List<PartIndexPair> ();
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i].blueprint)
                        continue;

                    for (int j = 0; j < parts[i].socketConnections.Length; j++) {
						bool unobtainable = false;
						foreach (PartIndexPair u in unobtainables) {
							if ((u.part == parts [i]) && (u.index == j)) {
									unobtainable = true;
									break;
							}
						}
						if (unobtainable)
								continue;
                        if (parts[i].socketConnections[j] == null)
                            opensockets.Add(new PartIndexPair(parts[i], j));
				}
				}
				return opensockets;
		}

		/// <summary>
		/// Depth-first search through children. It returns true only if `to` is a descendant of
		/// `from`; `from` itself is never compared with `to`.
		/// </summary>
		public virtual bool LinkSearch (PartControl from, PartControl to)
		{
				for (int i = 0; i < from.children.Count; i++) {
						if (from.children [i] == to || LinkSearch (from.children [i], to)) {
								return true;
						}
				}
				return false;
		}

		public virtual void ResetParent ()
		{
				foreach (PartControl p in parts) {
						p.transform.parent=transform;
                        // Reparenting can change local scale, so it is reset from the poser's
                        // stored local scale.
                        p.transform.localScale = p.poser.localScale;
                }
		}

		/// <summary>
		/// Volume-weighted mean of the collider bound centres of attached parts. Example: a box of
		/// volume 2 centred at (0,0,0) and one of volume 1 at (3,0,0) give (0*2+3*1)/3, so x = 1.
		/// Parts without colliders are ignored.
		/// </summary>
		public virtual Vector3 GetCenter ()
		{
				float totalVolume = 0;
				Vector3 totalCenter = Vector3.zero;
				foreach (PartControl p in parts) {
						if (p.GetComponent<Collider> () == null)
								continue;
                        Bounds b = p.GetComponent<Collider>().bounds;
						float volume = b.size.x * b.size.y * b.size.z;
						totalVolume += volume;
						totalCenter += volume * b.center;
				}
				Vector3 center = totalCenter / totalVolume;
				Debug.DrawLine (Vector3.zero, center);
				return center;
		}

		/// <summary>
		/// Union of all attached parts' collider bounds in world space. Min starts at +infinity and
		/// max at -infinity, so the first collider sets both. If no part has a collider, they keep
		/// those starting values.
		/// </summary>
		public virtual Bounds GetBounds ()
		{
				Vector3 min = new Vector3 (float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
				Vector3 max = new Vector3 (float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
				foreach (PartControl p in parts) {
						if (p == null || p.GetComponent<Collider> () == null)
								continue;
						Vector3 pmin = p.GetComponent<Collider> ().bounds.min;
						Vector3 pmax = p.GetComponent<Collider> ().bounds.max;

						min.x = (pmin.x >= min.x) ? min.x : pmin.x;
						min.y = (pmin.y >= min.y) ? min.y : pmin.y;
						min.z = (pmin.z >= min.z) ? min.z : pmin.z;

						max.x = (pmax.x <= max.x) ? max.x : pmax.x;
						max.y = (pmax.y <= max.y) ? max.y : pmax.y;
						max.z = (pmax.z <= max.z) ? max.z : pmax.z;
				}
				Vector3 center = (min + max) * 0.5f;
				Bounds b = new Bounds (center, max - min);
				return b;
		}

		/// <summary>
		/// Snapshot of world position and rotation into each part's poser; RestoreTransforms writes
		/// the same values back.
		/// </summary>
		public virtual void SaveTransforms ()
		{
				foreach (PartControl p in parts) {
						p.poser.savedPosition = p.transform.position;
						p.poser.savedRotation = p.transform.rotation;
				}
		}

		public virtual void RestoreTransforms ()
		{
				foreach (PartControl p in parts) {
						p.transform.position = p.poser.savedPosition;
						p.transform.rotation = p.poser.savedRotation;
				}
		}

		public virtual void CacheAllDisplacers ()
		{
				foreach (PartControl p in parts) {
						Displacer d = (Displacer)p.mesh.GetComponent (typeof(Displacer));
						if (d)
								d.Cache ();
				}
		}

		/// <summary>
		/// The inverse of the root's rotation is the turn that brings the root to identity. It is
		/// split into angle and axis and applied to the root and its children, pivoting about the
		/// volume-weighted centre from GetCenter.
		/// </summary>
		public virtual void ResetRootOrientation ()
		{
				// determine minimal required rotation around all axes to reach identity
				Quaternion rots = Quaternion.Inverse (rootPart.transform.rotation) * Quaternion.identity;
				float angle;
				Vector3 axis;
				rots.ToAngleAxis (out angle, out axis);

				// rotate bot around root part 
				rootPart.RotateWithChildrenAround (GetCenter (), angle, axis);
		}

		/// <summary>
		/// Finds the lowest and highest order among blueprint parts, starts and hides each of them,
		/// then shows the lowest step. totalSteps holds the highest order, not a count. Example:
		/// orders 2..5 give currentStep 2 and totalSteps 5. With no blueprint parts, currentStep
		/// stays int.MaxValue and totalSteps stays 0.
		/// </summary>
		public virtual void StartConstruction ()
		{
				int max = 0;
				int min = int.MaxValue;
				foreach (PartControl p in parts) {
						if (p.blueprint) {
								if (p.order > max)
										max = p.order;
								if (p.order < min)
										min = p.order;
								p.Start ();
								p.gameObject.SetActive (false);
						}
				}
				totalSteps = max;
				currentStep = min;
				ShowStep (currentStep);
		}

		/// <summary>
		/// Only activates parts; earlier steps stay as they are, so built parts remain visible.
		/// </summary>
		public virtual void ShowStep (int step)
		{
				foreach (PartControl p in parts) {
						if (p.order == step) {
								p.gameObject.SetActive (true);
						}
				}
		}

		/// <summary>
		/// True as soon as any visible part is no longer flagged blueprint, meaning at least one
		/// part has been built.
		/// </summary>
		public virtual bool BlueprintWasStarted ()
		{
		    bool started = false;
		    foreach (PartControl p in parts)
		    {
                if (p.gameObject.activeInHierarchy && !p.blueprint)
		        {
		            started = true;
		            break;
		        }
		    }
		    return started;
		}

		/// <summary>
		/// The step is done when no visible blueprint part of the current order remains. Example:
		/// with totalSteps 3, finishing step 2 moves to 3 and saves. Finishing step 3 saves, leaves
		/// construction mode, logs the blueprint name and plays the finish sound.
		/// </summary>
		public virtual void CheckStep ()
		{
				bool shuffling = false;
				foreach (PartControl p in parts) {
						if (p.gameObject.activeInHierarchy && p.order == currentStep && p.blueprint) {
								shuffling = true;
								break;
						}
				}
                if (!shuffling)
                {
			if (currentStep < totalSteps)
			{
				currentStep++;
				ShowStep (currentStep);
                                        StateControl.SaveActiveStructure();
                                    }
				    else {
                                        StateControl.SaveActiveStructure();
					inConstruction = false;
						StateControl.ExitConstructionMode(true);
					Mixpanel.LogBlueprintCompleted (GetBlueprintName());
						StateControl.guiAudio.Play("blueprint_finished");
				}
		}
				}

		/// <summary>
		/// Marks the visible blueprint parts of the current step as built with the default
		/// material. CheckStep then finds none left and moves on.
		/// </summary>
		public virtual void SkipCurrentStep ()
		{
				foreach (PartControl p in parts) {
						if (p.gameObject.activeInHierarchy && p.order == currentStep && p.blueprint) {
								p.blueprint = false;
								p.SetMaterial (StateControl.defaultMaterial);
						}
				}
				CheckStep ();
		}

		/// <summary>
		/// Hides the current step's parts again and resets the previous step's parts to blueprint,
		/// so that step must be rebuilt. Nothing happens at step 0.
		/// </summary>
		public virtual void BackStep ()
		{
				if (currentStep > 0) {
						foreach (PartControl p in parts) {
								if (p.gameObject.activeInHierarchy && p.order == currentStep) {
										p.SetMaterial (StateControl.blueprintMaterial);
										p.blueprint = true;
										p.gameObject.SetActive (false);
								} else if (p.gameObject.activeInHierarchy && p.order == currentStep - 1) {
										p.SetMaterial (StateControl.blueprintMaterial);
										p.blueprint = true;
								}
						}
						currentStep--;
				}
		}

		/// <summary>
		/// Floating parts are unparented from this bot, so they would not be destroyed with it;
		/// they are destroyed here instead.
		/// </summary>
		public virtual void OnDestroy ()
		{
				foreach( PartControl p in floatingParts )
				{
						if (p)
							Destroy (p.gameObject);
				}
		}

		/// <summary>
		/// Left-multiplying applies the rotation in world space. The grid cube and floating parts
		/// receive the same rotation, so their arrangement with the bot is kept.
		/// </summary>
		public virtual void CameraRotate (Quaternion rotation)
		{
				transform.rotation = rotation * transform.rotation;
				StateControl.gridCube.transform.rotation = rotation * StateControl.gridCube.transform.rotation;
				RotateFloating(rotation);
		}

		/// <summary>
		/// rotation * inverse(current) is the change needed, so after the call the bot's rotation
		/// equals the given rotation.
		/// </summary>
		public virtual void CameraRotateTo (Quaternion rotation)
		{
				CameraRotate (rotation * Quaternion.Inverse (transform.rotation));
		}

		public virtual void CameraTranslate (Vector3 translation)
		{
				transform.position = transform.position + translation;
				StateControl.gridCube.transform.position = StateControl.gridCube.transform.position + translation;
				StateControl.gridLight.transform.position = StateControl.gridLight.transform.position + translation;
				TranslateFloating(translation);
		}

		/// <summary>
		/// Moves everything so the root part, or the bot origin when empty, lands on the given
		/// position.
		/// </summary>
		public virtual void CameraSetPosition (Vector3 position)
		{
				if (!isEmpty)
						CameraTranslate ( position - rootPart.transform.position);
				else
						CameraTranslate ( position - transform.position);
		}

		/// <summary>
		/// The grid cube and floating parts pivot about the bot position on the grid's up axis. The
		/// bot itself turns about its own up axis through the same point.
		/// </summary>
		public virtual void CameraOrbit (float angle)
		{
				Vector3 target = transform.position;
				Vector3 around = StateControl.gridCube.transform.up;
				StateControl.gridCube.transform.RotateAround (target, around, angle);
				RotateFloatingAround(target,around,angle);
				BotOrbit (angle);
		}

		/// <summary>
		/// botdir is the grid's up turned -90 degrees about x. The clamp limits the tilt to about
		/// 90 degrees either way from level. Example: with the grid upright, botdir is -forward and
		/// botangle is 0, so the dot product is 0 and the else branch gives min -90 and max 90.
		/// </summary>
		public virtual void CameraTilt (float angle)
		{
				Vector3 botdir = Quaternion.AngleAxis (-90, Vector3.right) * StateControl.gridCube.transform.up;
				float botangle = Vector3.Angle (botdir, -Vector3.forward);
				float max;
				float min;
				if (!(Vector3.Dot (botdir, Vector3.up) >= 0)) {
						max = 90 + botangle;
						min = -Mathf.Max (90 - botangle, 0);
				} else {
						max = Mathf.Max (90 - botangle, 0);
						min = -90 - botangle;
				}
				angle = Mathf.Clamp (angle, min, max);
				
				Vector3 target = transform.position;
				StateControl.gridCube.transform.RotateAround (target, Vector3.right, angle);
				RotateFloatingAround(target,Vector3.right,angle);
				BotTilt (angle);
		}

		/// <summary>
		/// `around` is the pivot point; the axis is always the bot's own up.
		/// </summary>
		public virtual void BotOrbit (float angle, Vector3 around)
		{
				Vector3 botup = transform.up;
				transform.RotateAround (around, botup, angle);
		}

		public virtual void BotOrbit (float angle)
		{
				BotOrbit (angle, transform.position);
		}

		public virtual void BotTilt (float angle, Vector3 around)
		{
				transform.RotateAround (around, Vector3.right, angle);
		}

		public virtual void BotTilt (float angle)
		{
				BotTilt (angle, transform.position);
		}

		/// <summary>
		/// Floating parts are placed under the holder before it is deactivated, so they hide with
		/// it. ShowFloating reactivates it first and then releases them.
		/// </summary>
		public virtual void HideFloating ()
		{
				AddFloatingToHolder ();
				StateControl.floatingHolder.SetActive (false);
		}

		public virtual void ShowFloating ()
		{
				StateControl.floatingHolder.SetActive (true);
				RemoveFloatingFromHolder ();
		}

		public virtual void RotateFloating (Quaternion rotation)
		{
				float angle;
				Vector3 axis;
				rotation.ToAngleAxis (out angle, out axis);
				RotateFloatingAround (transform.position, axis, angle);
		}

		/// <summary>
		/// Parents every floating part to the holder, moves the holder once and unparents them
		/// again, so all of them move as one rigid group.
		/// </summary>
		public virtual void RotateFloatingAround (Vector3 point, Vector3 axis, float angle)
		{
				AddFloatingToHolder ();
				StateControl.floatingHolder.transform.RotateAround (point, axis, angle);
				RemoveFloatingFromHolder ();
		}

		public virtual void RotateFloatingAround (Vector3 point, Quaternion rotation)
		{
				float angle;
				Vector3 axis;
				rotation.ToAngleAxis (out angle, out axis);
				RotateFloatingAround (point, axis, angle);
		}

		public virtual void TranslateFloating (Vector3 translation)
		{
				AddFloatingToHolder ();
				StateControl.floatingHolder.transform.position = StateControl.floatingHolder.transform.position + translation;
				RemoveFloatingFromHolder ();
		}

		/// <summary>
		/// Does nothing while the holder is inactive, because parts placed under an inactive holder
		/// would vanish.
		/// </summary>
		private void AddFloatingToHolder ()
		{
				if(!StateControl.floatingHolder.activeInHierarchy)
				{
						Debug.Log("Cannot AddFloatingToHolder");
						return;
				}
				foreach (PartControl p in floatingParts) {
						p.transform.parent = StateControl.floatingHolder.transform;
				}
		}

		/// <summary>
		/// Floating parts go back to the scene root, then visibility is recomputed for their new
		/// places.
		/// </summary>
		private void RemoveFloatingFromHolder ()
		{	
				if(!StateControl.floatingHolder.activeInHierarchy)
						return;
				foreach (PartControl p in floatingParts) {
						p.transform.parent = null;
				}
				CheckFloatingOcclusion ();
		}

		/// <summary>
		/// A part is hidden when its direction from the bot centre lies within about 37 degrees of
		/// -forward (dot above 0.8). Other parts are shown.
		/// </summary>
		public virtual void CheckFloatingOcclusion ()
		{
				Vector3 botcenter;
				botcenter = transform.position;
				float dotTest = 0.8f; 
				foreach (PartControl p in floatingParts) {
						if (Vector3.Dot ((p.transform.position - botcenter).normalized, -Vector3.forward) > dotTest) {
								p.Hide ();
						} else {
								p.Show ();
						}
				}
		}

		/// <summary>
		/// Remembers each part's current parent before reparenting to the bot. Call UnParentParts
		/// afterwards to put them back.
		/// </summary>
		public virtual void ParentPartsToControl ()
		{
				foreach (PartControl p in parts) {
						p.oldParent = p.transform.parent;
						p.transform.parent = transform;
				}
		}

		public virtual void UnParentParts ()
		{
    			foreach (PartControl p in parts) {
						p.transform.parent = p.oldParent;
				}
		}

        // stores a position and rotation in the backgroundPositions and backgroundRotations arrays for saving/loading later.  Note: since we can have multiple instances of the same object
        // names are not necessarily unique, and will not distinguish between instances.
        public virtual void SaveEnvironmentPositionAndRotation(int index, Vector3 position, Quaternion rotation) {
                // Indices outside the array are ignored without error.
                if (index >= 0 && index < activeBackgroundPositions.Length) {
                        activeBackgroundPositions [index] = position;
                        activeBackgroundRotations [index] = rotation;
                }                              
        }

		public virtual void ClearAllAppendages ()
		{
				for (int i = 0; i < this.parts.Count; i++) {
						this.parts [i].ClearAppendages ();
				}
		}

		public virtual void UnHoverAll ()
		{
		    for (int i = 0; i < floatingParts.Count; i++)
		    {
		        floatingParts[i].UnHover();
		    }
		}
}
