/*
 * Feeds left-button input into two shared Mouse recordings, one per index, each recorded only
 * while its recording flag is set. Start must run before Update, which indexes both lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MouseRecord : MonoBehaviour {
	
	[System.NonSerialized]
	public static List<Mouse> mice = new List<Mouse>();
	[System.NonSerialized]
	public static List<bool> recording = new List<bool>();
	
	private static bool[] started = new bool[2];
	
	public void Start() {
		mice.Add(new Mouse(0));
		mice.Add(new Mouse(1));
		
		recording.Add(false);
		recording.Add(false);
	}

	public void Update() {
		for (int i = 0; i < 2; i++) {
			if (!recording[i]) {
				started[i] = false;
				continue;
			}
			
			// Opens a stroke on a fresh press, or when recording starts while the button is
			// already held.
			if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && !started[i])) {
				mice[i].Down(Time.deltaTime, Input.mousePosition);
				started[i] = true;
			}
			else if (Input.GetMouseButton(0))
				mice[i].Move(Time.deltaTime, Input.mousePosition);
			else
				mice[i].Rest(Time.deltaTime);
		}
	}
	
	
	public static void Clear() {
		mice = new List<Mouse>();
		started = new bool[2];
		mice.Add(new Mouse(0));
		mice.Add(new Mouse(1));
	}
}
