/*
 * Places an undo and a redo button at the bottom of the screen. A touch that begins and ends on
 * the same button fires Undo or Redo.
 */
using UnityEngine;


[System.Serializable]
public class UndoRedoGUI : MonoBehaviour {
	public GUITexture undoButton;
	public GUITexture redoButton;
	
	Finger undoFinger;
	Finger redoFinger;
	
	float buttonSize = 0.1f;
	float buttonSideMargin = 0.2f;
	float buttonBottomMargin = 0.02f;
	
	// Use this for initialization
	public void Start () {
		Rect newInset = new Rect();
		newInset.width = buttonSize * Util.screen.width;
		newInset.height = newInset.width;
		newInset.y = buttonBottomMargin * Util.screen.width;
		
		// On a 1000-pixel-wide screen the buttons are 100 pixels square and 20 pixels up, with
		// redo at x 700 and undo at 200, each 200 pixels from the centre.
		newInset.x = Util.screen.width / 2 + buttonSideMargin * Util.screen.width;
		redoButton.pixelInset = newInset;
		
		newInset.x = Util.screen.width / 2 - newInset.width - buttonSideMargin * Util.screen.width;
		undoButton.pixelInset = newInset;
	}
	
	public bool Hit (Finger finger) {
		// Touches are ignored in construction and detail modes, and undo is tested before redo.
		if (StateControl.mode == Modes.CONSTRUCTION || StateControl.mode == Modes.DETAIL) return false;
		
		if (undoButton.HitTest(finger.position)) {
			undoFinger = finger;
			return true;
		}
		
		if (redoButton.HitTest(finger.position)) {
			redoFinger = finger;
			return true;
		}
		
		return false;
	}
	
	public void End(Finger finger) {		
		// Acts only when the ending touch has the starting finger's ID and is still over the
		// button.
		if (undoFinger != null && finger.fingerId == undoFinger.fingerId && undoButton.HitTest(finger.position)) {
			StateControl.Undo();
		}
		
		if (redoFinger != null && finger.fingerId == redoFinger.fingerId && redoButton.HitTest(finger.position)) {
			StateControl.Redo();
		}
	}
}
