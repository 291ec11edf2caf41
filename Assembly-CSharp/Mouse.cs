/*
 * Records pointer input as a list of gestures and replays it as a state machine. A gesture is
 * either a rest span, whose single times entry holds its total duration, or a pressed stroke of
 * positions with matching cumulative timestamps. Recording calls Rest, Down and Move each frame,
 * and Move extends the last gesture, so one must already exist. Playback walks the gestures in
 * order with gestureTimer, setting mouseState and mousePosition.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Mouse {
	
	public int mouseId;
	public List<Gesture> gestures;
	public float playbackTimer;
	public float gestureTimer;
	public int playbackGesture;
	public MouseState mouseState;
	
	public Vector2 mousePosition;
	
	public Mouse(int id) {
		gestures = new List<Gesture>(); 
		mouseState = MouseState.Rest;
		mouseId = id;
	}
	
	public virtual void Rest(float deltaTime) {
		// Consecutive rest frames merge into one gesture, so a pause of many frames adds a single
		// entry.
		if (gestures.Count==0 || !gestures[gestures.Count-1].rest)
			gestures.Add(new Gesture(deltaTime));
		else
			gestures[gestures.Count-1].Add(deltaTime);
	}
	public virtual void Down(float deltaTime, Vector2 position) {
		gestures.Add(new Gesture(deltaTime, position));
	}
	public virtual void Move(float deltaTime, Vector2 position) {
		gestures[gestures.Count-1].Add(deltaTime, position);
	}
	
	public virtual void Playback(float deltaTime) {
		if (gestures.Count==0) return;
		
		playbackTimer += deltaTime;
		gestureTimer += deltaTime;
		
		// Advances once the current gesture's duration is exceeded; e.g. a 0.5 s rest followed by
		// a stroke switches when gestureTimer passes 0.5 and reports Down at the stroke's first
		// position.
		if (gestureTimer > gestures[playbackGesture].timeElapsed) {
			playbackGesture++;
			gestureTimer = 0.0f;
			
			if (playbackGesture >= gestures.Count) {
				mouseState = MouseState.Ended;
			} else if (gestures[playbackGesture].rest && (mouseState != MouseState.Up && mouseState != MouseState.Rest)) {
				mouseState = MouseState.Up;
			} else if (!gestures[playbackGesture].rest) {
				mousePosition = gestures[playbackGesture].GetPosition(0.0f);
				mouseState = MouseState.Down;
			} else {
				mouseState = MouseState.Rest;
			}
			
		} else if (gestures[playbackGesture].rest == true) { 
			
			mouseState = MouseState.Rest;
			
		} else { 
			
			mousePosition = gestures[playbackGesture].GetPosition(gestureTimer);
			
			if (mouseState == MouseState.Rest || mouseState == MouseState.Up)
				mouseState = MouseState.Rest;
			else if (gestures[playbackGesture].IsUp(gestureTimer))
				mouseState = MouseState.Up;
			else
				mouseState = MouseState.Move;
		} 
	}
	
	
	
}

[System.Serializable]
public class Gesture {
	
	public float timeElapsed;
	public bool rest;
	public List<Vector2> positions;
	public List<float> times;
	
	public Gesture(float deltaTime) {
		positions = new List<Vector2>();
		times = new List<float>();
		
		rest = true;
		
		times.Add(0);
		Add(deltaTime);
	}
	public Gesture(float deltaTime, Vector2 position) {
		positions = new List<Vector2>();
		times = new List<float>();
		
		Add(deltaTime, position);
	}
	
	public virtual void Add(float deltaTime) {
		timeElapsed += deltaTime;
		times[0] = timeElapsed;
	}
	public virtual void Add(float deltaTime, Vector2 position) {
		timeElapsed += Time.deltaTime;
		times.Add(timeElapsed);
		positions.Add(position);
	}
	
	/// <summary>
	/// Returns the first sample whose timestamp reaches time, else the last; e.g. times 0.02 and
	/// 0.04 with time 0.03 give the second position.
	/// </summary>
	public virtual Vector2 GetPosition(float time) {
		for (int index = 0; index < positions.Count; index++) {
			if (times[index] >= time || index == positions.Count-1)
				return positions[index];
		}
		
		return Vector2.zero;
	}
	
	public virtual bool IsUp(float time) {
		if (times.Count < 2)
			return true;
		return times[times.Count-2] < time;
	}
}
