/*
 * Animates one tile between an unbuilt and a built pose. Anim and Fly are coroutines that show the
 * tile, wait startWait seconds, then advance over animLength seconds of frame time from wherever
 * the tile is at the call. Anim moves in a straight line and scales between zero and size; Fly
 * follows a curve through ctrlPosition without scaling. Start hides the tile until an animation
 * shows it.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GridTile : MonoBehaviour{
	public Vector3 unBuiltPosition;
	public Vector3 builtPosition;
	public Vector3 ctrlPosition;
	public Quaternion unBuiltRotation;
	public Quaternion builtRotation;
	public FlyBetweenCurve flyCurve;
	public float size;
	Vector3 startPosition;
	Quaternion startRotation;
	float time;

	public virtual  void Start (){
		gameObject.SetActive(false);
	}
	
	public virtual  IEnumerator Anim ( bool build , float startWait , float animLength  ){
		gameObject.SetActive(true);
		// Capturing the start pose at the call lets an interrupted animation reverse from where
		// the tile is instead of jumping.
		startPosition = transform.localPosition;
		startRotation = transform.localRotation;
	
		yield return new WaitForSeconds(startWait);
		
		time = 0;
		while (time < animLength) {
			time += Time.deltaTime;
			
			// Clamp
			if (time > animLength) time = animLength;
			
			if (build) {
				transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(size, size, size), time / animLength);
				transform.localPosition = Vector3.Lerp(startPosition, builtPosition, time / animLength);
				// Rotation is changed only when the two rotations differ; otherwise the tile keeps
				// the rotation it already has.
				if (builtRotation != unBuiltRotation)
					transform.localRotation = Quaternion.Lerp(startRotation, builtRotation, time / animLength);
			} else {
				transform.localScale = Vector3.Lerp(new Vector3(size, size, size), Vector3.zero, time / animLength);
				transform.localPosition = Vector3.Lerp(startPosition, unBuiltPosition, time / animLength);
				if (builtRotation != unBuiltRotation)
					transform.localRotation = Quaternion.Lerp(startRotation, unBuiltRotation, time / animLength);
			}
			
			yield return null;
		}
		
	}
	
	public virtual  IEnumerator Fly ( bool build , float startWait , float animLength , Boo.Lang.ICallable onFinish  ){
		gameObject.SetActive(true);
		startPosition = transform.localPosition;
		startRotation = transform.localRotation;
	
		yield return new WaitForSeconds(startWait);
		
		time = 0;
		while (time < animLength) {
			time += Time.deltaTime;
			
			// Clamp
			if (time > animLength) time = animLength;
			
			Vector3 a;
			Vector3 b;
			if (build) {
				a = Vector3.Lerp(startPosition, ctrlPosition, time / animLength);
				b = Vector3.Lerp(ctrlPosition, builtPosition, time / animLength);
				// A lerp between two lerps traces a quadratic Bézier: at t = 0.5 the tile is a
				// quarter start, half ctrlPosition and a quarter end.
				transform.localPosition = Vector3.Lerp(a, b, time / animLength);
				if (builtRotation != unBuiltRotation)
					transform.localRotation = Quaternion.Lerp(startRotation, builtRotation, time / animLength);
			} else {
				a = Vector3.Lerp(startPosition, ctrlPosition, time / animLength);
				b = Vector3.Lerp(ctrlPosition, unBuiltPosition, time / animLength);
				transform.localPosition = Vector3.Lerp(a, b, time / animLength);
				if (builtRotation != unBuiltRotation)
					transform.localRotation = Quaternion.Lerp(startRotation, unBuiltRotation, time / animLength);
			}
			yield return null;
		}
	}
}
