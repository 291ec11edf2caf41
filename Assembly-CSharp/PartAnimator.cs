/*
 * PartAnim gathers the curves, pulser and faders for one part. FlyBetweenCurve moves an object
 * along a quadratic Bezier from a point fixed in one transform to a point fixed in another, with
 * the control point blended between its positions in the two frames, and blends rotation alike.
 * Each evaluation re-reads both transforms and caches the world results, which stand in once a
 * transform is destroyed.
 */
using UnityEngine;

[System.Serializable]
public class PartAnim {
	public Curve flyCurve= null;
	public Transform toCoords= null;
	public Transform fromCoords= null;
	public Curve partScaler= null;
	public Pulser botScaler= null;
	public AlphaFader partFader= null;
	public AlphaFader botFader= null;
}

[System.Serializable]
public class FlyBetweenCurve : Curve {
	public Transform fromCoords= null;
	public Transform toCoords= null;
	public Vector3 fromPos= new Vector3();
	public Quaternion fromRot= new Quaternion();
	public Vector3 toPos= new Vector3();
	public Quaternion toRot= new Quaternion();
	public Vector3 p1From= new Vector3();
	public Vector3 p1To= new Vector3();

	public Vector3 lastFromPos= new Vector3();
	public Vector3 lastToPos= new Vector3();
	public Vector3 lastp1From= new Vector3();
	public Vector3 lastp1To= new Vector3();
	public Quaternion lastToRot= new Quaternion();

	public FlyBetweenCurve(Transform fromCoords, Vector3 fromPos, Transform toCoords, Vector3 toPos, Vector3 ctrlPos, Quaternion fromRot, Quaternion toRot, float length, float start) {
		this.fromCoords = fromCoords;
		this.fromPos = fromPos;
		this.toCoords = toCoords;
		this.toPos = toPos;
		// The control point is stored in both local frames so it can follow either transform.
		this.p1From = this.fromCoords.InverseTransformPoint(ctrlPos);
		this.p1To = this.toCoords.InverseTransformPoint(ctrlPos);
		this.toRot = toRot;
		// fromRot is fixed in world space here, while toRot stays local and is combined anew each
		// call.
		this.fromRot = fromCoords.rotation*fromRot;
		this.start = start;
		this.end = start+length;
		// Primes the cached world values so they exist even if a transform is gone at the first
		// later evaluation.
		this.VVector3(this.start);
		this.VQuaternion(this.start);
	}

	public override Vector3 VVector3(float t) {
		// Keeps a zero-length curve from dividing by zero; it then jumps straight to its end.
		float length = Mathf.Max(end - start, .0001f);
		float tt = timeWarp(Mathf.Clamp(((t-start)/length),0,1));

		// Unity's object test is false for a destroyed or missing transform, so the last cached
		// point is used.
		Vector3 fromPos = !this.fromCoords ? lastFromPos : this.fromCoords.TransformPoint(this.fromPos);
		Vector3 toPos = !this.toCoords ? lastToPos : this.toCoords.TransformPoint(this.toPos);
		Vector3 p1From = !this.fromCoords ? lastp1From : this.fromCoords.TransformPoint(this.p1From);
		Vector3 p1To = !this.toCoords ? lastp1To : this.toCoords.TransformPoint(this.p1To);
		lastFromPos = fromPos;
		lastToPos = toPos;
		lastp1From = p1From;
		lastp1To = p1To;

		// De Casteljau evaluation; at tt=0.5 the result is 0.25*from + 0.5*ctrl + 0.25*to.
		float a2 = 1.0f - tt;
		Vector3 ctrlPos = p1From*a2 + p1To*tt;
		Vector3 a = fromPos*a2 + ctrlPos*tt;
		Vector3 b = ctrlPos*a2 + toPos*tt;
		return a*a2 + b*tt;
	}

	public override Quaternion VQuaternion(float t) {
		float length = Mathf.Max(end - start, .0001f);
		float tt = timeWarp(Mathf.Clamp(((t-start)/length),0,1));

		Quaternion toRot = !this.toCoords ? lastToRot : this.toCoords.rotation*this.toRot;
		lastToRot = toRot;
		return Quaternion.Lerp(fromRot, toRot, tt);
	}
}
