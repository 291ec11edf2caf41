/*
 * Tracks one touch or mouse pointer across frames and classifies it as a tap, long press or double
 * tap, from the elapsed Time.time and the distance from its start position. Set takes Unity Touch
 * data and SetMouse takes mouse data, each with an initial flag to start a new gesture. On
 * release, a quick touch that stayed close enters Waiting, so a following press nearby can be
 * recognised by DoubleTap. The tap and longPress flags are only raised here and are left for the
 * caller to clear.
 */
using UnityEngine;
using System.Collections.Generic;


/*
 * Finger class for mobile input
 */
[System.Serializable]
public class Finger
	{

	public Phase phase;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaTime;
	public int fingerId;

	public float startTime;
	public Vector2 startPosition;
	public Vector2 previousPosition = UnityEngine.Vector2.zero;

	/// <summary>
	/// Cleared once the long press fires or the pointer leaves longRadius, so longPress is not
	/// raised again on later frames of the same gesture.
	/// </summary>
	public bool waitingForLongPress = true;

	public bool longPress;
	public bool tap;

	// In seconds
	public float longPressTime = 0.5f;
	public float tapTime = 0.3f;
	public float tapEndTime;

	// As percent of widest dimension
	public float tapRadius = 0.03f;
	/// <summary>
	/// At a screen width of 1000 pixels, this allows 8 pixels of drift for a long press and 30 for
	/// a tap.
	/// </summary>
	public float longRadius = 0.008f;

	public bool tapRadiusBroken;
	public bool longRadiusBroken;

	/// <summary>
	/// Time after tapEndTime during which a new press can count as a double tap.
	/// </summary>
	public float doubleTapTime = 0.5f;

	public PartControl part;

	public List<Controller> listeningControllers = new List<Controller>();

	public bool wasSet;


	/*
	 * Sets the properties of a finger from a Unity Touch object.
	 */
	public virtual void Set(Touch touch)
		{
		Set (touch, false);
		}

	/*
	 * Determines if a touch is a potential tap
	 */
	public virtual bool PotentialTap()
		{
		// True once a tap has been flagged, or while the pointer is still within tapRadius and
		// less than tapTime has passed since the start.
		return tap || (!tapRadiusBroken && (Time.time - startTime) < tapTime);
		}
		
	/// <summary>
	/// initial starts a new gesture by recording its start time and position and replacing the
	/// controller list.
	/// </summary>
	public virtual void Set (Touch touch, bool initial)
		{
		if (initial)
			{
			startTime = Time.time;
			startPosition = touch.position;
			
			listeningControllers = new List<Controller>();
			}
		
		position = touch.position;
		
		// Once set, the broken flags stay set for the rest of the gesture, even if the pointer
		// returns near the start.
		if (!(tapRadiusBroken) &&
				!(Vector2.Distance(position, startPosition) <= tapRadius * Screen.width))
			tapRadiusBroken = true;
			
		if (!(longRadiusBroken) &&
				!(Vector2.Distance(position, startPosition) <= longRadius * Screen.width))
			{
			longRadiusBroken = true;
			waitingForLongPress = false;
			}
		
		// Fires once the pointer has stayed within longRadius for at least longPressTime, whether
		// or not it has lifted.
		if (waitingForLongPress &&
				!(longRadiusBroken) &&
				!((Time.time - startTime) < longPressTime))
			{
			longPress = true;
			waitingForLongPress = false;
			}
			
		// Measured from previousPosition, not taken from the Touch. On a finger's first call
		// previousPosition is zero, so the delta equals the whole position.
		deltaPosition = position - previousPosition;
		deltaTime = touch.deltaTime;
		fingerId = touch.fingerId;
		
		previousPosition = position;
		
		wasSet = true;
			
		
		if (touch.phase==UnityEngine.TouchPhase.Began)
			phase = Phase.Began;
		else if (touch.phase==UnityEngine.TouchPhase.Moved)
			phase = Phase.Moved;
		else if (touch.phase==UnityEngine.TouchPhase.Stationary)
			phase = Phase.Stationary;
		else if (touch.phase==UnityEngine.TouchPhase.Ended || touch.phase==UnityEngine.TouchPhase.Canceled)
			{
			// A short release that stayed close becomes Waiting, which keeps the finger alive for
			// a double tap; anything else becomes Ended.
			if (tapRadiusBroken || (Time.time - startTime) >= tapTime)
				phase = Phase.Ended;
			else
				phase = Phase.Waiting;
				
			if (phase == Phase.Waiting && (Time.time - startTime) < tapTime)
				tap = true;
				
			tapEndTime = Time.time;
			}
		}

	/// <summary>
	/// Unlike Set, the phase is derived from movement and the delta is taken against the last
	/// position before that position is overwritten.
	/// </summary>
	public virtual void SetMouse (Vector2 mousePosition, int mouseId, bool initial, bool end)
		{
		if (initial) 
			{
			startTime = Time.time;
			startPosition = mousePosition;
			phase = Phase.Began;

			listeningControllers = new List<Controller>();
			}
		else if (end)
			{
			if (tapRadiusBroken || (Time.time - startTime) >= tapTime)
				phase = Phase.Ended;
			else
				phase = Phase.Waiting;

			if (!(tapRadiusBroken) && (Time.time - startTime) < tapTime)
				tap = true;

			tapEndTime = Time.time;
			}
		else
			{
			if (Vector2.Distance(mousePosition, position) == 0)
				phase = Phase.Stationary;
			else
				phase = Phase.Moved;
			}

		deltaPosition = mousePosition - position;
		deltaTime = Time.deltaTime;
		position = mousePosition;
		fingerId = mouseId;

		if (!(tapRadiusBroken) &&
				!(Vector2.Distance(position, startPosition) <= tapRadius * Screen.width))
			tapRadiusBroken = true;

		if (!(longRadiusBroken) &&
				!(Vector2.Distance(position, startPosition) <= longRadius * Screen.width))
			{
			longRadiusBroken = true;
			waitingForLongPress = false;
			}

		if (waitingForLongPress &&
				!(longRadiusBroken) &&
				!((Time.time - startTime) < longPressTime))
			{
			longPress = true;
			waitingForLongPress = false;
			}
		}

	/// <summary>
	/// True only while Waiting, under doubleTapTime since release, and within tapRadius of the
	/// earlier start. For example, a release at 10.0 accepts a press at 10.3.
	/// </summary>
	public virtual bool DoubleTap(Vector2 position)
		{
		return phase == Phase.Waiting &&
			!((Time.time - tapEndTime) >= doubleTapTime ||
					(Vector2.Distance(position, startPosition) >= tapRadius * Screen.width));
		}
	}
