using UnityEngine;
using System.Collections.Generic;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;


/*
 * TouchControl script
 * Manages all touch and mouse events before sending them to individual "Controller" scripts
 */
[System.Serializable]
public class TouchControl : MonoBehaviour
	{

	[NonSerialized]
	public static TouchControl instance;

	public bool enableMouseControl;

	public List<Controller> controllers = new List<Controller>();
	private List<Finger> fingers = new List<Finger>();
	public List<Controller> removeControllers = new List<Controller>();

	bool mouseButtonDown;
	bool rightMouseDown;
	Vector2 rightMousePosition;

	/*
	 * Setup Controller scripts and take care of singleton-esque nonsense
	 */
	public virtual void Awake()
		{
		// This is an officially sanctioned singleton
		TouchControl.instance = this;

		// Mouse events are built in MouseControl, so Unity's touch-to-mouse simulation is turned
		// off to keep one touch from being handled twice.
		Input.simulateMouseWithTouches = false;

		// The list order sets dispatch priority. Each controller that accepts an event receives
		// the running id, which counts the controllers that have already accepted.
		controllers.Add( (Controller) GetComponent(typeof(GUIController)) );
		controllers.Add( (Controller) GetComponent(typeof(SelectorController)) );
		controllers.Add( (Controller) GetComponent(typeof(TexPaint)) );
		controllers.Add( (Controller) GetComponent(typeof(PartController)) );
		controllers.Add( (Controller) GetComponent(typeof(CameraController)) );
		}

	/*
	 * Add a new controller to the start of the controller list
	 */
	public virtual void AddFirst (Controller controller)
		{
		controllers.Insert(0, controller);
		}

	/*
	 * Adds a controller after another controller in the controller list, used for content specific controllers.
	 */
	public virtual bool AddAfter (Type ct, Controller controller)
		{
		for (int i = 0; i < controllers.Count; i++)
			if (RuntimeServices.EqualityOperator(((object)controllers[i]).GetType(), ct) )
				{
				controllers.Insert(i + 1, controller);
				return true;
				}

		return false;
		}

	/*
	 * Removes a controller from the main list once it is safe (end of the update loop).
	 */
	public virtual void Remove (Controller controller)
		{
		// Removal is deferred because removing from controllers while a foreach walks it would
		// throw. The list is pruned at the start of the next Update.
		removeControllers.Add(controller);
		}

	/*
	 * Generates touch events for a mouse
	 */
	public virtual void MouseControl ()
		{
		Finger finger = null;
		
		if (Input.GetMouseButton(0) && !mouseButtonDown)
			{
			mouseButtonDown = true;
			
			bool doubleTap = false;
			// A matched Waiting finger is reused, so the double tap's listeners attach to the same
			// Finger object.
			foreach (Finger fing in fingers)
				{
				finger = fing;
				
				if (finger.DoubleTap(Input.mousePosition))
					{
					finger.SetMouse(Input.mousePosition, 0, true, false);
					doubleTap = true;
					
					break;
					}
				}
			
			// If no controller accepts the DoubleTap, the reused finger is offered again as an
			// ordinary Touch.
			bool handled = false;

			int i;
			if (doubleTap)
				{
				i = 0;
				foreach (Controller controller in controllers)
					{
					if (controller.DoubleTap(finger, i))
						{
						finger.listeningControllers.Add(controller);
						handled = true;
						++i;
						}
					}
				}
			
			if (!handled)
				{
				if (!doubleTap)
					{
					finger = new Finger();
					fingers.Add(finger);
					finger.SetMouse(Input.mousePosition, 0, true, false);
					}
				
				// If this is a double tap, send through as a Tap. If that isn't handled, then send through as a Touch instead
				
				i = 0;
				foreach (Controller controller in controllers)
					{
					if (controller.Touch(finger, i))
						{
						finger.listeningControllers.Add(controller);
						++i;
						}
					}
				}
			}
		else
			{	
			if (!Input.GetMouseButton(0) && mouseButtonDown)
				{
				mouseButtonDown = false;
				
				// The mouse always uses finger id 0. Touches also start numbering fingerIds at 0,
				// and the mouse path only runs on desktop platforms or when there are no touches.
				finger = GetFinger(0);
				
				// The mouse finger may already have been removed, for example after EndAll or once
				// it was Ended, so a release or drag with no live finger is ignored.
				if (finger == null)
					return;
				
				finger.SetMouse(Input.mousePosition, 0, false, true);
				}
			else if (Input.GetMouseButton(0) && mouseButtonDown)
				{
				finger = GetFinger(0);
				
				if (finger == null)
					return;
				
				finger.SetMouse(Input.mousePosition, 0, false, false);
				}
			
			if (finger != null)
				DispatchEvents(finger);
			}
		}

	/*
	 * Dispatches touch events to any listening controllers
	 */
	public virtual void DispatchEvents (Finger finger)
		{
		int id, i;
		if (finger.longPress)
			{
			finger.longPress = false;
			
			bool handled = false;

			id = 0;
			foreach (Controller controller in finger.listeningControllers)
				{
				if (controller.LongPress(finger, id))
					{
					handled = true;
					++id;
					}
				}
			
			// If a controller handles a long press, skip all other events for this frame
			if (handled)
				return;
			}

		if (finger.phase==Phase.Moved)
			{
			// Controller.Move() gives the controller a chance to indicate no more input
			// is wanted until the next touch on the controller

			id = 0;
			// A controller that returns false from Move or Stationary stops listening for the rest
			// of this touch. The index is stepped back after RemoveAt so the next controller is
			// not skipped. The id still advances for every controller.
			for (i = 0; i < finger.listeningControllers.Count; i++)
				{
				if (!(finger.listeningControllers[i].Move(finger, id)))
					{
					finger.listeningControllers.RemoveAt(i);
					--i;
					}

				++id;
				}
			}
		else if (finger.phase==Phase.Stationary)
			{
			id = 0;
			for (i = 0; i < finger.listeningControllers.Count; i++)
				{
				if (!(finger.listeningControllers[i].Stationary(finger, id)))
					{
					finger.listeningControllers.RemoveAt(i);
					--i;
					}

				++id;
				}
			}
		else if (finger.phase==Phase.Ended ||
				finger.phase==Phase.Waiting)
			{
			// Tap is sent before End, and both go to the same listeners. A Waiting finger gets End
			// now, even if a double tap may follow later.
			if (finger.tap)
				{
				finger.tap = false;

				id = 0;
				foreach (Controller controller in finger.listeningControllers)
					{
					if (controller.Tap(finger, id))
						++id;
					}
				}
			
			id = 0;
			foreach (Controller controller in finger.listeningControllers)
				{
				if (controller.End(finger, id))
					++id;
				}
			}
		}

	/*
	 * Update touch logic
	 */
	public virtual void Update ()
		{
		// Paused or startup frames skip all dispatch, including pending removals and finger
		// cleanup.
		if (StateControl.paused || StateControl.mode==Modes.STARTUP)
			return;
		
		// Remove controllers that need to be removed
		foreach (Controller removeController in removeControllers)
			{
			controllers.Remove(removeController);
			}
		
		// The list is replaced rather than cleared, so a Remove call made during this frame's
		// dispatch waits for the next frame.
		removeControllers = new List<Controller>();
		
		for (int i = 0; i < Input.touchCount; i++)
			{
			Touch touch = Input.GetTouch(i);
			Finger finger = null;
			
			int id;
			if (touch.phase==UnityEngine.TouchPhase.Began)
				{
				bool doubleTap = false;
				foreach (Finger fing in fingers)
					{
					// If the loop finishes without a match, finger holds the last element, but it
					// is replaced below because doubleTap stays false.
					finger = fing;
					
					if (finger.DoubleTap(touch.position))
						{
						finger.Set(touch, true);
						doubleTap = true;
						
						break;
						}
					}
				
				bool handled = false;
				
				// If this is a double tap, send through as a Tap. If that isn't handled, then send through as a Touch instead
				if (doubleTap)
					{
					id = 0;
					foreach (Controller controller in controllers)
						{
						if (controller.DoubleTap(finger, id))
							{
							finger.listeningControllers.Add(controller);
							handled = true;
							++id;
							}
						}
					}
				
				if (!handled)
					{
					if (!doubleTap)
						{
						finger = new Finger();
						fingers.Add(finger);
						finger.Set(touch, true);
						}
					
					id = 0;
					foreach (Controller controller in controllers)
						{
						if (controller.Touch(finger, id))
							{
							finger.listeningControllers.Add(controller);
							++id;
							}
						}
					}
				}
			else
				{
				// GetFinger skips Waiting fingers, so a lifted finger whose id Unity reuses is not
				// mistaken for the old touch.
				finger = GetFinger(touch.fingerId);
				
				if (finger == null)
					{
					continue;
					}
				
				finger.Set(touch);

				if (finger.longPress)
					{
					finger.longPress = false;
					
					bool handled = false;

					id = 0;
					foreach (Controller controller in finger.listeningControllers)
						{
						if (controller.LongPress(finger, id))
							{
							handled = true;
							++id;
							}
						}
					
					// If a controller handles a long press, skip all other events for this frame
					if (handled)
						continue;
					}


				if (finger.phase==Phase.Moved)
					{
					id = 0;
					for ( int j = 0; j < finger.listeningControllers.Count; j++)
						{
						if ( !(finger.listeningControllers[j].Move(finger, id)) )
							{
							finger.listeningControllers.RemoveAt(j);
							--j;
							}
						
						++id;
						}
					}
				else if (finger.phase==Phase.Stationary)
					{
					id = 0;
					for ( int j = 0; j < finger.listeningControllers.Count; j++)
						{
						if ( !(finger.listeningControllers[j].Stationary(finger, id)) )
							{
							finger.listeningControllers.RemoveAt(j);
							--j;
							}
						
						++id;
						}
					}
				else if (finger.phase==Phase.Ended ||
						finger.phase==Phase.Waiting)
					{
					if (finger.tap)
						{
						finger.tap = false;

						id = 0;
						foreach (Controller controller in finger.listeningControllers)
							{
							if (controller.Tap(finger, id))
								++id;
							}
						}
					
					id = 0;
					foreach (Controller controller in finger.listeningControllers)
						{
						if (controller.End(finger, id))
							++id;
						}
					}
				}
			}
		
		// On desktop players the mouse is used only when there are no touches. In the editor the
		// mouse is always polled.
		if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor ||
				UnityEngine.Application.platform == RuntimePlatform.WindowsEditor ||
				((UnityEngine.Application.platform == RuntimePlatform.WSAPlayerX86 ||
				UnityEngine.Application.platform == RuntimePlatform.WSAPlayerX64 ||
				UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) &&
				Input.touchCount==0))
			{
			MouseControl();
			}
		
		// Clean up Finger instances marked as Ended, or done waiting for a double tap
		for (int i = 0; i < fingers.Count; i++)
			{
			if (fingers[i].phase == Phase.Ended)
				{
				fingers.RemoveAt(i);
				--i;
				}
			else if (fingers[i].phase == Phase.Waiting)
				{
				// Once the double-tap window passes, a Waiting finger is dropped and cannot be
				// matched again.
				if ((Time.time - fingers[i].tapEndTime) > fingers[i].doubleTapTime)
					{
					fingers.RemoveAt(i);
					--i;
					}
				}
			}
		}

	/*
	 * Attempts to find a finger instance that isn't waiting for a double tap for a given ID, then returns it if one exists
	 */
	public virtual Finger GetFinger (int fingerId)
		{
		foreach (Finger f in fingers)
			{
			if (f.phase != Phase.Waiting && f.fingerId == fingerId)
				return f;
			}
		
		return null;
		}

	/*
	 * Tells all fingers to send End() events to listeners who haven't been notified yet. Used on quit pause.
	 */
	public virtual void EndAll ()
		{
		// Fingers left Waiting have already received End, so this sends it to them a second time.
		foreach (Finger finger in fingers)
			{
			
			if (finger.phase == Phase.Ended)
				continue;
			
			finger.phase = Phase.Ended;
			
			int id = 0;
			foreach (Controller controller in finger.listeningControllers)
				{
				if (controller.End(finger, id))
					++id;
				}
			}
		}

	}
