using System;
using UnityEngine;

[Serializable()]
public class PartItem : DrawerItem {
	/// <summary>
	/// HILITTE_TEX_GLOW_COLOR tints the highlight texture; the part colour pulses between the base
	/// and glow colours below.
	/// </summary>
	public static Color HILITTE_TEX_GLOW_COLOR = new Color(0.2f, 0.3f, 1f);
	public static Color HILITTE_PART_BASE_COLOR = new Color(0.228f, 0.228f, 0.228f);
	public static Color HILITTE_PART_GLOW_COLOR = new Color(0.2f, 0.25f, 0.6f);
	/// <summary>
	/// Raycast offsets in centimetres, turned into pixels so the placed part sits the same physical
	/// distance from the finger on any screen.
	/// </summary>
	private static float UP_OFFS = 0.6f;
    private static float SIDE_OFFS = 0.3f;
	
	private String partID;
    private GameObject part;
	//The rectangle that the part is in
    private Rect rect = new Rect();
    private Vector2 touchedPosition;
    private Vector2 dragPosition;
    private bool dragging;
    private bool lockedMoving;
    private Vector2 fingerOffset;
    /// <summary>
    /// Thresholds are fractions of screen width; 0.03 on a 1000 px wide screen is 30 px.
    /// </summary>
    private float dragDistance = 0.03f; //% of screen width
    private float lockDistance = 0.03f; //% of screen width
    /// <summary>
    /// Minimum cosine between the drag direction and the direction from the root to the touch
    /// point; 0.55 is roughly within 57 degrees.
    /// </summary>
    private float dragDot = 0.55f;
    /// <summary>
    /// Once the finger is this far from the first touch, the drawer copy is placed into the scene.
    /// </summary>
    private float popDistance = 0.15f;
    private Vector2 rootPosition;
    private String highlight;
    private GUITexture highlightTex;
	
	public PartItem(String id) {
		partID = id;
	}
	
	public override String GetIdentifier() { return partID; } 
	
	public override void SetPosition(int x, int y, int width, int height, Vector2 rootPosition) {
		//load part if it hasn't been 
        bool newlyLoaded = false;
        // The part is created lazily on first layout. If the supplier returns null, layout is
        // skipped and the rect keeps its old values.
        if(part == null) {
            part = PartSupplier.GetPart(partID);
            
            if(part == null)
                return;
			
            // Works on a copy so the supplier's object is never moved or rescaled; the copy is
            // drawn on the drawer overlay layer.
            part = (GameObject)MonoBehaviour.Instantiate(part);
            ((PartControl)part.GetComponent(typeof(PartControl))).inDrawer = true;
            Util.SetLayerRecursively(part, LayerMask.NameToLayer("DrawerOverlay"));
            newlyLoaded = true;
        }

        //optimization in case the item is set to not show
        if(part.activeSelf == false)
            return;

        //set the position unless the item is being dragged
        if(dragging == false) {
            part.transform.position = StateControl.editorCamera.ScreenToWorldPoint(new Vector3(x + width/2, y + height/2, 10));
            // Shifts by the offset between the pivot and the collider centre, so the collider's
            // bounds end up centred in the cell.
            part.transform.position = part.transform.position + (part.transform.position - part.GetComponent<Collider>().bounds.center);
        }
        rect.x = x;
        rect.y = y; 

        //scale to fit in the container, don't change the scale unless the width or height has changed
        if(rect.width != width || rect.height != height || newlyLoaded) {

            rect.width = width;
            rect.height = height;

            //set rotation and scale to default position for re-size
            Quaternion originalRot = part.transform.rotation;
            // Scale is measured unrotated and at unit scale so that the screen rect reflects the
            // part's base size.
            part.transform.rotation = Quaternion.identity;
            part.transform.localScale = Vector3.one;

            //get width and height of rect then determine scale needed, part will always be square
            var compRect = Util.GetObjectScreenRectCol(part.gameObject);
            var widthRatio = width / compRect.width;
            var heightRatio = height / compRect.height;
            
            var area = compRect.width * compRect.height;
            // The scale makes the part's screen area 60% of the cell. For a 100x100 cell and a
            // part covering 50x50 px, the factor is sqrt(6000/2500), about 1.55.
            var newArea = width * height * 0.6f;
            part.transform.localScale = Vector3.one * Mathf.Sqrt(newArea / area);

            //reset rotation
            part.transform.rotation = originalRot; 
        }
		
        this.rootPosition = rootPosition;
	
        //update part colouring for highlighting
        if(String.IsNullOrEmpty(highlight) == false) {
            // glowt goes from 0 up to 1 and back in a cosine cycle, starting at 0 when Time.time
            // is 0.
            var glowt = Mathf.Cos(Mathf.PI + Time.time * Mathf.PI * HILITE_GLOW_SPEED) * 0.5f + 0.5f;
            var glowAmount = HILITTE_GLOW_BASE + glowt * (1f - HILITTE_GLOW_BASE) * 0.4f; 

            //set highlight colour and size
            highlightTex.pixelInset = new Rect(x, y, width, height);
            highlightTex.color = HILITTE_TEX_GLOW_COLOR;
            var c = highlightTex.color; c.a = glowAmount; highlightTex.color = c;

            //set part colour
            SetPartColor(((1 - glowt) * HILITTE_PART_BASE_COLOR) + (glowt * HILITTE_PART_GLOW_COLOR));
        }
	}
	
	public override Rect GetRect() { return rect; }
	
	public virtual String PartID {
		get {
			return partID;
		}
	}
	
	public override void Clear() {
        //get rid of held part if part is gettin' cleared
        if(part)
            MonoBehaviour.Destroy(part.gameObject);

        part = null;
	}
	
	/// <summary>
	/// Accepts only touches inside the cell; the start point is kept to tell drags and taps apart.
	/// </summary>
	public override Boolean Touch(Finger finger) {
        //record position so you can tell the drag and the touch apart.
        if(GetRect().Contains(finger.position)) {
            touchedPosition = finger.position;
            return true;
        }
        return false;
	}

	public override Boolean Move (Finger finger) {
        //start dragging if the finger moves a certain amount and if the move is away from the bot
		var contactMoveVector = touchedPosition - rootPosition;
        var dragMoveVector = finger.position - touchedPosition;
        var dragCentricity = Vector2.Dot(dragMoveVector.normalized, contactMoveVector.normalized);
        // A move past lockDistance that is not aimed outward locks the item for the rest of this
        // touch, so scrolling cannot turn into a drag. Both flags reset in End.
        if(dragging == false && lockedMoving == false) {
            
            if(Vector2.Distance(touchedPosition, finger.position) > dragDistance * Screen.width && 
               dragCentricity > dragDot) {
                //lock the fingers pos
                fingerOffset = StateControl.editorCamera.WorldToScreenPoint(part.transform.position) - (Vector3)finger.position;
                dragging = true;
                dragPosition = finger.position;

                StateControl.guiAudio.Play("wheel_tap");
            }
            else if(Vector2.Distance(touchedPosition, finger.position) > lockDistance * Screen.width) {
                lockedMoving = true;
            }
        }

        //if we're dragging go through building the part on the base
        if(dragging == true) {
            //update position based on how far the finger's been dragged
            if(Vector2.Distance(finger.position, rootPosition) < Vector2.Distance(dragPosition, rootPosition)) {
                part.transform.position = StateControl.editorCamera.ScreenToWorldPoint(new Vector3(rect.x + rect.width/2, rect.y + rect.height/2, 10));
                part.transform.position = part.transform.position + (part.transform.position - part.GetComponent<Collider>().bounds.center);
            }
            else {
                
                //once the finger has moved out of the range of the item computer direct raycast down
                if(Vector2.Distance(touchedPosition, finger.position) > popDistance * Screen.width) {
                    //raycast at plane of the base of the bot
					var botPlane = new Plane(-Vector3.forward, StateControl.activeBotControl.transform.position);

					//offset raycast depending on device [up is down] and [left is right] for whatever reason
					var raycastPosition = finger.position + Vector2.up * Util.CmToPixels(UP_OFFS) + -Vector2.right * Util.CmToPixels(SIDE_OFFS);

                    var ray = StateControl.editorCamera.ScreenPointToRay(raycastPosition);
                    float length;
                    // If the ray never meets the bot plane, nothing is placed and the drag stays
                    // active.
                    if(botPlane.Raycast(ray, out length) == false) 
                    {
                        Debug.Log("Drawer part raycast failed.");
                        return false;
                    }
					
					//reset highlight
					if(String.IsNullOrEmpty(highlight) == false)
						SetPartColor(HILITTE_PART_BASE_COLOR);
					
					//create new part
                    var dPart = (GameObject)MonoBehaviour.Instantiate(part, ray.GetPoint(length), Quaternion.identity);
                    // Strips the 7-character suffix Unity adds to a clone's name.
                    dPart.name = dPart.name.Substring(0, dPart.name.Length-7);
                    Util.SetLayerRecursively(dPart, 0);
                    // The new part goes to the default layer at unit scale, dropping the drawer
                    // scaling.
                    dPart.transform.localScale = Vector3.one;

                    //setup part control
                    var pc = (PartControl)dPart.GetComponent(typeof(PartControl));
                    pc.floating = true;
                    pc.inDrawer = false;
                    pc.justPulledFromDrawer = true;
					// Records the index selected in the drawer's first level, so the part knows
					// which drawer it came from.
					pc.drawerSource = level.root.levels[0].GetSelectedIndex();
                    pc.Start();

                    //store references
                    dragging = false;
                    // The finger now holds the new floating part; dragging stops, so the drawer
                    // copy stays where it was last drawn.
                    finger.part = pc;
                    return false;
                }
                else {
                    var p = finger.position + fingerOffset;
                    part.transform.position = StateControl.editorCamera.ScreenToWorldPoint(new Vector3(p.x, p.y, 10));  
				}
				return true;
            }
        }
		return false;
	}
	
	public override Boolean End (Finger finger) {
		dragging = lockedMoving = false;
		return false;
	}
	
	public override void Hide() { 
        if(part && part.activeSelf == true)
                part.gameObject.SetActive(false);
	}
	
	public override void Show() { 
		if(part && part.activeSelf == false)
            part.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// A null or empty texFile removes the highlight. A new or different file creates a texture,
	/// and an older texture object is destroyed first.
	/// </summary>
	public virtual void SetHighlight(String texFile) {
		if(String.IsNullOrEmpty(texFile) && String.IsNullOrEmpty(highlight) == false) {
            if(highlightTex) {
                MonoBehaviour.Destroy(highlightTex.gameObject);
                highlightTex = null;
            }
            SetPartColor(HILITTE_PART_BASE_COLOR);
            highlight = null;
        }
        if((String.IsNullOrEmpty(texFile) == false && String.IsNullOrEmpty(highlight)) ||
           (String.IsNullOrEmpty(texFile) == false && String.IsNullOrEmpty(highlight) == false && highlight != texFile)) {

            if(highlightTex)
                MonoBehaviour.Destroy(highlightTex.gameObject);
            highlightTex = Util.CreateGUITexture(texFile, "partHighlight");
            if(highlightTex)
                highlightTex.gameObject.layer = LayerMask.NameToLayer("DrawerLayers");

            highlight = texFile;
        }
	}
	
    /// <summary>
    /// True only for a non-null string; clearing sets it back to null.
    /// </summary>
    public override Boolean IsHighlighted() { return highlight != null; }

    private void SetPartColor(Color c) {
        // Assumes the part is loaded; calling this before SetPosition has created the part fails.
        var pm = MeshUtils.GetMeshFilterChild(part);
        if(pm.GetComponent<Renderer>() && pm.GetComponent<Renderer>().material)
            pm.GetComponent<Renderer>().material.color = c;
    }
}
