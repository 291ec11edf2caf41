/*
 * Turns finger input into texture painting on a part's displacement map, which holds two weight
 * layers: one for textures and one for detail swatches. Touch picks the path: in detail mode the
 * first finger raycasts onto the Displacer layer and paints tiles through TextureTiles and
 * TexturePoint on each Move until End, while a second finger switches the stroke to erasing. In
 * other painting modes fingers are only queued, and Tap then paints the part or fills a whole
 * layer with TexturePart. UpdateBrushSelection runs before painting so the selected item, wheel
 * position and layer index are current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TexPaint : Controller {

    public ModDrawerRoot selWheel;
    public float PixelSpeed = 0.1f;
    /// <summary>
    /// Per-layer arrays are indexed by the selected layer index, 0 for the texture layer and 1 for
    /// the detail layer; layerMaxWeights caps every painted or erased tile weight.
    /// </summary>
    public float[] layerMaxWeights = new float[]{1.5f,1.5f};
    public float[] layerMinSpeeds = new float[]{0.25f,0.5f};
    public float[] layerMaxSpeeds = new float[]{5.0f,10.0f};
    /// <summary>
    /// Weight written to every tile of the selected layer when TexturePart fills a whole part.
    /// </summary>
    public float[] globalWeights = new float[]{0.1f,0.1f};
    /// <summary>
    /// Floor for WeightPaintAdd, so a tile that starts at zero jumps straight to at least 0.1 or
    /// 0.3 on its first stroke.
    /// </summary>
    float[] WPA_MinWeights = new float[]{0.1f,0.3f};
    
	private Displacer displacer;

	/// <summary>
	/// Finger ids of the painting finger and of the second finger that turns the stroke into
	/// erasing; -1 means none is down, and End clears them.
	/// </summary>
	private int fingerOne = -1;
	private int fingerTwo = -1;
    private float[] lastUV;
    private GameObject currObject;

    private int selLayerIdx;
    private Func<float,float,float> selWeightFunc;
    /// <summary>
    /// Wheel slot; slot 0 counts as the eraser in IsErasing.
    /// </summary>
    private int selPosition;
    /// <summary>
    /// Item id written into painted tiles; 0 means nothing is selected, so TexturePoint and
    /// TexturePart skip painting.
    /// </summary>
    private ushort selDispmap;
    private ushort selNumTiles;
    private string mailTo = string.Empty;
    private bool showGUI = false;
    
    [NonSerialized]
    public static int hackish = 0;
    [NonSerialized]
    static int NUM_LAYERS = 2;
    [NonSerialized]
    static Dictionary<int,string> layerToString;

    /// <summary>
    /// Fingers that landed outside detail mode while painting; they wait here until Tap handles
    /// them or Move drops them.
    /// </summary>
    private List<Finger> tapFingers = new List<Finger>();

    AudioClip swipeClip;
    AudioClip eraseClip;
    AudioSource audioSource;
    
    public virtual void Awake () {
        // The static map is rebuilt by each instance's Awake and is only read for the layer name
        // passed to Mixpanel logs.
        layerToString = new Dictionary<int, string>();
        layerToString[0] = "texture";
        layerToString[1] = "detail";  
    }
    
    string SelLayerAsString {
        get {
            return layerToString[selLayerIdx];
        }
    }

	public virtual void Start () {
		selWeightFunc = WeightPaintAdd;
        // Only the length is checked, because layerMaxWeights is indexed by layer index in
        // TexturePoint.
        if (layerMaxWeights.Length != NUM_LAYERS) layerMaxWeights = new float[]{1.5f,1.5f};

        // Looping source so the stroke sound lasts as long as a finger drags; Touch swaps between
        // the swipe and erase clips.
        audioSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        audioSource.loop = true;
        swipeClip = StateControl.guiAudio.GetClip("texture_swipe");
        eraseClip = StateControl.guiAudio.GetClip("texture_erase");
        audioSource.clip = swipeClip;
        audioSource.volume = 0.8f; // base
	}
	
    /// <summary>
    /// Creates the two default layers only when the map has none, so existing layers are kept; both
    /// callers run it before indexing layers 0 and 1.
    /// </summary>
    public static void PrepareDisplacerLayers(Displacer displacer){
        DisplacementMap dm = displacer.DispMap;
        if (dm.layers.Length == 0){ // ready for the default texture layers
            dm.layers = new ImageLayer[NUM_LAYERS];

            // dm.layers[0] -> replahabva textures 
            dm.layers[0] = new ImageLayer((uint)dm.wTiles, (uint)dm.hTiles, Inventory.global);
            dm.layers[0].blendImages = true; 
            dm.layers[0].blendWeights = true;
            dm.layers[0].blendFunc = ImageLayer.BlendFunction.Add;

            // dm.layers[1] -> the detail texture color swatches
            dm.layers[1] = new ImageLayer((uint)dm.wTiles, (uint)dm.hTiles, Inventory.global);
            dm.layers[1].blendImages = false;
            dm.layers[1].blendWeights = false;
            dm.layers[1].blendFunc = ImageLayer.BlendFunction.Max;
        }
    }

	public virtual void TextureLine(Vector2 fromUV, Vector2 toUV, float speed, Displacer displacer) {
		// disabled 
	}
	
	public virtual void TexturePoint(Vector2 uv, float speed, Displacer displacer) {
        
        var dm = displacer.DispMap;
        // Tile index from UV: on an 8 by 4 grid, uv (0.5, 0.25) gives tile (4, 1) and index 1*8+4
        // = 12. UV must stay below 1, or the floor lands one past the last column or row.
        var tilex = (int)Mathf.Floor(uv.x*dm.wTiles);
        var tiley = (int)Mathf.Floor(uv.y*dm.hTiles);
        var tIndex = tiley * dm.wTiles+tilex;

        // Erasing lowers both layers at the same tile regardless of the selected layer; painting
        // touches only the selected one.
        if (this.IsErasing()){
            for (int i = 0; i < NUM_LAYERS; i++){
                var layer = dm.layers[i];
                var weights = layer.weights;
                var w = WeightPaintErase(weights[tIndex],speed);
                weights[tIndex] = Mathf.Clamp(w,0.0f,layerMaxWeights[i]);
                // reset the tile if we have erased to 0.0f
                if (weights[tIndex] == 0.0f) layer.tiles[tIndex].Reset();
            }
        } else if (selDispmap != 0) { // an actual detail is selected, not <none>
            var layer = dm.layers[selLayerIdx];
            // weight paint
            var weights = layer.weights;
            var w = selWeightFunc(weights[tIndex],speed);
            weights[tIndex] = Mathf.Clamp(w,0.0f,layerMaxWeights[selLayerIdx]); // cap at max weight for this layer type
            // mark the tile for the dimap
            layer.tiles[tIndex].itemID = (short)selDispmap;
            layer.tiles[tIndex].x = (short)tilex;
            layer.tiles[tIndex].y = (short)tiley;
        }
        // MARK DIRTY!!
        dm.MarkDirty(tilex,tiley);
	}

	public virtual void TextureTiles(Ray ray, RaycastHit hit, Finger finger){
		if (hit.textureCoord[0] < 0) {
			return;
		}
        if (!(hit.textureCoord[1] >= 0)) {
            return;
        }
		// Surprisingly, the coordinates are not screwed up at all... textureCoord.y returns incorrect
		// values if the UV coordinates are precisely (1, 1). Easy fix, just offset a little.
		Vector2 compensation = new Vector2 (0.9999f, 0.9999f);
		// Scaling by 0.9999 keeps an exact 1.0 below 1, so the tile index computed in TexturePoint
		// stays inside the grid.
		Vector2 to = new Vector2(hit.textureCoord[0]*compensation[0],hit.textureCoord[1]*compensation[1]);

        Vector2 from;
        Vector2 invFrom;
        float dist;
        // The painted point is the current hit in both branches; a stored lastUV only means the
        // finger was already down, so its screen-pixel delta is used as the stroke distance
        // instead of zero.
        if (lastUV != null){
            from = new Vector2(lastUV[0],lastUV[1]);
            invFrom = to;
            dist = finger.deltaPosition.magnitude;
        }else{
            invFrom = from = to;
            dist = 0.0f;
        }

        // Speed grows with finger speed: a 50-pixel move in 0.02 s is 2500 px/s, times 0.1 and
        // 0.01 gives 2.5, inside layer 0's 0.25 to 5 range. WeightPaintAdd then adds 0.02*2.5 =
        // 0.05 per call.
        var speed = Mathf.Clamp(dist/Time.deltaTime*PixelSpeed*0.01f,layerMinSpeeds[selLayerIdx],layerMaxSpeeds[selLayerIdx]);
        TexturePoint(invFrom,speed,displacer);
        lastUV = new float[]{from.x,from.y};
    }

	public virtual bool TexturePart(PartControl part) {
        var displacer = (Displacer) part.mesh.GetComponent(typeof(Displacer));
		if(displacer) {
            
            // A whole-part erase resets the entire map instead of lowering weights.
            if (this.IsErasing()){ // erase! :)
                displacer.DispMap.Reset();
                StateControl.guiAudio.Play("texture_erase");
                Mixpanel.LogTexturesErased("unknown");

            }else{ // apply tool modes
                // Returns false without painting when no item is selected.
                if (selDispmap == 0) { return false; }

                StateControl.guiAudio.Play("object_texture_global");
                if (StateControl.mode == Modes.DETAIL) Mixpanel.LogTexturesApplied(this.SelLayerAsString, selWheel.GetSelectedPosition(),true);
                else Mixpanel.LogTexturesApplied(this.SelLayerAsString, selWheel.GetSelectedPosition());
                
                PrepareDisplacerLayers(displacer);
                var dm = displacer.DispMap;
            	var layer = dm.layers[selLayerIdx];

                var weights = layer.weights;
                var tiles = layer.tiles;

         	    // Every tile of the selected layer gets the global weight and the item, records
         	    // its own column and row, and is marked dirty.
         	    for(var i = 0; i < dm.hTiles; i++) {
            		for(var j = 0; j < dm.wTiles; j++) {
		                var tIndex = i * dm.wTiles + j;
                		weights[tIndex] = globalWeights[selLayerIdx];
                		tiles[tIndex].itemID = (short)selDispmap;
                        tiles[tIndex].x = (short)j;
                        tiles[tIndex].y = (short)i;
                        dm.MarkDirty(j,i);
            		}
            	}
                // reset the other layer
                layer = dm.layers[(selLayerIdx == 0) ? 1 : 0];
                weights = layer.weights;
                tiles = layer.tiles;

                for (var i = 0; i < weights.Length; i++){
                    weights[i] = 0.0f;
                    layer.tiles[i].Reset();
                }

                displacer.Cache();
            }
			return true; 
		}
		return false;
	}

	Displacer GetDisplacer (RaycastHit hit){
        var meshCollider = (hit.collider as MeshCollider);
        // Only mesh colliders give usable texture coordinates in a RaycastHit, so other colliders
        // yield no displacer.
        if(meshCollider == null) return null;
        var displacer = (Displacer) hit.collider.gameObject.GetComponent(typeof(Displacer));
        if (displacer != null && displacer.enabled) {
            PrepareDisplacerLayers(displacer);
            return displacer;
        }
        return null;
    }

    bool IsErasing () {
        // A second finger down during a stroke turns the whole stroke into erasing, as does wheel
        // position 0.
        return (selPosition == 0) || (fingerTwo != -1);
    }

    void UpdateBrushSelection (){
        if (selWheel){
            selDispmap = (ushort)selWheel.GetSelectedID();
            selPosition = selWheel.GetSelectedPosition();
            // Wheel layers are 1-based: layer 1 maps to index 0, layer 2 to 1, and anything else
            // is clamped into 0..1.
            selLayerIdx = Mathf.Clamp(selWheel.GetSelectedLayer()-1, 0, NUM_LAYERS-1);
        }else{
            Debug.Log("Warning, TexPaint has no selWheel");
        }
    }

	public virtual float WeightPaintAdd (float w, float speed) {
        // Adds time-scaled speed but never returns below the layer's minimum: w 0, deltaTime 0.02
        // and speed 2.5 give max(0.1, 0.05) = 0.1 on layer 0.
        return Mathf.Max(WPA_MinWeights[selLayerIdx],w+Time.deltaTime*speed);
    }

	public virtual float WeightPaintErase (float w, float speed) {
        // Can go negative; TexturePoint clamps the result to zero and resets the tile.
        return w-Time.deltaTime*speed;
	}

	public override bool Touch(Finger finger, int catchOrder) {
        // Only handled when catchOrder is 0 and the mode is not PREDETAIL.
        if (catchOrder > 0 || StateControl.mode == Modes.PREDETAIL) return false;
        PartControl pc = null;
        // Detail mode hits only the Focus layer; other modes hit everything but the Displacer and
        // Ignore layers.
        if (StateControl.mode == Modes.DETAIL) pc = Util.GetPartControlAtScreenPoint(finger.position, 1<<LayerMask.NameToLayer("Focus"));
        else pc = Util.GetPartControlAtScreenPoint(finger.position, ~(1<<LayerMask.NameToLayer("Displacer") | 1 <<LayerMask.NameToLayer("Ignore")));
        
        if (pc == null) return false;
        if (StateControl.mode == Modes.DETAIL && pc != StateControl.activePart) return false;
        // we have a real part, proceed
        this.UpdateBrushSelection();
        // painttool touched? new behavior
        if (StateControl.mode == Modes.DETAIL) {
            // Plain colour painting in detail mode paints the whole part on touch without
            // texturing.
            if (StateControl.painting && !StateControl.texturing){
                StateControl.guiAudio.Play("color_tap");
                pc.Paint();
                StateControl.ReOpenModifyDrawer();
                return true;
            }

            // fingerOne == -1 means this instance hasnt been called by another finger before
            if (fingerOne == -1 || finger.fingerId == fingerOne){
                // Displacer-layer raycast within 100 units; the first finger that hits a displacer
                // claims fingerOne for the rest of the stroke.
                var ray = Camera.main.ScreenPointToRay (finger.position);
                var hit = new RaycastHit ();
                if(Physics.Raycast(ray, out hit, 100.0f, 1 << LayerMask.NameToLayer("Displacer")) != null && hit.collider != null){
                    fingerOne = finger.fingerId;
                    displacer = GetDisplacer (hit);
                    if (displacer){
                        TextureTiles(ray, hit, finger);
                        if (this.IsErasing()){
                            Mixpanel.LogTexturesErased("unknown"); 
                            audioSource.clip = eraseClip;
                        }else{
                            if (StateControl.mode == Modes.DETAIL) Mixpanel.LogTexturesApplied(this.SelLayerAsString, selWheel.GetSelectedPosition(),true);
                            else Mixpanel.LogTexturesApplied(this.SelLayerAsString, selWheel.GetSelectedPosition());
                            audioSource.clip = swipeClip;
                        }
                        audioSource.Play();
                        StateControl.ReOpenModifyDrawer(); // since we have selected a texture, refresh the drawer to open to the last-played-with category
                        return true; // capture touch
                    }
                }
            } else if (fingerTwo == -1){
                fingerTwo = finger.fingerId;
                if (audioSource.isPlaying) audioSource.Stop();
                audioSource.clip = eraseClip;
                audioSource.Play();
                return true;
            }
        } else { // PAINT MODE: defer to Tap() event, in case they are trying to pinch zoom
            if (StateControl.painting){
                // Deferred to Tap so a finger that starts a pinch can be dropped by Move first.
                tapFingers.Add(finger);
                finger.part = pc;
                return true;
            }
        }
        return false;
	}

    public override bool Tap(Finger finger, int catchOrder) {
        // Only fingers queued by Touch are handled here.
        if (tapFingers.IndexOf(finger) == -1) return false;
        var pc = finger.part;
        if (pc == null) return false;
        if (StateControl.mode == Modes.DETAIL && pc != StateControl.activePart) return false;
//  PAINT TOOL
        if (StateControl.painting && !StateControl.texturing){
            pc.Paint();
            pc.poser.OpenContextSphere(); // reset to native state
            pc.poser.painted = true;
            StateControl.guiAudio.Play("color_tap");
            StateControl.SaveActiveStructure(); // transactions wont work for paint from other parts, so save everything
            return true;
//  TEXTURE TOOL - PAINT MODE
        } else {
            this.UpdateBrushSelection();
            // do the textures on tap because we want the undo to register correctly - it won't if we draw
            // after modal strokes
            if (StateControl.mode != Modes.DETAIL && StateControl.painting && StateControl.texturing){
                // fingerOne == -1 means this instance hasnt been called by another finger before
                if (fingerOne == -1 || finger.fingerId == fingerOne){
                    // The result of TexturePart is not checked; the part is marked and the
                    // structure saved either way.
                    TexturePart(pc);
                    pc.poser.painted = true;
                    StateControl.SaveActiveStructure();
                    return true;
                }
            } 

        }
        return false;
    }

    public override bool Move(Finger finger, int catchOrder){
        // Once a queued finger leaves its tap radius it is dropped so Tap will not act on it, and
        // false is returned.
        if (tapFingers.IndexOf(finger) != -1 && finger.tapRadiusBroken){
            tapFingers.Remove(finger);
            return false;
        }

    	if (finger.fingerId == fingerOne){
            var ray = Camera.main.ScreenPointToRay (finger.position);
            var hit = new RaycastHit ();
            // Only the painting finger paints; displacer is null after End, which is the case the
            // log reports.
            if(Physics.Raycast(ray, out hit, 100.0f, 1 << LayerMask.NameToLayer("Displacer")) != null && hit.collider != null)
                if(displacer) TextureTiles(ray, hit, finger);
                else Debug.Log("Unexpected: Move after End (no displacer!)");
        }
        return true; // keep moving the finger
    }

    public override bool Stationary(Finger finger, int catchOrder){
        // A held tap finger stays captured without painting.
        if (tapFingers.IndexOf(finger) != -1) return true;
        return Move(finger, catchOrder);
    }

    public override bool End (Finger finger, int catchOrder) {
        // Ending the painting finger ends the whole stroke, including erasing; ending only the
        // second finger returns to painting.
        if (finger.fingerId == fingerOne){
        	displacer = null;
            lastUV = null; // unset 
        	fingerOne = -1;
            fingerTwo = -1;
        } else if (finger.fingerId == fingerTwo) {
            fingerTwo = -1;
        }else{
            tapFingers.Remove(finger);
        }
        // Every ending finger clears lastUV and stops the looping stroke sound, even a queued tap
        // finger.
        lastUV = null;
        audioSource.Stop();

    	return true;
    } 
    
    public override bool Cancel(Finger finger, int catchOrder){
        // Cancel is handled exactly like End.
        return this.End(finger,catchOrder);
    }
}
