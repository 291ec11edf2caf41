/*
 * Runs a home screen with two horizontal rows of cubes, one for creations and one for blueprints,
 * that the user swipes and taps, and it plays the animated moves into and out of the editor. Touch
 * picks which row a single tracked finger drives. Move then scrolls that row sideways or both rows
 * vertically, and End averages the release speed and may make the other row active. Tap deletes,
 * copies, centres or launches a cube, or switches rows. Update runs inertia, edge rubber-banding
 * and at most one curve transition per frame, and hands off between frames through the
 * enterEditor, exitEditor and finishAlign flags. Entering runs Center, then EnterCube, then
 * enterEditor; leaving runs ExitEditor, then finishAlign, then ExitCube, then exitEditor.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class SelectorController : Controller {
	
	/// <summary>
	/// The two rows this controller moves; Start makes creationSelector the first active row.
	/// </summary>
	public Selector creationSelector,
					blueprintSelector;
	public SelectorGridAnim selectorAnim;
					
    /// <summary>
    /// activeSelector is the row that has focus. lastActiveSelector lets Update toggle the
    /// blueprint buttons only on the frame the active row changes.
    /// </summary>
    public Selector activeSelector,
					lastActiveSelector;
	
	/// <summary>
	/// Row moved by activeFinger, chosen in Touch from the finger's screen height; it can differ
	/// from activeSelector.
	/// </summary>
	Selector fingerSelector;
	
	//Camera alignment.
	Finger activeFinger = null;
	
	bool aligning = false;
	/// <summary>
	/// Set together by ExitEditor and played by Update, which clears both when the rotation curve
	/// reaches 1 and then raises finishAlign.
	/// </summary>
	Curve alignCurveRot;
	Curve alignCurvePos;
	public float alignTime;
	
	//Centering behavior.
	bool centering = false,
		 enterAfterCenter = false;
	/// <summary>
	/// Non-null while a centring move runs; when it ends, Update calls EnterCube(centerIndex).
	/// </summary>
	Curve centerCurve;
	int centerIndex;
	public float centerTime;
	
	//Zooming in on cubes.
	public bool zooming = false;
	/// <summary>
	/// Direction of the current or last zoom. It stays true after a zoom-in ends until ExitCube
	/// clears it, which keeps Update's row retightening and GUI fading paused while the editor is
	/// shown.
	/// </summary>
	bool zoomingIn;
	Curve zoomCurve;
	public float zoomTime;
	
	//Loop trackers.
	int activeIndex;
	/// <summary>
	/// Soft follow: while centerOnIndex is set, Update eases the active row toward cube lerpIndex
	/// without entering it; every fresh touch clears it.
	/// </summary>
	bool centerOnIndex = false;
	int lerpIndex;
	
	//Inertia variables.
	Vector3 velocity = Vector3.zero;
	/// <summary>
	/// Horizontal row speed in world units per frame, smoothed in Move and multiplied by inertia
	/// each frame in Update. From 1, it falls to about 0.28 after 10 frames and below 0.01 after 37
	/// frames, where Update stops it.
	/// </summary>
	float xVelocity = 0;
	float inertia = 0.88f,
		  drag = 10;
	/// <summary>
	/// Collects the horizontal part of each Move delta; End reads the average and clears it.
	/// </summary>
	DeltaSample velocitySample;
	
	//State triggers.
	bool enterEditor = false,
		 exitEditor = false,
		 finishAlign = false;
	
	//Button info.
	public ButtonPane newButton,
					  deleteButton;
	/// <summary>
	/// Icons shown on each creation cube while delete or copy mode is on.
	/// </summary>
	public Texture2D creationDeleteTexture;
	public ButtonPane copyButton;
	public Texture2D creationCopyTexture;
	public Texture2D blueprintNewTexture;
	
	/// <summary>
	/// Delete and copy modes exclude each other, because Touch turns one on only while the other is
	/// off.
	/// </summary>
	bool deleting = false,
		 copying = false;
		 
	//Blueprint helpers.
	bool tapSwap = false,
		 enteringBlueprint = false;
	/// <summary>
	/// Blueprint chosen in Tap, handed to the bot control when the editor opens.
	/// </summary>
	int blueprintID;
	
	public ButtonPane logo;
	
	/// <summary>
	/// Blends the physical scaling toward 1. For example, physical scaling 1.4 with a dampen of 0.5
	/// gives buttonScaling 1.2.
	/// </summary>
	public float buttonScaleDampen = 1;
	float buttonScaling = 1;
	
	//If a camera angle change is in progress.
	float zOffsetAddition = 1;
	
	/// <summary>
	/// Set by ExitEditor; the exitEditor step deletes the zoomed cube once the zoom-out ends, then
	/// clears it.
	/// </summary>
	public bool deleteAfterTrans;
	
	/// <summary>
	/// Z value a row takes when the camera is a full row spacing or more away from it.
	/// </summary>
	public float inactiveFade = 1;
	
	public GameObject selectorGUI;
	
	public ButtonPane helpButton,
					  musicButton;
					
	/// <summary>
	/// Real time at the start of this controller's Update; Center uses it to delay its curve by the
	/// time already spent in the frame.
	/// </summary>
	float frameStart;
	
	/// <summary>
	/// velocitySample and activeSelector must exist before Update and the touch handlers run. The
	/// music button shows its alternate texture when music starts off.
	/// </summary>
	public virtual void Start () {
		activeSelector = creationSelector;
		velocitySample = new DeltaSample(5);
		
		if(!StateControl.musicPlayer.musicOn) musicButton.SetAltTexture();
	}
	
	public virtual void Update () {
	
		// Center, called later in the frame from a touch handler, measures its delay from this
		// point.
		frameStart = Time.realtimeSinceStartup;
		
		//Set focus selector.
		Selector inactiveSelector = activeSelector == creationSelector ? blueprintSelector : creationSelector;
		
		//Update buttons based on physical screen size.
		float physicalScaling = newButton.GetPhysicalScaling();
		// Button size for this frame, passed to every ButtonsOn call.
		buttonScaling = 1 + ((physicalScaling - 1) * buttonScaleDampen);
		
		//Based on button scaling, compensate sizing on more square screens.
		zOffsetAddition = -12 * (physicalScaling - 1);
		
		// lerpSpeed stays 0 while zooming or while a finger is held, and Lerp with t = 0 returns
		// its start. So row retightening, soft centring and edge pull-back all stand still then.
		// At 60 fps, lerpSpeed 7 gives t ≈ 0.117, which closes about 12% of the gap each frame.
		float lerpSpeed = 0;
		
		if(!zooming && !zoomingIn) {
			//Retighten gridanim if not interacting with finger.
			if(activeFinger == null) {	
				lerpSpeed = 7;
				// yLerp is how far the active row's centre should move toward the camera height
				// this frame. Both rows get the same shift, so their vertical spacing is kept.
				float yLerp = Mathf.Lerp(activeSelector.transform.position.y + activeSelector.center.y, StateControl.editorCamera.transform.position.y, Time.deltaTime * lerpSpeed) - (activeSelector.transform.position.y + activeSelector.center.y);
				var creationPos = creationSelector.transform.position;
				creationPos.y = (creationPos.y + yLerp);
				creationSelector.transform.position = creationPos;
				var blueprintPos = blueprintSelector.transform.position;
				blueprintPos.y = (blueprintPos.y + yLerp);
				blueprintSelector.transform.position = blueprintPos;
			}
			
			//Center on model.
			if(centerOnIndex) {
				// Negating the cube's x brings that cube under the camera. The clamp uses the same
				// limits as the bounds step below, so the two do not pull against each other.
				var targetX = Mathf.Clamp(-activeSelector.PositionOfIndex(lerpIndex).x, 
										   activeSelector.GetMinX() - activeSelector.center.x,
										   activeSelector.GetMaxX() - activeSelector.center.x);
				var xLerpPos = Mathf.Lerp(activeSelector.transform.position.x, targetX, Time.deltaTime * lerpSpeed);
				
				//Lerp grid anim.
				var activePos = activeSelector.transform.position;
				activePos.x = xLerpPos;
				activeSelector.transform.position = activePos;
			}
			//Perform inertia of traditional grid.
			else {
				if(activeFinger == null) {
					// Inertia runs only while speed is above 0.01 and the finger's row sits
					// strictly inside its limits. At or past a limit, the bounds step below takes
					// over.
					if(!(Mathf.Abs(xVelocity) <= 0.01f)) 
						if(!(fingerSelector.transform.position.x + fingerSelector.center.x >= fingerSelector.GetMaxX())) 
							if(!(fingerSelector.transform.position.x + fingerSelector.center.x <= fingerSelector.GetMinX())) {
								xVelocity *= inertia;
								var fingerPos = fingerSelector.transform.position;
								fingerPos.x = fingerPos.x + xVelocity;
								fingerSelector.transform.position = fingerPos;
							}
				}
			}
		}
		
		//Keeps selectors close if not interacting with finger.
		if(creationSelector != fingerSelector || activeFinger == null) {
			//Selector bounds.
			if(!(creationSelector.transform.position.x + creationSelector.center.x <= creationSelector.GetMaxX())) {
				var boundPos = creationSelector.transform.position;
				boundPos.x = Mathf.Lerp(boundPos.x, creationSelector.GetMaxX() - creationSelector.center.x, Time.deltaTime * lerpSpeed);
				creationSelector.transform.position = boundPos;
				//If the creation selector is hitting a boundary, cancel current velocity.
				if(creationSelector == fingerSelector) { velocity = Vector3.zero; xVelocity = 0; }
			}
			if(!(creationSelector.transform.position.x + creationSelector.center.x >= creationSelector.GetMinX())) {
				var boundPos = creationSelector.transform.position;
				boundPos.x = Mathf.Lerp(boundPos.x, creationSelector.GetMinX() - creationSelector.center.x, Time.deltaTime * lerpSpeed);
				creationSelector.transform.position = boundPos;
				if(creationSelector == fingerSelector) { velocity = Vector3.zero; xVelocity = 0; }
			}
		}
		if(blueprintSelector != fingerSelector || activeFinger == null) {
			if(!(blueprintSelector.transform.position.x + blueprintSelector.center.x <= blueprintSelector.GetMaxX())) {
				var boundPos = blueprintSelector.transform.position;
				boundPos.x = Mathf.Lerp(boundPos.x, blueprintSelector.GetMaxX() - blueprintSelector.center.x, Time.deltaTime * lerpSpeed);
				blueprintSelector.transform.position = boundPos;
				if(blueprintSelector == fingerSelector) { velocity = Vector3.zero; xVelocity = 0; }
			}
			if(!(blueprintSelector.transform.position.x + blueprintSelector.center.x >= blueprintSelector.GetMinX())) {
				var boundPos = blueprintSelector.transform.position;
				boundPos.x = Mathf.Lerp(boundPos.x, blueprintSelector.GetMinX() - blueprintSelector.center.x, Time.deltaTime * lerpSpeed);
				blueprintSelector.transform.position = boundPos;
				if(blueprintSelector == fingerSelector) { velocity = Vector3.zero; xVelocity = 0; }
			}
		}		
		
		//If user hits tile after camera has moved out of grid selector, enter editor.
		if(enterEditor) {
			// Runs on the frame after the zoom-in ends, because the zoom step sets enterEditor
			// only after this point in Update.
			Mixpanel.LogHomeScreenClick("enter grid");
			
			//Cubes should stay in grid mode after return.
			DisableCubes();
			
			activeSelector.FadeThumbnailOut(activeSelector.zoomIndex, alignTime * 1);
			
			//Non-Blueprint creation.
			if(!enteringBlueprint) {
				// A normal creation opens by its parsed model ID. A blueprint creation was already
				// started in Tap, so that branch only shows the editor, selects the structure and
				// applies the blueprint material and ID.
				StateControl.EnterEditor(UnityBuiltins.parseInt(activeSelector.modelIDs[activeSelector.zoomIndex]));
				((GridAnim)(activeSelector.cubes[activeSelector.zoomIndex].GetComponent(typeof(GridAnim)))).TilesOff();
			} else {
				StateControl.ShowEditor();
				StateControl.SetActiveStructure(UnityBuiltins.parseInt(activeSelector.modelIDs[activeSelector.zoomIndex]), true);
				StateControl.correctZoom = true;
				StateControl.activeBotControl.ApplyBlueprintMaterial();
				StateControl.activeBotControl.blueprintID = blueprintID;
				enteringBlueprint = false;
			}
			enterEditor = false;
		}
		
		//Check if cube animations can be fully toggled off after zoom out.
		if(exitEditor) {
			((GridAnim)(activeSelector.cubes[activeSelector.zoomIndex].GetComponent(typeof(GridAnim)))).TilesOff();
			// Set when a zoom-out ends; the zoomed cube's tiles are turned off on the next frame.
			exitEditor = false;
			
			if(deleteAfterTrans) {
				StateControl.DeleteStructure(UnityBuiltins.parseInt(activeSelector.modelIDs[activeSelector.zoomIndex]));
				activeSelector.DeleteCube(activeSelector.zoomIndex);
				deleteAfterTrans = false;
			}
		}
		
		//Check if the zoom out has been completed.
		if(finishAlign) {
			ExitCube();
			// Set when the camera realignment ends; ExitCube then starts the zoom back out to the
			// grid.
			finishAlign = false;
		}
		
		//Conduct camera centering curve.
		if(centerCurve != null) {
			var originalY = activeSelector.transform.position.y;
			
			var v3 = centerCurve.VVector3();
			var activePos = activeSelector.transform.position;
			activePos.x = v3.x;
			activePos.y = v3.y;
			activeSelector.transform.position = activePos;
			
			var inactivePos = inactiveSelector.transform.position;
			// The inactive row gets the same y change as the active row, so both rows slide
			// together during centring.
			inactivePos.y = inactivePos.y + (activeSelector.transform.position.y - originalY);
			inactiveSelector.transform.position = inactivePos;
			
			if(centerCurve.Position() >= 1) {
				centerCurve = null;
				centering = false;
				// When the centring ends, the zoom into the centred cube starts at once.
				EnterCube(centerIndex);
			}
		}
		//Conduct transition curve.
		else if(alignCurveRot != null) {
			var curveRot = alignCurveRot.VQuaternion();
			var curvePos = alignCurvePos.VVector3();
			StateControl.activeBotControl.CameraRotateTo(curveRot);
			// Moves the bot by the gap between its current position and the curve's point, so it
			// lands on StateControl.origin when the curve ends.
			StateControl.activeBotControl.CameraTranslate(curvePos - StateControl.activeBotControl.transform.position);
			
			//End transition.
			if(alignCurveRot.Position(Time.time) >= 1) {
				
				alignCurveRot = null;
				alignCurvePos = null;
				aligning = false;
				finishAlign = true;
				
				//Enable disabled cube.
				creationSelector.EnableCube(activeIndex);
				
	       		StartCoroutine(creationSelector.thumbnailContainer.UpdateThumbnail(
	       			StateControl.activeBotControl.modelID.ToString(), true, true));
	       			
				creationSelector.UpdateThumbnails();
				
				StateControl.EndEnvironmentAnimations();
			}
		}
		//Conduct zoom transition.
		else if(zooming) {
			if(creationSelector == activeSelector) {
				// The active row focuses while the other row fades, with the fade direction
				// argument set by which row is active.
				creationSelector.Focus(zoomCurve.Position(Time.time), zoomingIn);
				blueprintSelector.Fade(zoomCurve.Position(Time.time), -1, zoomingIn);
			} else {
				blueprintSelector.Focus(zoomCurve.Position(Time.time), zoomingIn);
				creationSelector.Fade(zoomCurve.Position(Time.time), 1, zoomingIn);
			}
			
			//End of zoom clean-up.
			if(zoomCurve.Position(Time.time) >= 1) {
				zoomCurve = null;
				zooming = false;
				activeSelector.StopFocus();
				if(zoomingIn) {
					// For a blueprint, the editor is shown later by the enterEditor step instead.
					// Either way, entering waits one frame for that flag.
					if(!enteringBlueprint) StateControl.ShowEditor(false);
					enterEditor = true;
				}
				else exitEditor = true;
			}
		}
		
		//Perform GUI fading based on Y distance from editor camera.
		if(!zooming && !zoomingIn) { 
			// ySeparation is the vertical gap between the two rows' centres. bigT goes from 0 with
			// the camera level with the blueprint row to 1 at a full gap away. With a gap of 10
			// and a distance of 4, bigT is 0.4, so the blueprint z is 0.4·inactiveFade +
			// 0.6·(zOffset + zOffsetAddition).
			var ySeparation = Mathf.Abs(blueprintSelector.center.y - creationSelector.center.y);
			
			var bigDist = Mathf.Abs(StateControl.editorCamera.transform.position.y - (blueprintSelector.transform.position.y + blueprintSelector.center.y));
			var bigT = Mathf.Min(bigDist, (ySeparation)) / (ySeparation);
			
			//Gradually make blueprint constraints translucent.
			var blueprintZOffset = blueprintSelector.zOffset + zOffsetAddition;
			var blueprintZ = bigT * inactiveFade + (1 - bigT) * (blueprintZOffset);
					
			var blueprintPos = blueprintSelector.transform.position;
			blueprintPos.z = blueprintZ;
			blueprintSelector.transform.position = blueprintPos;
			
			var smallDist = StateControl.editorCamera.transform.position.y - (creationSelector.transform.position.y + creationSelector.center.y);
			// The creation row uses the same distance ratio, scaled straight to inactiveFade.
			var smallT = (Mathf.Min((Mathf.Abs(smallDist)), ySeparation) / (ySeparation)) * inactiveFade;
			
			var creationPos = creationSelector.transform.position;
			creationPos.z = smallT;
			creationSelector.transform.position = creationPos;
			
			var delta = 18;
			
			//Gradually make GUI translucent.
			var alpha = 1 - Mathf.Min(-smallDist / delta, 1);
			newButton.SetPaneAlpha(alpha);
			deleteButton.SetPaneAlpha(alpha);
			copyButton.SetPaneAlpha(alpha);
			logo.SetPaneAlpha(alpha);
		}
		
		//Close blueprint buttons when not using them.
		if(activeSelector != lastActiveSelector)
			if(activeSelector == blueprintSelector) blueprintSelector.ButtonsOn(true, buttonScaling);
			else blueprintSelector.ButtonsOff();
		lastActiveSelector = activeSelector;
		
		//Disable blueprint stuff when one is not selected.
		if(centerCurve == null && !zoomingIn)  {
			blueprintSelector.FramesOff();
			creationSelector.FramesOn();
		}
		
		//Disable new creation button when too many creations are saved.
		if(StateControl.creationIDs.Count >= StateControl.maxCreations) newButton.SetAltTexture(); else newButton.ResetTexture();
		
		if(StateControl.CreationListEmpty()) {
			deleteButton.SetInactiveTexture();
			copyButton.SetInactiveTexture();
		} else {
			deleteButton.SetActiveTexture();
			copyButton.SetActiveTexture();
		}
	}
	
	/// <summary>
	/// Returns false to leave the touch to others when not in selector mode, when help is open or
	/// when catchOrder &gt; 0. During any transition it consumes the touch and drops the tracked
	/// finger. Otherwise buttons are checked in the order new, help, music, delete, copy; any other
	/// touch becomes the tracked finger if none is held.
	/// </summary>
	public override bool Touch(Finger finger, int catchOrder) {
	
		//Prevent touches while animation is occurring.
		if(StateControl.mode != Modes.SELECTOR
			|| HelpController.helpActive
			|| catchOrder > 0) return false;
		else if(zooming 
			|| centerCurve != null 
			|| alignCurveRot != null) {
			activeFinger = null;
			return true;
		} else {
			//On fresh touch, centering should be false, since swapping from inverted selectors invokes centering.
			if(StateControl.mode == Modes.SELECTOR) centerOnIndex = false;
		
			//Check new cube button.
			if(StateControl.mode == Modes.SELECTOR && newButton.Hit(finger.position)) {
				Mixpanel.LogHomeScreenClick("new");
				//Find the closest, non-occluded position to the center.
				var insertIndex = creationSelector.IndexOfPosition(0);
				if(StateControl.NewCreation(false, insertIndex)) {
					creationSelector.InsertCube(insertIndex);	
					Center(insertIndex);
					activeIndex = insertIndex;
					
					//Deactivate delete mode.
					if(deleting) {
						deleting = false;
						deleteButton.ResetTexture();
						creationSelector.ButtonsOff();
					}
					if(copying) {
						copying = false;
						copyButton.ResetTexture();
						creationSelector.ButtonsOff();
					}
				}
				
				return true;
			}
			else if(StateControl.mode == Modes.SELECTOR && helpButton.Hit(finger.position)) {
				return true;
			}
			else if(StateControl.mode == Modes.SELECTOR && musicButton.Hit(finger.position)) {
				if(StateControl.musicPlayer.musicOn) {
					StateControl.musicPlayer.MusicOff();
					Mixpanel.LogHomeScreenClick("music off");
					musicButton.SetAltTexture();
				} else {
					StateControl.musicPlayer.MusicOn();
					Mixpanel.LogHomeScreenClick("music on");
					musicButton.ResetTexture();
				}
				
				// The music choice is saved right away through the settings GUI.
				StateControl.gui.settingsGUI.SaveSettings();
				return true;
			}
			else if(StateControl.mode == Modes.SELECTOR && deleteButton.Hit(finger.position) && !copying && !StateControl.CreationListEmpty()) {
				if(!deleting) {
					deleting = true;
					deleteButton.SetAltTexture();
					Mixpanel.LogHomeScreenClick("delete");
					creationSelector.ButtonsOn(creationDeleteTexture, buttonScaling);
				} else {
					deleting = false;
					deleteButton.ResetTexture();
					creationSelector.ButtonsOff();
				}
				
				return true;
			}
			else if(StateControl.mode == Modes.SELECTOR && copyButton.Hit(finger.position) && !deleting && !StateControl.CreationListEmpty()) {
				if(!copying) {
					copying = true;
					copyButton.SetAltTexture();
					Mixpanel.LogHomeScreenClick("duplicate");
					creationSelector.ButtonsOn(creationCopyTexture, buttonScaling);
				} else {
					copying = false;
					copyButton.ResetTexture();
					creationSelector.ButtonsOff();
				}
				
				return true;
			} else {
				// A second finger is ignored while one is tracked. A new drag resets both
				// velocities so it doesn't inherit the last fling.
				if(!zooming && activeFinger == null) {
					activeFinger = finger;
					velocity = Vector3.zero;
					xVelocity = 0;
					
					//Determine which row to control.
					var deadZone = 0.2F;
					if(activeSelector == creationSelector) {
						// The dead zone is 20% of the screen height. With a 1000-pixel screen and
						// the creation row active, a finger with y under 200 drives the blueprint
						// row. With the blueprint row active, a finger with y over 800 drives the
						// creation row.
						if(!(finger.position.y >= deadZone * Screen.height)) fingerSelector = blueprintSelector;
						else fingerSelector = creationSelector;
					}
					if(activeSelector == blueprintSelector) {
						if(!(finger.position.y <= Screen.height - deadZone * Screen.height)) fingerSelector = creationSelector;
						else fingerSelector = blueprintSelector;
					}
				}
				
				return true;
			}
		}
	}
	
	//Touching a cube will zoom into it.
	public override bool Tap(Finger finger, int catchOrder) {
		
		if(finger == activeFinger) {
			
			var tapIndex = activeSelector.ModelAtPosition(finger.position);
			
			var inactiveSelector = activeSelector == creationSelector ? blueprintSelector : creationSelector;
			var inactiveIndex = inactiveSelector.ModelAtPosition(finger.position);
			
			// The delete and copy targets come from this separate hit lookup with the extra flag
			// set, not from tapIndex.
			var plusIndex = activeSelector.ModelAtPosition(finger.position, true);
			
			if(deleting && plusIndex != -1) {
				if(activeSelector == creationSelector) {
					StateControl.DeleteStructure(UnityBuiltins.parseInt(activeSelector.modelIDs[plusIndex]));
					activeSelector.DeleteCube(plusIndex);
					deleteButton.ResetTexture();
					deleting = false;
					creationSelector.ButtonsOff();
					Mixpanel.LogDeleteConfirmed();
					StateControl.guiAudio.Play("delete_model");
				}
			} else if(copying && plusIndex != -1) {
				if(activeSelector == creationSelector) {
					// The copy is inserted just after its source: copying at index 2 puts the new
					// cube at 3 and soft-follows index 3 without entering it.
					StateControl.CopyCreation(activeSelector.modelIDs[plusIndex], plusIndex);
					activeSelector.InsertCube(plusIndex + 1);
					centerOnIndex = true;
					lerpIndex = plusIndex + 1;
					copyButton.ResetTexture();
					copying = false;
					creationSelector.ButtonsOff();
					Mixpanel.LogDuplicateConfirmed();
					StateControl.guiAudio.Play("delete_model");
				}
			}
			else {
				if(tapIndex != -1) {
					if(activeSelector == creationSelector && !deleting && !copying) {
						Center(tapIndex);
						activeIndex = tapIndex;
					} else if(activeSelector == blueprintSelector) {
						//Launch blueprint.
						if(StructureLoader.GetBlueprintIDFromName(blueprintSelector.modelIDs[tapIndex]) != -1
							&& InventoryPermissions.IsBlueprintPermitted(blueprintSelector.modelIDs[tapIndex])) {
							activeSelector = creationSelector;
							StateControl.guiAudio.Play("tiny_click");
							var insertIndex = creationSelector.IndexOfPosition(0);
							blueprintID = StructureLoader.GetBlueprintIDFromName(blueprintSelector.modelIDs[tapIndex]);
							StateControl.StartBlueprintConstruction(blueprintID, insertIndex);
							creationSelector.InsertCube(insertIndex);	
							Center(insertIndex, centerTime * 2);
							activeIndex = insertIndex;
							enteringBlueprint = true;
							tapSwap = true;
							
							Mixpanel.LogBlueprintClick(blueprintSelector.modelIDs[tapIndex]);
						
						//Try to buy this creation!
						} else {
							// If the blueprint is not usable, the buy pane opens, and
							// PurchaseCallback unlocks it on success.
							StateControl.OpenBuyPane(blueprintSelector.modelIDs[tapIndex], PurchaseCallback);
						}
					}
					
					// A tap on a cube in the active row that missed the buttons turns off any
					// delete or copy mode.
					if(deleting) {
						deleteButton.ResetTexture();
						deleting = false;
						creationSelector.ButtonsOff();
					}
					if(copying) {
						copyButton.ResetTexture();
						copying = false;
						creationSelector.ButtonsOff();
					}
					
					return true;
				}
				else if(inactiveIndex != -1) {
					// A tap on the other row makes it active and soft-follows the tapped cube.
					// tapSwap stops End from reversing this on release.
					activeSelector = inactiveSelector;
					StateControl.guiAudio.Play("tiny_click");
					tapSwap = true;
					centerOnIndex = true;
					lerpIndex = inactiveIndex;
					
					//Show special 
					if(activeSelector == blueprintSelector) {
						Mixpanel.LogHomeScreenClick("blueprints", blueprintSelector.modelIDs[lerpIndex]);
						selectorGUI.SetActive(false);
						blueprintSelector.ButtonsOn(blueprintNewTexture, buttonScaling);
					}
					else {
						selectorGUI.SetActive(true);
						blueprintSelector.ButtonsOff();
					}
				}
			}
		}
		
		return false;
	}
	
	public virtual void PurchaseCallback(string kitId, bool success) {
		if(success) UnlockKit(kitId);
	}

	/// <summary>
	/// Refreshes the blueprint thumbnails, then finds the kit's cube. It writes the ID into both ID
	/// lists, loads its thumbnail from Resources under "Thumbnails/", and swaps the cube's texture
	/// only in selector mode. A cube already mid-swap is left alone.
	/// </summary>
	public virtual void UnlockKit(string kitId) {
		blueprintSelector.UpdateThumbnails();
		var index = blueprintSelector.modelIDs.IndexOf(kitId);
		if(index != -1) {
			//Don't swap if an in-transition cube.
			if(((SelectorCube)blueprintSelector.cubes[index].GetComponent(typeof(SelectorCube))).swapping) return;
			
			string newID = kitId;
			blueprintSelector.modelIDs[index] = newID;
                 
			Texture2D tex = Resources.Load("Thumbnails/" + newID) as Texture2D;
			
			//Update thumbnail container and appropriate selector cube class.
			blueprintSelector.thumbnailContainer.modelIDs[index] = newID;
			blueprintSelector.thumbnailContainer.UpdateThumbnail(newID, tex);
			
			//Swap cube texture.
			if(StateControl.mode == Modes.SELECTOR) StartCoroutine(((SelectorCube)blueprintSelector.cubes[index].GetComponent(typeof(SelectorCube))).SwapTexture(tex, true));
		}
	}
	
	public override bool Move(Finger finger, int catchOrder) {
	
		//Delta of a finger must fall on the current creation selector first.
		if(finger == activeFinger) {
			// Projects the current and previous finger positions onto a plane through the row's
			// centre, so the drag is measured in world units.
			var gridPlane = new Plane(-Vector3.forward, fingerSelector.center);
			var currentPos = Util.GetPointInPlane(gridPlane, finger.position);
			var lastPos = Util.GetPointInPlane(gridPlane, finger.position - finger.deltaPosition);
			var deltaPos = currentPos - lastPos;
			
			//Commit to horizontal or vertical scrolling once movement occurs.
			if(velocity == Vector3.zero && lastPos != currentPos) {
				// The axis is chosen on the first movement and held until the next Touch. A
				// direction whose dot product with up is under 0.8 in magnitude, more than about
				// 37° off vertical, scrolls horizontally. The direction (0.6, 0.8) gives exactly
				// 0.8, so it scrolls vertically.
				if(Mathf.Abs(Vector3.Dot(Vector3.up, (currentPos - lastPos).normalized)) < 0.8f) velocity.x = Mathf.Sign((currentPos - lastPos).x);
				else velocity.y = Mathf.Sign((currentPos - lastPos).y);
			}
			
			if(velocity.x != 0) {
				var dragDist = 20;
				// Drag resistance past a limit: being d units past scales the delta by max(0, 1 −
				// d/20). At 5 units past, the finger moves the row at 0.75 speed; at 20 or more
				// the row stops.
				if(fingerSelector.transform.position.x + fingerSelector.center.x > fingerSelector.GetMaxX())
					deltaPos *= Mathf.Max(0, 1 - (fingerSelector.transform.position.x + fingerSelector.center.x - fingerSelector.GetMaxX()) / dragDist);
				if(fingerSelector.transform.position.x + fingerSelector.center.x < fingerSelector.GetMinX())
					deltaPos *= Mathf.Max(0, 1 + (fingerSelector.transform.position.x + fingerSelector.center.x - fingerSelector.GetMinX()) / dragDist);
					
				var fingerPos = fingerSelector.transform.position;
				fingerPos.x = fingerPos.x + deltaPos.x;
				fingerSelector.transform.position = fingerPos;
				
				// Smoothing that favours recent speed: a previous 0.4 and a delta of 0.8 give 0.5.
				xVelocity = 0.25F * deltaPos.x + 0.75F * xVelocity;
			} else {
				var creationPos = creationSelector.transform.position;
				// Vertical drags move both rows by half the finger's delta, keeping their spacing.
				creationPos.y = (creationPos.y + ((deltaPos.y) * 0.5F));
				creationSelector.transform.position = creationPos;
				var blueprintPos = blueprintSelector.transform.position;
				blueprintPos.y = (blueprintPos.y + ((deltaPos.y) * 0.5F));
				blueprintSelector.transform.position = blueprintPos;
			}
			
			// The horizontal part is sampled even while the drag is locked vertical.
			velocitySample.AddSample(new Vector3(deltaPos.x, 0, 0));
			
			return true;
		}
		return true;
	}
	
	/// <summary>
	/// A resting finger runs Move with a near-zero delta, so xVelocity shrinks by about 0.75 per
	/// call and the samples pull the release average toward zero.
	/// </summary>
	public override bool Stationary(Finger finger, int catchOrder) { return Move(finger, catchOrder); }
	
	public override bool End(Finger finger, int catchOrder) {
	
		//Grid can only move with its most recent finger.
		if(finger == activeFinger) {
			
			activeFinger = null;
			
			//Sample velocity for one frame to get final average release velocity.
			velocity = velocitySample.GetAverage();
			velocitySample.ResetSamples();
			
			//Smarter release detection, shows grid animation selector on release rubbing against either selector edge.
			//Don't grid swap on tap interaction.
			if(!zooming && !tapSwap) {
				var camPosY = StateControl.editorCamera.transform.position.y;
			
				var nextSelector = activeSelector == creationSelector ? blueprintSelector : creationSelector;
				
				var activeDist = Mathf.Abs(camPosY - (activeSelector.transform.position.y + activeSelector.center.y));
				var deactiveDist = Mathf.Abs(camPosY - (nextSelector.transform.position.y + nextSelector.center.y));
				var totalDist = Mathf.Abs((activeSelector.transform.position.y + activeSelector.center.y) - (nextSelector.transform.position.y + nextSelector.center.y));
				
				// Swaps rows when the camera is more than 20% of the row gap from the active row
				// but less than a full gap from the other row. With a gap of 10, distances of 3
				// and 7 swap; a distance of 1 from the active row stays.
				if(!(activeDist <= totalDist * 0.2F) && !(deactiveDist >= totalDist)) {
					activeSelector = nextSelector;
					StateControl.guiAudio.Play("tiny_click");
					xVelocity = 0;
					
					if(activeSelector == blueprintSelector) {
						selectorGUI.SetActive(false);
						blueprintSelector.ButtonsOn(blueprintNewTexture, buttonScaling);
					}
					else {
						selectorGUI.SetActive(true);
						blueprintSelector.ButtonsOff();
					}
				}
			}
			
			//Deactivate delete mode if swapping active selector.
			if(deleting && activeSelector != creationSelector) {
				deleting = false;
				deleteButton.ResetTexture();
				creationSelector.ButtonsOff();
			}
			if(copying && activeSelector != creationSelector) {
				copying = false;
				copyButton.ResetTexture();
				creationSelector.ButtonsOff();
			}
			
			// Cleared so the next touch can swap rows by distance again.
			tapSwap = false;
		}

		return true;
	}
	
	public override bool Cancel(Finger finger, int catchOrder) { return End(finger, catchOrder); }
	
	public virtual void EnterCubeWithID(int id) {
		// IDs are stored as strings, so the number is converted before the lookup; an unknown ID
		// gives IndexOf's −1.
		var index = creationSelector.modelIDs.IndexOf(id.ToString());
		EnterCube(index);
	}
	
	public virtual void EnterCube(int index) {
		// Records which cube is being entered and saves the row's position, which ExitCube later
		// uses as the zoom-out target. The zoom runs from there to StateControl.origin with a slow
		// start.
		activeSelector.zoomIndex = index;
		zooming = true;
		zoomingIn = true;
		
		//Store origin position.
		activeSelector.originalPos = activeSelector.transform.position;
		
		zoomCurve = new LinearInterpol(activeSelector.transform.position, StateControl.origin, zoomTime);
		zoomCurve.timeWarp = Interpol.SineSlowStart;
		
		activeSelector.StartFocus();
		
		selectorGUI.SetActive(false);
		
		musicButton.open = false;
		helpButton.open = false;
		//Build animation here.
		selectorAnim.Build();
		
		StateControl.guiAudio.Play("edit_enter");
	}
	
	/// <summary>
	/// The target x puts the cube under the camera. The target y comes out as 0 because the row's
	/// own y is subtracted from itself, so the row is also brought to height 0. The curve start is
	/// pushed back by the real time already spent in this frame, so called 4 ms in, it begins 0.004
	/// s after Time.time.
	/// </summary>
	public virtual void Center(int index, float time, bool enter) {
		centering = true;
		enterAfterCenter = enter;
		centerIndex = index;
		var v3 = activeSelector.transform.position;
		
		//Find ending location.
		v3.x = -activeSelector.PositionOfIndex(index).x;
		
		//Compensate for possible writhing.
		v3.y = v3.y - activeSelector.transform.position.y;
		
		//Get starting frame delta.
		var startTime = Time.time + (Time.realtimeSinceStartup - frameStart);
		
		centerCurve = new LinearInterpol(activeSelector.transform.position, v3, time, startTime);
		centerCurve.timeWarp = Interpol.SineSlowStartEnd;
	}
	
	/// <summary>
	/// Overloads default the duration to centerTime and enter to true.
	/// </summary>
	public virtual void Center(int index) { Center(index, centerTime, true); }
	public virtual void Center(int index, bool enter) {Center(index, centerTime, enter); }
	public virtual void Center(int index, float time) { Center(index, time, true); }
	
	/// <summary>
	/// Started by the finishAlign step. It focuses the row back at once, zooms it from its current
	/// position to the saved originalPos with a slow ending, re-enables the cubes and reopens the
	/// GUI. exitEditor is raised when the zoom ends.
	/// </summary>
	public virtual void ExitCube() {
		StateControl.ExitEditor();
		zooming = true;
		zoomingIn = false;
		
		UpdateAndPositionCubes();
		
		//Focus back in on selector.
		activeSelector.Focus(0, zoomingIn);
		
		//LinearInterpol: Easy Camera Path...
		zoomCurve = new LinearInterpol(activeSelector.transform.position, activeSelector.originalPos, zoomTime);
		zoomCurve.timeWarp = Interpol.SineSlowEnd;
		
		EnableCubes();
		
		creationSelector.ButtonsOff();
		
		selectorGUI.SetActive(true);
		
		musicButton.open = true;
		helpButton.open = true;
		
		//Build unbuild here.
		selectorAnim.UnBuild();
		
		StateControl.guiAudio.Play("edit_exit");
	}
	
	/// <summary>
	/// Starts the camera realignment that Update plays: rotation to identity and bot position to
	/// StateControl.origin, both over alignTime. deleteActive is kept until the zoom-out that
	/// follows has ended.
	/// </summary>
	public virtual void ExitEditor(bool deleteActive) {
		
		//Reset the bot control to origin.
		aligning = true;
		alignCurveRot = new SphericalInterpol(StateControl.activeBotControl.transform.rotation, Quaternion.identity, alignTime);
		alignCurveRot.timeWarp = Interpol.SineSlowStartEnd;
		
		//Put the bot position right in the center, since cubes start there.
		alignCurvePos = new LinearInterpol(StateControl.activeBotControl.transform.position, StateControl.origin, alignTime);
		alignCurvePos.timeWarp = Interpol.SineSlowStartEnd;
		
		//Trigger active thumbnail visible again.
		activeSelector.FadeThumbnailIn(activeSelector.zoomIndex, alignTime);
		
		deleteAfterTrans = deleteActive;
	}
	
	/// <summary>
	/// Applies to both rows in turn; DisableCubes and UpdateAndPositionCubes below do the same.
	/// </summary>
	public virtual void EnableCubes() {
		creationSelector.EnableCubes();
		blueprintSelector.EnableCubes();
	}
	
	public virtual void DisableCubes() {
		creationSelector.DisableCubes();
		blueprintSelector.DisableCubes();
	}
	
	public virtual void UpdateAndPositionCubes() {
		creationSelector.UpdateAndPositionCubes();
		blueprintSelector.UpdateAndPositionCubes();
	}
}
