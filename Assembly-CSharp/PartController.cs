/*
 * Routes finger gestures to parts of the active bot. A touch can open a poser gizmo, start posing
 * a part, grab it to move it, or rotate a part that is already grabbed. Each tracked finger has
 * one shared index into activeFingers, activeParts and poseParts, and those three lists change
 * together only through Add and Remove. A finger caught with catchOrder above zero waits in
 * listeningFingers until Move sees it holding a part, then goes back through Touch. Move and
 * Stationary drive the part each frame, and End releases it.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class PartController : Controller {

	private List<Finger> listeningFingers;
	/// <summary>
	/// Parallel lists: entry i of each describes the same finger, and poseParts[i] is true when
	/// that finger poses rather than drags.
	/// </summary>
	private List<Finger> activeFingers;
	private List<PartControl> activeParts;

	private List<bool> poseParts;

	/// <summary>
	/// Shared list index of the finger rotating a grabbed part, or -1 when there is none.
	/// </summary>
	private int rotatingGrabbedFinger;

	/// <summary>
	/// Finger whose grab Touch handed off; its next Move ends it instead of moving anything.
	/// </summary>
	private Finger passFinger;

	/// <summary>
	/// Radius in centimetres around the grabbed part's screen position within which an empty-space
	/// touch rotates that part.
	/// </summary>
	private float rotateGrabbedDist;

	private Poser gizmoPart;
	private Finger gizmoFinger;
	private Vector3 gizmoDirection;

	public PartController() {
		listeningFingers = new List<Finger>();
		activeFingers = new List<Finger>();
		activeParts = new List<PartControl>();
		poseParts = new List<bool>();

		rotatingGrabbedFinger = -1;

		rotateGrabbedDist = 2.5f;
	}

	public override bool Touch (Finger finger, int catchOrder) {
		return Touch(finger, catchOrder, null);
	}

	public virtual bool Touch (Finger finger, int catchOrder, PartControl partControl) {

		// && binds tighter than ||, so the camera check applies only to fingers holding no part,
		// while the listed modes reject every touch.
		if(finger.part == null && StateControl.movingCamera ||
		   StateControl.mode == Modes.DETAIL ||
		   StateControl.mode == Modes.REALIZER ||
		   StateControl.mode == Modes.SELECTOR ||
		   StateControl.mode == Modes.STARTUP)
		{
			return false;
		}

		// Secondary catches are only queued here; Move re-routes them once the finger carries a
		// part.
		if(catchOrder > 0) {
			listeningFingers.Add(finger);
			if (StateControl.activeBotControl != null) StateControl.activeBotControl.UnHoverAll();

			CloseOpenGizmos();
			return true;
		}

		// A gizmo hit takes precedence over picking a part.
		foreach(PartControl pc in StateControl.activeBotControl.parts) {
			if(pc.poser != null)
				if(pc.poser.TouchGizmo(finger)) {
					gizmoPart = pc.poser;
					gizmoFinger = finger;
					return true;
				}
		}

		if(partControl == null) {
			// The mask inverts the Displacer and Ignore layer bits, so every other layer can be
			// hit.
			partControl = Util.GetPartControlAtScreenPoint(finger.position, ~((1 << LayerMask.NameToLayer("Displacer")) | (1 << LayerMask.NameToLayer("Ignore"))));
		}

		if(partControl != null) {

			// A second touch on the only dragged part hands off the first finger rather than
			// starting another grab.
			if (activeFingers.Count == 1 && activeParts[0] == partControl) {
				passFinger = activeFingers[0];
				return false;
			}

			if(partControl.blueprint) {
				return false;
			}

			// Non-floating parts pass both floating checks; a floating part passes only if it has
			// a parent and is grounded.
			if (!partControl.inDrawer && !partControl.botControl.inSelector)
			if (!partControl.floating || partControl.parentPart != null)
				if (!partControl.floating || partControl.grounded)
					if (StateControl.mode == Modes.EDITOR) {
						
						// Climbing to the root makes the grab move the whole attached assembly.
						if(partControl.hovering) {
							while(partControl.parentPart != null) {
								partControl = partControl.parentPart;
							}
							Grab(partControl, finger);
							CloseOpenGizmos();
							return true;
						}
						else {
							StartPose(partControl, finger);
							StateControl.posing = true;
							StateControl.guiAudio.Play("object_select");
							StateControl.activeBotControl.UnHoverAll();
							return true;
						}
					}
			if(!partControl.inDrawer && partControl.floating && partControl.parentPart == null) {
				Grab(partControl, finger);
				StateControl.activeBotControl.UnHoverAll();
				CloseOpenGizmos();
				return true;
			}

		}
		else {
			// Example: with one drag, no posing and a touch 2 cm from the part, the touch rotates
			// it; at 3 cm it returns false. Pixels are truncated to an int before conversion.
			if(activeFingers.Count == 1 && CountPosing() == 0) {
				Vector3 screenPoint = StateControl.editorCamera.WorldToScreenPoint(activeParts[0].transform.position);
				screenPoint.z = 0;
				if(Util.PixelsToCm((int)Vector2.Distance(screenPoint,finger.position)) <= rotateGrabbedDist) {	
					RotateGrab(activeParts[0], finger);
					return true;
				}
				else {
					return false;
				}
			}
			if(activeFingers.Count == 1) {
				passFinger = activeFingers[0];
			}
		}
		if(StateControl.activeBotControl != null) StateControl.activeBotControl.UnHoverAll();

		CloseOpenGizmos();
		return false;
	}


	public virtual void CloseOpenGizmos() {
		foreach(PartControl pc in StateControl.activeBotControl.parts) {
			Poser poser = pc.poser;
			if(poser != null && poser.IsGizmoOpen()) poser.closeGizmo = true;
		}
	}

	public override bool Tap (Finger finger, int catchOrder) {

		if(catchOrder == 0 && StateControl.mode == Modes.EDITOR) {
			// Unknown fingers are still consumed; only a finger in activeFingers reaches the
			// part's Tap.
			int index = activeFingers.IndexOf(finger);
			if(index == -1) {
				index = listeningFingers.IndexOf(finger);
				if(index == -1)
					return true;
			}
			if(index >= 0 && index < activeParts.Count)
			if(activeParts[index] != null) {
				if (!activeParts[index].inDrawer)
				if(activeFingers.IndexOf(finger) != -1)
				activeParts[index].Tap();
			}
			return true;
		}

		return false;
	}
	public override bool Move(Finger finger, int catchOrder) {

		if(finger == passFinger) {
			End(finger, catchOrder);
			passFinger = null;
			return false;
		}

		// Once the gizmo closes, the finger is detached from it and carries on below.
		if(finger == gizmoFinger) {
			if(gizmoPart.IsGizmoOpen()) gizmoPart.MoveGizmo(finger);
			else {
				gizmoFinger = null;
				gizmoPart = null;
			}
		}

		int index = activeFingers.IndexOf(finger);
		if(index == -1) {
			// A listening finger that now carries a part is reprocessed as a primary touch.
			if(listeningFingers.IndexOf(finger) != -1 && finger.part != null) {
				listeningFingers.Remove(finger);
				return Touch(finger, 0, finger.part);
			}
			return true;
		}

		if(catchOrder > 0 && finger.part == null) return true;

		
		PartControl partControl = activeParts[index];

		bool posing = poseParts[index];

		if(posing) {
			// When Pose returns false the entry stays tracked, and its later moves take the drag
			// branch.
			if(!partControl.Pose(finger)) {
				poseParts[index] = false;
				if(CountPosing() == 0) StateControl.posing = false;
			}
		}
		else {
			if(index == rotatingGrabbedFinger)
				partControl.RotateGrab(finger.position, finger.deltaPosition);
			else
		 		partControl.Move(finger.position, finger.deltaPosition);
		}

		return true;
	}

	public override bool Stationary (Finger finger, int catchOrder) {
		return Move (finger, catchOrder);
	}

	public override bool End(Finger finger, int catchOrder) {

		if(finger == gizmoFinger) {
			gizmoPart.EndGizmo();
			gizmoPart = null;
			gizmoFinger = null;
		}

		int index = activeFingers.IndexOf(finger);
		if(index == -1) {
			if(listeningFingers.IndexOf(finger) != -1)
				listeningFingers.Remove(finger);
			return true;
		}
		
		PartControl partControl = activeParts[index];

		bool posing = poseParts[index];

		if(posing)
			EndPose(partControl, finger);
		else {
			// Ending the rotating finger stops only the rotation and leaves the main grab in
			// place.
			if(index == rotatingGrabbedFinger) {
				rotatingGrabbedFinger = -1;
				activeParts[index].StopRotateGrab();
				Remove(finger);
			}
			else
				if(partControl != null) UnGrab(partControl, finger);
		}

		if(CountPosing() == 0) StateControl.posing = false;
		return true;
	}

	public virtual void Grab(PartControl partControl, Finger finger) {
		// Grabbing a part that is already tracked does nothing, so no part gets two entries.
		if(activeParts.IndexOf(partControl) != -1) return;

		Add(partControl, finger, false);

		partControl.Grab(finger.position);
	}

	public virtual void UnGrab(PartControl partControl, Finger finger) {
		// Dropping a part also ends any rotate grab first, so rotatingGrabbedFinger is reset
		// before entries shift.
		if(rotatingGrabbedFinger != -1) {
			activeParts[rotatingGrabbedFinger].StopRotateGrab();
			Remove(activeFingers[rotatingGrabbedFinger]);
			rotatingGrabbedFinger = -1;
		}

		Remove(finger);

		partControl.Drop();
	}

	public virtual void RotateGrab(PartControl partControl, Finger finger) {
		Add(partControl, finger, false);

		// Add appends, so the new finger sits at the last index.
		rotatingGrabbedFinger = activeFingers.Count-1;
	}

	public virtual void StartPose(PartControl partControl, Finger finger) {
		int index = activeParts.IndexOf(partControl);
		if(index != -1) return;

		Add(partControl, finger, true);

		partControl.ActivatePose(finger);
	}

	public virtual void EndPose(PartControl partControl, Finger finger) {
		Remove(finger);

		partControl.poser.DeactivatePose();
	}

	public virtual void Add(PartControl partControl, Finger finger, bool posing) {
		activeFingers.Add(finger);
		activeParts.Add(partControl);
		poseParts.Add(posing);
	}

	public virtual void Remove(Finger finger) {
		// An untracked finger gives -1, and RemoveAt then throws ArgumentOutOfRangeException.
		int index = activeFingers.IndexOf(finger);

		activeFingers.RemoveAt(index);
		activeParts.RemoveAt(index);
		poseParts.RemoveAt(index);
	}

	/// <summary>
	/// Zero here is what lets Move and End clear StateControl.posing.
	/// </summary>
	public virtual int CountPosing() {
		int counter = 0;
		foreach(bool p in poseParts) if(p) counter++;
		return counter;
	}
}
