using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections.Generic;

[System.Serializable]
public partial class DrawerRoot : Controller, IDrawerRoot {
	
	[System.Serializable]
	private enum AnchorPosition{
		None, TopLeft, TopRight, BotRight, BotLeft
	}
	
	[System.NonSerialized]
	public static int WHEEL_SIZE = 12;	//size of level 0 in cm
	public GameObject levelObject;
	public List<DrawerLevel> levels = new List<DrawerLevel>();	//drawer levels
	protected List<DrawerItem[]> openLevels = new List<DrawerItem[]>();	//current items open
	public float rootRadius;	//size of root circle
	public float levelWidth;	//width of each drawer level
	public float itemScale;	//scale of each item (half height & radius)
	public float arcStart;	//starting arc of items
	public float arc;	//arc along which items may appear
	public float itemSpacing; //spacing in degrees
	public DrawerItem[] firstItems;	//first items to appear
	public bool open = false;	//is drawer open
	protected bool maxOpen = false;	//are all levels opened up
	protected bool dragging = false;	//is the hand swipping down on the main drawer
	protected bool grabbedDrawer = false;	//did the user grab the drawer or just tap it
	private float totalDragDelta = 0;
	protected bool turning = false;		//are the levels of the drawer currently turning
	
	public float openTime;
	public float closeTime;
	public float shrinkTime;
	public float fadeTime;
	protected LinearInterpol fadeCurve;
	public float maxValue;	//max size
	public float hangTime;		//delay before going to max size
	public float hangTimer = 0;	//value that contains time before going to max size
	
	public float value = 0;		//scale of drawer, where great than one reveals other drawer levels
	protected float targetValue;	//value that scale transitions to
	protected LinearInterpol openCurve;			//interpol for opening/closing
	
	protected Vector3 scale;
	
	protected Dictionary<int, int> fingers = new Dictionary<int, int>();	//holds tapping fingers & indicies of drawers they are associated with
	protected List<int> partFingers = new List<int>();	//fingers of parts on max open test drawers
	
	private GameObject overlay;	//object indicating current selection
	public GameObject overlayObject;	//overlay prefab
	private Vector3 overlayOffset;	//selection of overlay
	
	
	private bool otherDrawerOpen = false;		//do any of the other drawers have the first level opened up
	
	public bool noAutoSelect;	//dont select any item automatically when opening levels
	public bool fadeLevelsIn;	//fade in levels opened by a selection
	public bool automaticallyPositionOverlay = true;	//move and scale overlay along with the drawer
	public int[] defaultSelections;	//item selected by default on each level

	public virtual bool Open {
		get {
			return this.open;
		}
	}
	
	/*
	 * Initial setup of drawer, sets position anchor positions as necesary.
	 */
	public virtual void Start() {
		
		TouchControl.instance.AddAfter( typeof( GUIController ), this );
		this.scale = this.transform.localScale;
		
		//anchor drawer to corner
		switch(anchor) {
			case AnchorPosition.TopLeft:
				this.transform.position = Util.GetPointAtDepth( new Vector2( 0, Util.screen.height ), this.transform.position.z );
				break;
			case AnchorPosition.TopRight:
				this.transform.position = Util.GetPointAtDepth( new Vector2( Util.screen.width, Util.screen.height ), this.transform.position.z );
				break;
			case AnchorPosition.BotRight:
				this.transform.position = Util.GetPointAtDepth( new Vector2( Util.screen.width, 0 ), this.transform.position.z );
				break;
			case AnchorPosition.BotLeft:
				this.transform.position = Util.GetPointAtDepth( new Vector2( 0, 0 ), this.transform.position.z );
				break;
		}
		
		//max value greater than size of screen means drawer scaled to size fit screen
		this.maxValue = 
			Mathf.Clamp( 
				WHEEL_SIZE / Util.PixelsToCm( (int)Util.screen.height ), 1, this.maxValue 
				);
		
		// Start fully transparent. FadeIn brings the alpha up.
		Color c = this.GetComponent<Renderer>().material.color;
		c.a = 0;
		this.GetComponent<Renderer>().material.color = c;
		
		foreach( Renderer r in GetComponentsInChildren(typeof(Renderer)) ) {
			c = r.material.color;
			c.a = 0;
			r.material.color = c;
		}
	}

	/*
	 * Reanchor drawer to new corner position if changed.
	 * Adjust drawer based on user input and pass touches forward.
	 */
	public virtual void Update() {
		switch(anchor) {
			case AnchorPosition.TopLeft:
				this.transform.position = Util.GetPointAtDepth( new Vector2( 0, Util.screen.height ), this.transform.position.z );
				break;
			case AnchorPosition.TopRight:
				this.transform.position = Util.GetPointAtDepth( new Vector2( Util.screen.width, Util.screen.height ), this.transform.position.z );
				break;
			case AnchorPosition.BotRight:
				this.transform.position = Util.GetPointAtDepth( new Vector2( Util.screen.width, 0 ), this.transform.position.z );
				break;
			case AnchorPosition.BotLeft:
				this.transform.position = Util.GetPointAtDepth( new Vector2( 0, 0 ), this.transform.position.z );
				break;
		}
		
		//highlight max drawer and hang on it maxValue for a little bit on highlight
		if( value == maxValue && maxValue != 1 ) {
			hangTimer += Time.deltaTime;
			if( hangTimer >= hangTime ) {
				hangTimer = 0;
				if( RuntimeServices.EqualityOperator( openCurve, null ) )
					ResetDrawer( openTime * 4 );
			}
			DrawerRoot[] drawers = (DrawerRoot[])FindObjectsOfType( typeof(DrawerRoot) );
			foreach( DrawerRoot d in drawers ) {
				if( d != this )
					d.otherDrawerOpen = true;	//prevents other drawer from maxing when this one is maxed
			}
		} else if( maxOpen && !dragging ) {		//if being swiped closed then dont adjust
			// Another drawer claimed max, so this one only eases back to size 1 rather than
			// growing.
			if( otherDrawerOpen && value > 1 )	//close if other drawer causes open
			{
				if( RuntimeServices.EqualityOperator( openCurve, null ) ) {
					openCurve = new LinearInterpol( value, 1, openTime );
					openCurve.timeWarp = Interpol.SineSlowStartEnd;
				}
			} else if( !otherDrawerOpen )	//otherwise open 
			{
				// Restart the curve if there is none, or if it ends below maxValue, so an ongoing
				// shrink is replaced by growth.
				if( RuntimeServices.EqualityOperator( openCurve, null ) || openCurve.V( openCurve.end ) < maxValue ) {
					openCurve = new LinearInterpol( value, maxValue, openTime ); //from current value to max value
					openCurve.timeWarp = Interpol.SineSlowStartEnd;	//ease in/out
				}
			}
		} else
		{
			hangTimer = 0;
			DrawerRoot[] drawers = (DrawerRoot[])FindObjectsOfType( typeof(DrawerRoot) );
			foreach( DrawerRoot d in drawers ) {
				if( d != this ) {
					d.otherDrawerOpen = false;
				}
			}
		}

		if( !RuntimeServices.EqualityOperator( openCurve, null ) ) {

			//update value based on curve
			value = openCurve.V();

			//clear curve if at end
			if( openCurve.Position() >= 1 )
				openCurve = null;	
		} 
		
		//apply scale change to drawer
		this.transform.localScale = scale * Mathf.Max( value, 1 ); 
		
		//levels follow dragging root
		if( !dragging ) {
			foreach( var level in levels ) {
				level.transform.position = this.transform.position;
				//if root maxed or level not changing, update levels to match drawer value
				if( level.open ) {
					if( this.maxOpen || !level.IsChanging() ) {
						level.openValue = value;	
					}
				}
			}
		}

		//move overlay
		if( overlay && automaticallyPositionOverlay ) {
			// Overlay scale covers the root plus every ring beyond the first at the current value.
			// It never drops below rootRadius.
			float overlayScale = Mathf.Max( value * ( levels.Count - 1) * levelWidth + rootRadius * value, rootRadius );
			overlay.transform.position = this.transform.position + ( -Vector3.forward * 0.001f );	//set overlay off drawer plane
			overlay.transform.position -= overlayOffset * overlayScale;	//pan overlay according to overlay offset
			overlay.transform.localScale = Vector3.one * overlayScale;
		}
		
		//update each drawer level and adjust based on drawer value	
		bool emptyInput = (levels.Count == 0);

		for( int i = 0; i < openLevels.Count; i++ ) {
			
			float offset = 0;
			// Each level after the first is placed on the arc at the stored position of the
			// selected item in its parent, so child rings line up under their parent selection.
			if( i > 0 && !RuntimeServices.EqualityOperator( levels[i - 1].GetSelectedItem(), null ) ) {
				offset = levels[i - 1].GetSelectedItem().position;
			}
			
			//set levels
			if( i >= levels.Count ) {
				this.SetLevel( i, openLevels[i], emptyInput );
					
				//if dragging open new levels to their arc positions
				if( dragging )
					levels[i].Open( offset ); 
			}
			
			// same tells whether the level already shows the items wanted for it. Every swap,
			// shrink and open step below depends on it.
			bool same = Util.CompareDrawerItems( levels[i].GetItems(), openLevels[i] ); 
			
			//shrink drawer items if new ones coming in
			if( levels[i].open && !levels[i].shrunk && !same ) 
				levels[i].ShrinkItems( shrinkTime );
			
			//if level transitioning and they dont match, clear items and relaunch
			if( levels[i].open && !same && !levels[i].transitioning && levels[i].shrunk ) {
				levels[i].ClearItems();
				this.SetLevel( i, openLevels[i] ); 		//swap items and animate
			}
			
			//if levels open and a reset not necesary, reset arc position and unshrink
			if( levels[i].open ) {
				if( same && !levels[i].transitioning && levels[i].shrunk ) {
					levels[i].SetArcPosition( offset );
					levels[i].UnShrinkItems( shrinkTime );
				}
			}
					
			//if levels are open and a level needs to be opened, launch it
			if( open || levels[i].flagOpen ) {
				if( !levels[i].open ) {
					if( same )
					{
						if( i == 0 || levels[i - 1].open )
							levels[i].Open( offset, openTime );
					}
				}
			}
			
			//else swap items and animate
			if( open || levels[i].flagOpen ) {
				if( !levels[i].open && !levels[i].transitioning )	//if not transitioning, swap items
				{
					if( i == 0 || levels[i - 1].open )	//is parent opened then launch level
					{
						if( !same )
						{
							levels[i].ClearItems();
							this.SetLevel( i, openLevels[i] );
							levels[i].Open( offset, openTime );
						}
					}	//else wait for parents to finish
				}
			}
					
			//update selected items offsets if level is open and children are animating
			if( levels[i].open ) {
				if( same && !levels[i].transitioning && i > 0 && !RuntimeServices.EqualityOperator( levels[i - 1].GetSelectedItem(), null ) )
					levels[i - 1].GetSelectedItem().position = levels[i].arcPosition - levels[i - 1].arcStart;	//offset of selected item is equal to current arc position of level - current arc start of parent level
			}
		}
		
		// Walk from the outer levels inward. Levels beyond openLevels are told to close and are
		// destroyed only once their close animation has ended. Going backwards keeps RemoveAt from
		// shifting the indices still to visit.
		int c = levels.Count - 1;
		while( c >= openLevels.Count ) {
			levels[c].Close( closeTime );
			levels[c].flagOpen = false;
			
			//close levels that dont need to be opened
			if( levels[c].flagOpen == false && levels[c].open == false && levels[c].transitioning == false ) {
				GameObject.Destroy( levels[c].gameObject );
				levels.RemoveAt( c );
			}
			c -= 1;
		}
		
		//fade in and out
		if( !RuntimeServices.EqualityOperator( fadeCurve, null ) ) {
			float v = fadeCurve.V();
			Color color = GetComponent<Renderer>().material.color;	//work on a copy
			color.a = v;										//assign new value to alpha
			GetComponent<Renderer>().material.color = color;
			
			Component[] components = GetComponentsInChildren( typeof(Renderer) ); //get all children renderers
			foreach( Renderer r in components ) {
				color = r.material.color;
				color.a = v;
				r.material.color = color;
			}
			
			//fade out overlay too
			if( overlay && overlay.GetComponent<Renderer>() ) {
				color = overlay.GetComponent<Renderer>().material.color;
				color.a = v;
				overlay.GetComponent<Renderer>().material.color = color;
			}
				
			//clear curve if at end
			if( fadeCurve.Position() >= 1 ) {
				fadeCurve = null;
				// Only a finished fade that ends at alpha 0 deactivates the object. A fade-in
				// leaves it active.
				if( GetComponent<Renderer>().material.color.a == 0 )	//if faded out, deactivate
					this.gameObject.SetActive( false );
			}
		}
	}
		
	//Test where a finger falls, if it intersects a level, pass it down to that level
	public override bool Touch( Finger finger, int catchOrder ) {
		if( !this.gameObject.activeInHierarchy ) {	//not active, return false
			return false;
		}
		
		// catchOrder > 0 means another controller caught the touch first. A maxed or maxing drawer
		// then shrinks back, unless this drawer holds fingers or selector mode is active.
		if( catchOrder > 0 && ( value == maxValue || IsOpeningToMax() ) ) {	//hang on drawer if max clicked in 3D mode
			if( fingers.Count == 0 && StateControl.mode != Modes.SELECTOR ) {
				hangTimer = hangTime;
				ResetDrawer();
			}
		}
			
		if( catchOrder > 0 )
			return false;
		
		Vector3 hit = Vector3.zero;
		Ray ray = StateControl.editorCamera.ScreenPointToRay( finger.position );
		
		Plane plane = new Plane( -Vector3.forward, this.transform.position );
		float dist = 0.0f;
		if( plane.Raycast( ray, out dist ) ) {
			hit = ray.GetPoint( dist );
		} else {
			Debug.Log( "Touch cast missed drawer plane" );
			return false;
		}
		
		// Ring index from the hit distance: the root circle and each ring width grow with value.
		// Below zero means the root circle was hit. For example, rootRadius 2, levelWidth 1, value
		// 1 and a hit 3.5 away gives floor(1.5) = 1, the second ring.
		int level = Mathf.FloorToInt( ( Vector3.Distance( this.transform.position, hit ) - rootRadius * Mathf.Max(value, 1) ) / ( levelWidth * Mathf.Max(value, 0.01f) ) );	
		
		//determine which level is touched
		if( level < openLevels.Count ) {	//test index and see if it intersects levels
			
			// A negative level is accepted only outside construction mode, and it never indexes
			// levels because the left operand short-circuits. In construction mode only the
			// outermost level receives touches.
			if( ( StateControl.mode != Modes.CONSTRUCTION && level < 0 ) || ( ( StateControl.mode != Modes.CONSTRUCTION || level == levels.Count - 1 ) && levels[level].Touch( finger ) ) ) {
				if( !fingers.ContainsKey( finger.fingerId ) )
					fingers.Add( finger.fingerId, level );
				else
					fingers[ finger.fingerId ] = level;
				return true;
			} else {
				hangTimer = 0;
			}
		//didnt intersect any levels, try root drawer
		} else if( value == maxValue || IsOpeningToMax() ) {
			hangTimer = hangTime;
			ResetDrawer();
		}
		return false;
	}
	
	//Updates touch position and rotates drawer accordingly
	public override bool Move( Finger finger, int catchOrder ) {
		// Fingers that left a level to drag a part are tracked here. Moving them over the open
		// levels while maxed shrinks the drawer so it can be reached again.
		if( partFingers.IndexOf( finger.fingerId ) != -1 && value == maxValue ) {	//test for part fingers holding drawer open, only want to open in case to close
			Vector3 hit = Vector3.zero;
			Ray ray = StateControl.editorCamera.ScreenPointToRay( finger.position );
			
			Plane plane = new Plane( -Vector3.forward, this.transform.position );
			float dist = 0.0f;
			if( plane.Raycast( ray, out dist ) ) {
				hit = ray.GetPoint( dist );
			} else {
				Debug.Log( "Touch cast missed drawer plane" );
				return false;
			}
			
			int level = Mathf.FloorToInt( ( Vector3.Distance( this.transform.position, hit ) - rootRadius * Mathf.Max(value, 1) ) / ( levelWidth * Mathf.Max(value, 0.01f) ) );	
		
			//determine which level is touched
			if( level < openLevels.Count && RuntimeServices.EqualityOperator( openCurve, null ) )	//test for the hit level
				ResetDrawer(); //allows for opening drawer after launching part menu even if max not reached
			else
				hangTimer = 0;
		}

		if( fingers.ContainsKey( finger.fingerId ) ) {
			hangTimer = 0;
			
			if( fingers[ finger.fingerId ] >= 0 ) {	//if drawer part is currently effected by touch
				
				if( dragging ) {
					DragLevels( finger );
					return true;
				}
				
				if( open && levels[ fingers[ finger.fingerId ] ].Move( finger ) ) {	//if drawer open, compute angle between last movement and last position
					
					Vector2 screenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint( this.transform.position );
					// angle is the cosine between the direction from the drawer centre to the
					// finger and the direction of the finger's motion. Near -1 means the finger
					// moves toward the centre, near 0 means it moves sideways along the ring.
					float angle = Vector2.Dot( ( finger.position - screenPos ).normalized, ( finger.position - finger.startPosition ).normalized );
				
					if( !turning && Vector2.Distance( finger.position, finger.startPosition ) > Util.CmToPixels( 0.4f ) && ( dragging || angle < -0.7f ) ) {	//if moving more than .4 cm towards the drawer it starts dragging, otherwise no
						DragLevels( finger );
					} else if( !dragging && Mathf.Abs( angle ) < 0.3f ) {	//hit the sides
						if( RuntimeServices.EqualityOperator( openCurve, null ) ) {
							MaxOpen();
							hangTimer = 0;
						}
						if( !turning && Vector2.Distance( finger.position, finger.startPosition ) > Screen.width * 0.05f )	//if pulling in/out start turning but dont start unless its over 5% of the screen width away
							turning = true;
					} else if( !dragging && angle >= 0.3f && !turning && Vector2.Distance( finger.position, finger.startPosition ) > Screen.width * 0.05f ) {	//just pulling in and out so no propogation, dont start unless its over 5% of the screen width away
						turning = true;
					}
				} else {
					// When the level refuses the move and the finger carries a part, the finger
					// moves to partFingers so End does not treat it as a selection.
					if( !levels[ fingers[ finger.fingerId ] ].Move( finger ) ) {	//end of finger
						if( finger.part != null ) {
							fingers.Remove( finger.fingerId );
							partFingers.Add( finger.fingerId );
						}
						return true;
					}
					
					if( RuntimeServices.EqualityOperator( openCurve, null ) && value != maxValue && finger.deltaPosition != Vector2.zero )
						hangTimer = 0;
					return true;
				}
					
			} else if( !open ) {	//Continue selection
				
				Vector2 screenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint( this.transform.position );
				float angle = Vector2.Dot( ( finger.position - screenPos ).normalized, ( finger.position - finger.startPosition ).normalized );
				
				if( Vector2.Distance( finger.position, finger.startPosition ) > Util.CmToPixels( 0.3f ) ) {
					if( dragging || angle > 0.3f )	//if moving left/right starts drawer dragging
						DragLevels( finger );
				}
			}
		}
				
		return true;
	}
	
	public virtual void DragLevels( Finger finger ) {
		if( !RuntimeServices.EqualityOperator( openCurve, null ) )	//stop curve from pulling us in
			openCurve = null;
			
		dragging = true;
		grabbedDrawer = true;
		
		//move each level relative opening wheel
		Vector2 screenPos = (Vector2)StateControl.editorCamera.WorldToScreenPoint( this.transform.position );
		
		float screenRadius = Util.WorldToScreenDist( rootRadius + levelWidth * openLevels.Count, this.transform.position.z );
		
		// The first drag from a closed state opens the first items without animation and sets
		// value to a tenth of the usual ratio. The lerp below then grows the drawer smoothly from
		// there.
		if( openLevels.Count == 0 ) { 	//if this is the first, then compute our fake ratio
			OpenItems( firstItems );	//make sure items are open
			OpenAll( false );	//make sure drawer is closed
			open = false;
			float dist = Vector2.Distance( finger.position, screenPos );
			float a = 0.1f;
			
			value = a * dist / screenRadius;
		}
			
		//distance is normalized value where 0 = drawer edge and 1 = outer edge of current level of drawer
		float lower = ( StateControl.mode != Modes.CONSTRUCTION ) ? 0 : 1; 
		float speed = 6;
		
		// Frame-rate based smoothing: about 6 * deltaTime of the gap is closed each frame.
		value = Mathf.Lerp( value, Vector2.Distance( finger.position, screenPos ) / screenRadius, Time.deltaTime * speed );	//lerp towards the target so drawer isnt wobbly
		
		//clamp drawer level
		
		//if another drawer is too big so we just max this thing
		if( !otherDrawerOpen )
			value = Mathf.Clamp( value, lower, maxValue );
		else
			value = Mathf.Clamp( value, lower, 1 );
		
		//after computing open level, update levels if they arent currently animating
		for( int level = 0; level < levels.Count; level++ ) {
			if( levels[level].open ) {
				levels[level].openValue = value;
				levels[level].openCurve = null;
				levels[level].fadeLevelIn = false;
			}
		}
	}
	
	//allow for stationary dragging
	public override bool Stationary( Finger finger, int catchOrder ) {
		return Move( finger, catchOrder );
	}
	
	//Finger went away, update submenus
	public override bool End( Finger finger, int catchOrder ) {
		
		if( partFingers.IndexOf( finger.fingerId ) != -1 ) {	//dont try to fire if part checks for end event
			partFingers.Remove( finger.fingerId );
			return true;
		}
		
		if( !fingers.ContainsKey( finger.fingerId ) )
			return false;
		
		int index = fingers[ finger.fingerId ];
		
		if( index >= 0 ) {	//if finger belongs to a level in particular, choose selected item
			
			DrawerItem item = levels[index].End( finger );
			
			// Store the child ring's arc offset on the selected item before selection may rebuild
			// the levels.
			if( index < levels.Count - 1 && !RuntimeServices.EqualityOperator( levels[index].GetSelectedItem(), null ) )	//pass offset to new level
				levels[index].GetSelectedItem().position = levels[index + 1].arcPosition - levels[index].arcStart;
			
			if( !RuntimeServices.EqualityOperator( item, null ) ) {
				SelectItem( item ); 
				
				StateControl.guiAudio.Play( "wheel_tap" );
			}
		}
			
		//get specific look at position on drawer plane, get distance, convert back to level
		Vector3 hit = Vector3.zero;
		Ray ray = StateControl.editorCamera.ScreenPointToRay( finger.position );
		
		Plane plane = new Plane( -Vector3.forward, this.transform.position );
		float dist = 0.0f;
		if( plane.Raycast( ray, out dist ) ) {
			hit = ray.GetPoint( dist );
		} else {
			Debug.Log( "Touch cast missed drawer plane" );
			return false;
		}
					
		int level = Mathf.FloorToInt( ( Vector3.Distance( this.transform.position, hit ) - rootRadius * Mathf.Max(value, 1) ) / ( levelWidth * Mathf.Max(value, 0.01f) ) );
		
		bool animated = false;
		// Only a tap on the root counts here, meaning no level finger, a hit inside the root and
		// no drag. It toggles between fully open and closed.
		if( index < 0 && level < 0 && !grabbedDrawer ) {	//drawer tapped, fully open or close it
			if( openLevels.Count == 0 ) OpenItems( firstItems );	//if fully closed, make sure first items are opened up
			
			if( open ) {
				CloseAll();
				StateControl.guiAudio.Play( "wheel_close" );
			} else {
				OpenAll();
				StateControl.guiAudio.Play( "wheel_open" );
				MaxOpen();
			}
		} else if( dragging ) {
			// On release after a drag, the drawer snaps open when past half of maxValue, or past
			// 0.6 when there is no growth beyond 1. Otherwise it closes.
			if( maxValue > 1 ) {
				if( value > maxValue * 0.5f ) {
					if( maxOpen && value < maxValue ) {
						ResetDrawer();
						animated = true;
						StateControl.guiAudio.Play( "wheel_open" );
					} else {	
						OpenAll();
						StateControl.guiAudio.Play( "wheel_open" );
					}
				} else {
					CloseAll();
					animated = true;
					StateControl.guiAudio.Play( "wheel_close" );
				}
			} else {
				if( value > 0.6f ) {
					if( value != maxValue ) OpenAll();
					else OpenAll( false );
					StateControl.guiAudio.Play( "wheel_open" );
				} else {
					CloseAll();
					animated = true;
					StateControl.guiAudio.Play( "wheel_close" );
				}
			}
		}
		
		if( open && !animated ) MaxOpen();
		
		dragging = false;
		grabbedDrawer = false;
		totalDragDelta = 0;
		turning = false;
		
		fingers.Remove( finger.fingerId );
		return true;
	}
	
	//select a specific item by invoking select on all containing levels
	public virtual void SelectItem( DrawerItem item ) {
		if( !RuntimeServices.EqualityOperator( item, null ) ) {
			int c = openLevels.Count - 1;
			// Close levels from the deepest inward until reaching the item's own level. This
			// relies on item.level being among levels[0..openLevels.Count-1].
			while( levels[c] != item.level ) {	//find our depth and close specificly
				levels[c].fadeLevelIn = true;
				CloseLevel( c );
				c -= 1;
			}
			
			item.level.Select( item );	//select item and open children
			
			DrawerItem[] subItems = item.GetSubItems();
			OpenItems( subItems );
			item.level.fadeLevelIn = fadeLevelsIn;
		}
	}
	
	public virtual void MaxOpen() {
		maxOpen = true;
		hangTimer = 0;
		
		//notify other drawers that they cant be open too
		DrawerRoot[] drawers = (DrawerRoot[])FindObjectsOfType( typeof(DrawerRoot) );
		foreach( DrawerRoot d in drawers ) {
			if( d != this )
				d.otherDrawerOpen = true;
		}
	}
	
	//open all but dont animate, will snap in
	public virtual void OpenAll() {
		OpenAll( true );
	}
	
	public virtual void OpenAll( bool transition ) {
		foreach( DrawerLevel level in levels ) {
			level.open = false;
			level.flagOpen = true;
			level.fadeLevelIn = false;
		}
		if( transition )
			ResetDrawer();
		open = true;
	}
	
	//close all levels, animated all but root, update data
	public virtual void CloseAll() {
		CloseAll( 0 );
	}
	
	public virtual void CloseAll( float wait ) {
		
		//notify root to close by notifying each level specificly
		int c = levels.Count - 1;
		while( c >= 0 ) {
			// open is set true before closing, so the close path in Update treats each level as
			// open and animates it shut.
			levels[c].open = true;
			levels[c].flagOpen = false;
			levels[c].fadeLevelIn = false;
			CloseLevel( c );
			c -= 1;
		}
		
		openLevels = new List<DrawerItem[]>();
		
		// wait delays the start of the shrink curve by that many seconds.
		openCurve = new LinearInterpol( value, 0, closeTime, Time.time + wait );
		openCurve.timeWarp = Interpol.SineSlowStartEnd;
			
		open = false;
		maxOpen = false;
	}
	
	public virtual void CloseLevel( int index ) {
		if( index >= 0 && index < openLevels.Count )
			openLevels.RemoveAt( index );
	}
	
	//close all levels and reopening root levels to max
	public virtual void ResetDrawer( float time ) {
		maxOpen = false;
		
		// Setting hangTimer to hangTime makes the next maxed frame start the shrink right away.
		hangTimer = hangTime;	//reset hangtime
			
		openCurve = new LinearInterpol( value, 1, time );
		openCurve.timeWarp = Interpol.SineSlowStartEnd;
		
		for( int level = 0; level < levels.Count; level++ ) {
			levels[level].fadeLevelIn = false;
			levels[level].ResetCurve( value, time );
		}
		
		//show other drawers max open
		DrawerRoot[] drawers = (DrawerRoot[])FindObjectsOfType( typeof(DrawerRoot) );
		foreach( DrawerRoot d in drawers ) {
			if( d != this )
				d.otherDrawerOpen = false;
		}
	}
	
	public virtual void ResetDrawer() {
		ResetDrawer( openTime );
	}
	
	public virtual void ReOpen() {
		if( value == maxValue ) {
			MaxOpen();
			if( openCurve != null )
				openCurve = null;
		}
	}
	
	//pass along end touch events
	public override bool Cancel( Finger finger, int catchOrder ) {
		return End( finger, catchOrder );
	}
	
	//setup level hierarchy if it doesnt exist
	public virtual void SetLevel( int level, DrawerItem[] items, bool openingAll ) {
		
		//create level if it doesnt exist
		while( levels.Count <= level ) {
			// Grow the levels list up to the requested index. A prefab without DrawerLevel stops
			// setup and leaves a null entry in the list.
			levels.Add( GameObject.Instantiate<GameObject>( levelObject ).GetComponent<DrawerLevel>() );
			if( levels[levels.Count - 1] == null ) {
				Debug.Log( "Bad levelObject, DrawerLevel component missing." );
				return;
			}
			levels[level].transform.position = this.transform.position;
			levels[levels.Count - 1].Init();	
			levels[levels.Count - 1].transform.rotation = Quaternion.identity;	//reset any rotations we accumulate due to parenting
			levels[levels.Count - 1].root = this;
			if( !openingAll )
				levels[levels.Count - 1].fadeLevelIn = fadeLevelsIn;
		}
		
		//compute distance to level
		float dist = rootRadius + level * levelWidth;
		
		levels[level].SetSize( dist, levelWidth ); //update size of level
		levels[level].SetItemScale( itemScale, itemSpacing ); //update item scale
		levels[level].SetArc( arcStart, arc ); //update level item arc
		levels[level].ClearItems(); //clear items
		levels[level].SetItems( items ); //set items
		levels[level].transform.position = this.transform.position;
		levels[level].transform.rotation = Quaternion.identity;	//reset any rotations we accumulate due to parenting
	}
	
	public virtual void SetLevel( int level, DrawerItem[] items ) {
		SetLevel( level, items, false );
	}
	
	//open up all levels at each index
	public virtual void OpenIndicies( int[] indicies, bool maintainLastSelection ) {
		
		//only open up new levels, if current level has a new selection and not maintaining selection - close it
		
		while( openLevels.Count > 0 )
			CloseLevel( openLevels.Count - 1 );
		
		DrawerItem[] items = firstItems;
		openLevels.Add( items );
		
		
		for( int i = 0; i < indicies.Length; i++ ) {
			
			int index = indicies[i];
			
			//if we want to maintain selection and we are opening up the next to last level, determine if a selection exists in the current level and change the selection to be opened
			if( i == indicies.Length - 1 ) {
				if( maintainLastSelection ) {
					// The user's current choice on the last level is used only when exactly one
					// item is selected. With none or several selected, the given index is kept.
					int selection = -1;
					for( int j = 0; j < items.Length; j++ ) {
						if( items[j].selected ) {
							if( selection == -1 ) {
								selection = j;
							} else {
								selection = -1;
								break;
							}
						}
					}
					if( selection != -1 )
						index = selection;
				}
			}
			
			//open all items along path
			if( index >= 0 && index < items.Length ) {
				foreach( DrawerItem iter in items )
					iter.Unselect();
				
				items[index].Select();
				items = items[index].GetSubItems();
			}
				
			if( RuntimeServices.EqualityOperator( items, null ) )
				break;
			
			openLevels.Add( items );
		}
		
		if( !open )
			OpenAll();
	}
	
	//open a specific level - cannot specify level, just specific items
	public virtual int OpenItems( DrawerItem[] items ) {
		
		//open all items along path
		int levelsOpened = 0;
			
		while( !RuntimeServices.EqualityOperator( items, null ) ) {
			openLevels.Add( items );
			levelsOpened++;
			
			bool selection = false; 
			// Follow the existing selection down. Without one, pick a default: defaultSelections
			// for this depth if it is in range, else the first item.
			for( int i = 0; i < items.Length; i++ ) {	//search for a selection
				if( items[i].selected ) {
					items = items[i].GetSubItems();
					selection = true;
					break;
				}
			}
			
			//no selection set, choose first item
			if( !selection ) {
				
				//dont open levels if none of the items should be selectable
				if( noAutoSelect || ( items.Length > 0 && items[0].multipleSelection ) )
					break;
				
				//open only selected item
				if( items.Length > 0 ) {
					
					// The first test must pass before the array is indexed. Swapping their order
					// would read past defaultSelections.
					if( openLevels.Count <= defaultSelections.Length && defaultSelections[ openLevels.Count - 1 ] < items.Length ) {
						int i = defaultSelections[ openLevels.Count - 1 ];
						items[ i ].Select();
						items = items[ i ].GetSubItems();
					} else {
						items[0].Select();
						items = items[ 0 ].GetSubItems();
					}
				}
			}
			
			// An empty sub-item array counts as no children and ends the walk.
			if( !RuntimeServices.EqualityOperator( items, null ) && items.Length == 0 )
				items = null;
		}
		
		return levelsOpened;
	}
	
	
	//on disabled called, make sure levels disable as well(because parenting blocks them from turning off)
	public virtual void OnDisable() {
		foreach( DrawerLevel level in levels ) {
			if( level ) {
				level.gameObject.SetActive( false );
			}
		}
		
		// The overlay is destroyed on disable and a fresh one is made through SetOverlay. OnEnable
		// shows the renderers again once no overlay exists.
		if( overlay ) {
			GameObject.Destroy( overlay );
			overlay = null;	//null it so it will be recreated
		}
	}
	
	//on enable called, levels should come back but not take overlay, so make sure they become active
	public virtual void OnEnable() {
		foreach( DrawerLevel level in levels ) {
			if( level ) {
				level.gameObject.SetActive( true );
			}
		}
		
		if( overlay == null )
			Show();
	}
	
	//have an overlay indicate the selected item in the same position - only seen after maxed for now
	public virtual void SetOverlay( Texture2D texture, Vector3 offset ) {
		//create an overlay is none exists
		if( overlay == null ) {
			overlay = GameObject.Instantiate<GameObject>( overlayObject );
			// A new overlay starts hidden at a fifth of rootRadius and appears once Show is
			// called.
			overlay.transform.localScale = Vector3.one * rootRadius * 0.2f;
			Hide();	//hide overlay until drawer is shown
		}
		
		//really strange bug. I know its not beautiful, but I need that *2 factor or it multiplies the offset basically twice, i just don't know why...
		overlayOffset = offset;
		overlay.transform.position = this.transform.position + overlayOffset * rootRadius * 0.2f * 2 - Vector3.forward * 0.001f;
		overlay.GetComponent<Renderer>().material.mainTexture = texture;
	}
	
	public virtual void ClearOverlay() {
		if( overlay ) {
			GameObject.Destroy( overlay );
			overlay = null;
			Show();
		}
	}
	
	public virtual void Hide() {
		this.GetComponent<Renderer>().enabled = false;
		
		Renderer[] components = this.GetComponentsInChildren<Renderer>();
		for( int i = 0; i < components.Length; i++ ) {
			components[i].enabled = false;
		}
	}
	
	public virtual void Show() {
		this.GetComponent<Renderer>().enabled = true;
		
		foreach( Renderer r in GetComponentsInChildren(typeof(Renderer)) ) {
			r.enabled = true;
		}
	}	
	
	public virtual void FadeIn() {
		fadeCurve = new LinearInterpol( GetComponent<Renderer>().material.color.a, 1, fadeTime );
		fadeCurve.timeWarp = Interpol.SineSlowStartEnd;
	}
	
	public virtual void FadeOut() {
		fadeCurve = new LinearInterpol( GetComponent<Renderer>().material.color.a, 0, fadeTime );
		fadeCurve.timeWarp = Interpol.SineSlowStartEnd;
	}
	
	public virtual bool IsOpen() {
		return open;
	}
	
	public virtual bool IsMaxOpen() {
		return ( maxValue > 1 && value == maxValue );
	}
	
	public virtual bool IsOpeningToMax() {
		return ( maxOpen && maxValue > 1 );
	}
	
	public virtual float GetTargetValue() {
		return maxOpen ? maxValue : 1;
	}
	
	public virtual List<DrawerItem[]> OpenLevels {
		get {
			return openLevels;
		}
	}
	
	//return which item is selected in the list
	public virtual int GetSelectedIndex( DrawerItem[] items ) {
		for( int i = 0; i < items.Length; i++ ) {
			if( items[i].selected ) {
				return i;
			}
		}
		
		return -1;
	}
	
	//select the correct item
	public virtual void Select( DrawerItem[] items, int index ) {
		for( int i = 0; i < items.Length; i++ ) {
			if( i == index ) {
				items[i].Select();
				continue;
			} else if( !items[index].multipleSelection || !items[i].multipleSelection ) {
				items[i].Unselect();
			}
		}
	}
	
	public virtual void UnselectAll( DrawerItem[] items ) {
		foreach( DrawerItem item in items ) {
			item.Unselect();
		}
	}
}
