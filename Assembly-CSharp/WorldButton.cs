/*
 * Pins a world-space button to a chosen screen corner at its own depth. A touch counts as a hit
 * when its world point lies within five times the button's x scale of the button's position.
 */
using UnityEngine;

public enum AnchorPosition
{
	TopLeft, 
	TopRight, 
	BotRight, 
	BotLeft
};

[System.Serializable]
public class WorldButton : MonoBehaviour {
	
	public AnchorPosition anchor;
	
	public void Start () {
		// Each corner's screen point is turned into a world point at the button's current z.
		switch (this.anchor) {
		case AnchorPosition.TopLeft:
			this.transform.position = Util.GetPointAtDepth(new Vector2(0, Screen.height), this.transform.position.z);
			break;
		case AnchorPosition.TopRight:
			this.transform.position = Util.GetPointAtDepth(new Vector2(Screen.width, Screen.height), this.transform.position.z);
			break;
		case AnchorPosition.BotRight:
			this.transform.position = Util.GetPointAtDepth(new Vector2(Screen.width, 0), this.transform.position.z);
			break;
		case AnchorPosition.BotLeft:
			this.transform.position = Util.GetPointAtDepth(new Vector2(0, 0), this.transform.position.z);
			break;
		}
	}
	
	public bool Hit(Vector2 position) {
		Vector3 hitLoc = Util.GetPointAtDepth(position, this.transform.position.z);
		// A distance exactly equal to the radius still counts as a hit; End uses the same test.
		return !(Vector3.Distance(this.transform.position, hitLoc) > this.transform.localScale.x * 5);
	}
	
	public bool End(Vector2 position) {
		Vector3 endLoc = Util.GetPointAtDepth(position, this.transform.position.z);
		return !(Vector3.Distance(this.transform.position, endLoc) > this.transform.localScale.x * 5);
	}
}
