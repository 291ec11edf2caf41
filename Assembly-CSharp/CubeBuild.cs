using System.Collections; // needed for emumeration 
using System.Collections.Generic; // needed for emumeration 
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class CubeBuild : MonoBehaviour {// builds each crate on its own with -ienum
	
	private float t;
	public Vector3 startP; // stores initial starting positions for others to interact with
	public Vector3 endP;
	public Vector3 startS;
	public Vector3 endS;
	
	// Use this for initialization
	public void  Start (){
	transform.localScale = new Vector3(0, 0, 0);
	
	}
	
	// Update is called once per frame
	public void  Update (){
	
	}
	
	/// <summary>
	/// Waits, then interpolates scale and position over animLength seconds.
	/// </summary>
	public IEnumerator Build ( Vector3 startPos, Vector3 endPos, Vector3 startScale, Vector3 endScale, float startWait, float animLength ){//do beginning and end, animation in between
		
		yield return new WaitForSeconds(startWait);//wait x seconds befoore doing anything
		
		t = 0;
		// With an animLength of 0 or less the loop never runs and the tile does not move, but the
		// values below are still stored.
		while(t < animLength){//minor anction every Time.deltatime
			t += Time.deltaTime;
			// t can pass animLength on the last frame. Lerp clamps at 1, so the tile ends exactly
			// at endScale and endPos.
			transform.localScale = new Vector3( Mathf.Lerp(startScale.x, endScale.x, t / animLength), Mathf.Lerp(startScale.y, endScale.y, t / animLength), Mathf.Lerp(startScale.z, endScale.z, t / animLength));
			transform.position = new Vector3( Mathf.Lerp(startPos.x, endPos.x, t / animLength), Mathf.Lerp(startPos.y, endPos.y, t / animLength), Mathf.Lerp(startPos.z, endPos.z, t / animLength));
			yield return null;
		}
		
		// These are written only after the animation finishes, so a reversal started earlier reads
		// the previous values.
		startP = startPos; // saving values for future calls, when toggling open and close
		endP = endPos;
		startS = startScale;
		endS = endScale;
	}
}
