using UnityEngine;
using System.Collections.Generic;

// Simple interpolator class holds source to dest start and end time
// there can be different flavours, e.g. ones that blend to a new source and dest on retargeting
[System.Serializable]
public class DeltaSample {
	public int sampleSize;
	public List<Vector3> samples;

	public DeltaSample(int size) {
		samples=new List<Vector3>();
		sampleSize=size;
	}

	public virtual void AddSample(Vector3 delta) {
		samples.Add(delta);
		// Drops the oldest sample, so the list never exceeds sampleSize entries.
		if (samples.Count>sampleSize) samples.RemoveAt(0);
	}
	
	public virtual void ResetSamples() {
		samples=new List<Vector3>();
	}

	public virtual Vector3 GetAverage() {
		Vector3 average=new Vector3();
		foreach (Vector3 sample in samples) {
			average+=sample;
		}
		// Divides by the window size rather than the number of samples, so a partly filled window
		// gives a smaller average. For example, 2 samples of 10 with size 4 average to 5. A size
		// of 0 divides by zero.
		average/=sampleSize;
		return(average);
	}
}

	// Base curve class animates between start and end times 0 to 1 and allows retargeting at a distance without data jumping
	// Create a subclass to implement your curve scheme.
	// This is a generic 'interface' class used as a basis for generic curves, and is inherited by all other animation types, which may contain any number of arbitrary floats, vectors or quaternions as required for the animation.
	[System.Serializable]
	public class Curve {
		public float start;
		public float end;
		public System.Func<float, float> timeWarp;
	
		public Curve() {
			timeWarp=Interpol.IdentityTimewarp;
		}
	
		public virtual void SetTimewarp(System.Func<float,float> tw) {
			timeWarp=tw;
		}
	
		public virtual float Position (float t) {
			// The 0.0001 floor avoids dividing by zero when the length is zero or negative. Such
			// curves jump straight to their end value.
			float length=Mathf.Max(end-start, 0.0001f);
			return(Mathf.Clamp((t-start)/length,0,1));
		}
		
		public virtual float Position () {
			return(Position(Time.time));
		}

		public virtual bool Done (float t) {
			return(Position(t)>=1);
		}

		public virtual bool Done () {
			return(Position(Time.time)>=1);
		}

		public virtual Vector3 VVector3 (float t) {
			Debug.Log("Abstract base class call to VVector3");
			return(new Vector3(0,0,0));
		}

		public virtual Quaternion VQuaternion (float t) {
			Debug.Log("Abstract base class call to VQuatnerion");
			return(Quaternion.identity);
		}
		
		public virtual float V (float t) {
			return(VVector3(t).x);
		}

		public virtual Vector2 VVector2 (float t) {
			Vector3 v=VVector3(t);
			return(new Vector2(v.x,v.y));
		}

		public virtual float V() {
			// Reads at the current game time, so calls made in the same frame agree.
			return(VVector3(Time.time).x);
		}

		public virtual Vector2 VVector2 () {
			Vector3 v=VVector3(Time.time);
			return(new Vector2(v.x,v.y));
		}

		public virtual Vector3 VVector3 () {
			return(VVector3(Time.time));
		}
		
		public virtual Quaternion VQuaternion () {
			return(VQuaternion(Time.time));
		}
		
		public virtual Color VColor (float t) {
			Vector3 v=VVector3(t);
			return(new Color(v.x,v.y,v.z,1));
		}
		
		public virtual Color VColor () {
			Vector3 v=VVector3();
			return(new Color(v.x,v.y,v.z,1));
		}

		public virtual void SetVector3 (Vector3 from,Vector3 to) {
			Debug.Log("Abstract base class call to Set(Vector3)");
		}

		public virtual void SetQuaternion (Quaternion from,Quaternion to) {
			Debug.Log("Abstract base class call to Set(Quaternion3)");
		}

		public virtual Curve Set (Vector3 from,Vector3 to,float length,float start) {
			SetVector3(from,to);
			this.start=start;
			this.end=start+length;
			return(this);
		}
		
		public virtual Curve Set (float from,float to,float length,float start) {
			SetVector3(new Vector3(from,from,from),new Vector3(to,to,to));
			this.start=start;
			this.end=start+length;
			return(this);
		}

		public virtual Curve Set (Color from,Color to,float length,float start) {
			SetVector3(new Vector3(from.r,from.g,from.b),new Vector3(to.r,to.g,to.b));
			this.start=start;
			this.end=start+length;
			return(this);
		}

		public virtual Curve Set (Vector3 from,Vector3 to,float length) {
			SetVector3(from,to);
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}
		
		public virtual Curve Set (float from,float to,float length) {
			SetVector3(new Vector3(from,from,from),new Vector3(to,to,to));
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}

		public virtual Curve Set (Color from,Color to,float length) {
			SetVector3(new Vector3(from.r,from.g,from.b),new Vector3(to.r,to.g,to.b));
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}

		public virtual Curve Set (Vector3 to,float length) {
			SetVector3(VVector3(),to);
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}
		
		public virtual Curve Set (float to,float length) {
			SetVector3(VVector3(),new Vector3(to,to,to));
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}

		public virtual Curve Set (Color to,float length) {
			SetVector3(VVector3(),new Vector3(to.r,to.g,to.b));
			this.start=Time.time;
			this.end=start+length;
			return(this);
		}

		/// <summary>
		/// Retargets mid-flight from the current value while keeping the same length. Start moves
		/// back by the time left, so the new curve stands at the fraction the old one had left and
		/// runs for as long as the old one had run. For example, start=0, end=4, now=3 (0.75) gives
		/// start=2, end=6 (0.25).
		/// </summary>
		public virtual Curve Set (Vector3 to) {
			float length=end-start;
			float now=Time.time;
			SetVector3(VVector3(now),to);
			// Once the old curve has finished, the new one simply starts now.
			start=now<=end? now-(end-now):now;
			end=start+length;
			return(this);
		}
		
		public virtual Curve Set (float to) {
			Set(new Vector3(to,to,to));
			return(this);
		}

		/// <summary>
		/// Restarts from now with the same duration.
		/// </summary>
		public virtual Curve Replay () {
			float length=end-start;
			start=Time.time;
			end=start+length;
			return(this);
		}
		
		public virtual Curve Delay (float delay) {
			start+=delay;
			end+=delay;
			return(this);
		}
	}
	
	// Linear interpolater subclass of base curve class: Give two vector3 array states, start time and end time, then access interpolated value by calling V();
	//    start==0 ------------- t ------------- end
	// values |----      from      ---------->|---below this line is extrapolated
	//        |                    <-- to ----|
	[System.Serializable]
	public class LinearInterpol : Curve {
		public Vector3 from;
		public Vector3 to;
	
		// Spring scaffolding
		public LinearInterpol(float from,float to,float length,float start) {
			this.from=new Vector3(from,from,from);
			this.to=new Vector3(to,to,to);
			this.start=start;
			this.end=start+length;
		}

		public LinearInterpol(Vector2 from,Vector2 to,float length,float start) {
			this.from=new Vector3(from.x, from.y, 0);
			this.to=new Vector3(to.x, to.y, 0);
			this.start=start;
			this.end=start+length;
		}
	
		/// <summary>
		/// Vector2 input leaves z at 0, so the Vector2 and Vector3 forms cannot be told apart
		/// later.
		/// </summary>
		public LinearInterpol(Vector3 from,Vector3 to,float length,float start) {
			this.from=from;
			this.to=to;
			this.start=start;
			this.start=start;
			this.end=start+length;
		}

		public LinearInterpol(Color from,Color to,float length,float start) {
			Set(from,to,length,start);
		}
		
		public LinearInterpol(float from,float to,float length) {
			this.from=new Vector3(from,from,from);
			this.to=new Vector3(to,to,to);
			this.start=Time.time;
			this.end=start+length;
		}

		public LinearInterpol(Vector2 from,Vector2 to,float length) {
			this.from=new Vector3(from.x, from.y, 0);
			this.to=new Vector3(to.x, to.y, 0);
			this.start=Time.time;
			this.end=start+length;
		}

		public LinearInterpol(Vector3 from,Vector3 to,float length) {
			this.from=from;
			this.to=to;
			this.start=Time.time;
			this.end=start+length;
		}

		public LinearInterpol(Color from,Color to,float length) {
			Set(from,to,length,Time.time);
		}

		// 'permanent' interpolation with no animation (assignment and equality)
		public LinearInterpol(float value) {
			from=to=new Vector3(value,value,value);
		}
		
		public LinearInterpol(Vector2 value) {
			from=to=new Vector3(value.x, value.y, 0);
		}

		public LinearInterpol(Vector3 value) {
			from=to=value;
		}
		
		public LinearInterpol(Color value) {
			from=to=new Vector3(value.r, value.g, value.b);
		}
		
		public LinearInterpol() {
		}
	
		public override Vector3 VVector3 (float t) {
			float length=Mathf.Max(end-start, 0.0001f);
			float mi=timeWarp(Mathf.Clamp((t-start)/length,0,1));
			Vector3 result=from*(1-mi)+to*mi;
			return(result);
		}

		public override Quaternion VQuaternion (float t) {
			// Treats the three interpolated components as Euler angles in degrees.
			return(Quaternion.Euler(VVector3(t)));
		}

		public override void SetVector3 (Vector3 from,Vector3 to) {
			this.@from=from;
			this.to=to;
		}
	}
	
	// Spherical interpolator subclass of base curve class: Give two quaternion array states, start time and end time, then access interpolated value by calling VQuaternion();
	// this is exactly like LinearInterpol except it am using quaternions and lerping...., and was a major waste of time
	[System.Serializable]
	public class SphericalInterpol : Curve {
		public Quaternion from;
		public Quaternion to;
		
		// Spring scaffolding
		public SphericalInterpol(Quaternion from,Quaternion to,float length,float start) {
			this.from=from;
			this.to=to;
			this.start=start;
			this.end=start+length;
		}
	
		public SphericalInterpol(Quaternion from,Quaternion to,float length) {
			this.from=from;
			this.to=to;
			this.start=Time.time;
			this.end=start+length;
		}
		
		public virtual void Set(Quaternion from,Quaternion to,float length,float start) {
			this.from=from;
			this.to=to;
			this.start=start;
			this.end=start+length;
		}

		/// <summary>
		/// Starts from the current value, so there is no jump at retarget.
		/// </summary>
		public virtual void Set(Quaternion to,float length) {
			this.from=VQuaternion();
			this.to=to;
			this.start=Time.time;
			this.end=start+length;
		}
		
		public virtual void Set(Quaternion to) {
			float length=end-start;
			float now=Time.time;
			this.from=VQuaternion(now);
			this.to=to;
			start=now<=end? now-(end-now):now;
			end=start+length;
		}
	
		public override Vector3 VVector3 (float t) {
			return(VQuaternion(t).eulerAngles);
		}

		public override Quaternion VQuaternion (float t) {
			float length=Mathf.Max(end-start, 0.0001f);
			float mi=timeWarp(Mathf.Clamp((t-start)/length,0,1));
			// Lerp, not Slerp. It normalizes the result, which is fine for small angles.
			return(Quaternion.Lerp(from,to,mi));
		}
	}
	
#region Rect Curve this is not a rectangle, but size and position
	// General rectangle-based curve using other curves for individual timings
	// In fact this really doesn't need those, but there's no single tween kit with multiple curve types.
	// Note: timeWarp is poorly handled and only the 'inner' timewarps are used.
	[System.Serializable]
public class RectInterpol : Curve {
	public LinearInterpol pos;	
	public LinearInterpol size;	
	
	// Spring scaffolding
	public RectInterpol(Rect from,Rect to,float length,float start){
		pos=new LinearInterpol(new Vector2(from.x,from.y),new Vector2(to.x,to.y),length,start);
		size=new LinearInterpol(new Vector2(from.width,from.height),new Vector2(to.width,to.height),length,start);
		this.start=start;
		this.end=start+length;
	}
	/// <summary>Defines an animation and starts in <c>now</c> time (Time.time)</summary>
	public RectInterpol(Rect from,Rect to,float length){
		float now=Time.time;
		pos=new LinearInterpol(new Vector2(from.x,from.y),new Vector2(to.x,to.y),length,now);
		size=new LinearInterpol(new Vector2(from.width,from.height),new Vector2(to.width,to.height),length,now);
		this.start=now;
		this.end=now+length;
	}

	// 'permanent' interpolation with no animation (assignment and equality of whole rectangle)
	public RectInterpol(Rect value) {
		pos=new LinearInterpol(new Vector2(value.x,value.y));
		size=new LinearInterpol(new Vector2(value.width,value.height));
	}
	
	public virtual void Set(Rect from,Rect to,float length,float start){
		pos=new LinearInterpol(new Vector2(from.x,from.y),new Vector2(to.x,to.y),length,start);
		size=new LinearInterpol(new Vector2(from.width,from.height),new Vector2(to.width,to.height),length,start);
		this.start=start;
		this.end=start+length;
	}

	public virtual void Set(Rect to) {
		float length=end-start;
		float now=Time.time;
		Set(VRect(now),to,length,now<=end? now-(end-now):now);
		// Set already applied the end, and this also pushes it to pos and size.
		set_end(start+length);
	}
	
	public virtual Rect VRect (float t) {
		Vector2 v1=pos.VVector2(t),v2=size.VVector2(t);
		return(new Rect(v1.x,v1.y,v2.x,v2.y));
	}

	public virtual Rect VRect () {
		return(VRect(Time.time));
	}

	// assignment to end actually changes our end and curves end
	public virtual void set_end(float value) {
		end=value;
		pos.end=value;
		size.end=value;
	}

	/// <summary>
	/// The outer timeWarp is not used by VRect, so only the inner curves' warps take effect.
	/// </summary>
	public virtual void set_timeWarp(System.Func<float,float> tw) {
		pos.timeWarp=tw;
		size.timeWarp=tw;
	}
}
	
	// Raise and fall
	// Interpolator that animates to end and back in some amount of time, allows you to select between a sharp and a smooth pulse and an intermediate weighting
	// Allows you to retarget it at any time and it adapts itself, or create a new animation but it will animate from its parameters
	//
	// Time warping, e.g. warp with cos function for nice smooth in/out of start and valley (bad for sine-like curves!)
	// http://mathworld.wolfram.com/ParameterizedCurve.html
	[System.Serializable]
	public class Pulser : LinearInterpol {
		private float sharpness;
		
		public Pulser (float from,float to,float length,float start,float sharpness):base(from,to,length,start) {
			this.sharpness=sharpness;
		}
		
		public Pulser (float from,float to,float length,float sharpness):base(from,to,length) {
			this.sharpness=sharpness;
		}
		
		/// <summary>
		/// Goes from to and back to from over the length. sharpness 1 gives a plain sine hump,
		/// which is steep at the ends. sharpness 0 gives a raised cosine, which is flat at the
		/// ends. Both peak at the midpoint, mi=0.5.
		/// </summary>
		public override Vector3 VVector3 (float t) {
			float length=Mathf.Max(end-start, 0.0001f);
			float mi=timeWarp(Mathf.Clamp((t-start)/length,0,1));
			float m=Mathf.Sin(mi*Mathf.PI);
			float l=Mathf.Cos(mi*Mathf.PI*2-Mathf.PI)*0.5f+0.5f;
			float blend=sharpness*m+(1f-sharpness)*l; // Absolutely any blend you like!
			return(from*(1-blend)+to*blend);
		}
	}
	
	// Blends between one curve and another
	[System.Serializable]
	public class CurveBlender : Curve {
		private Curve fromCurve;
		private Curve toCurve;
		private System.Func<float,float> blender; // can be null
		
		public CurveBlender (Curve fromCurve,Curve toCurve,float length,float start) {
			this.fromCurve=fromCurve;
			this.toCurve=toCurve;
			this.start=start;
			this.end=start+length;
		}
		
		/// <summary>
		/// Both curves are read at the same time t, and the blend weight comes from this curve's
		/// own window.
		/// </summary>
		public override Vector3 VVector3 (float t) {
			float length=Mathf.Max(end-start, 0.0001f);
			float l=timeWarp(Mathf.Clamp((t-start)/length,0,1));
			return(fromCurve.VVector3(t)*1*(1-l)+toCurve.VVector3(t)*l);
		}
	
		public override Quaternion VQuaternion (float t) {
			float length=Mathf.Max(end-start, 0.0001f);
			float l=timeWarp(Mathf.Clamp((t-start)/length,0,1));
			return(Quaternion.Lerp(fromCurve.VQuaternion(t),toCurve.VQuaternion(t),l));
		}
	}
#endregion
	
	// MONO BEHAVIOUR Defines some standard interpolators 
	// Interpol means inbetweening two data points (interpolare = latin: redo, literally to redraw a segment in between two points)
	public class Interpol : MonoBehaviour {
		// functional curves, takes 0 to 1 float and returns a value that is also 0 to 1 of some kind
		public static float IdentityTimewarp(float f){ return(f); }
		// EaseInOut for LinearInterpol
		public static float SineSlowStart(float f){ return(Mathf.Cos(Mathf.PI+(f)*Mathf.PI*0.5f)+1); }
		public static float SineSlowEnd(float f){ return(Mathf.Sin((f)*Mathf.PI*0.5f)); }
		public static float SineSlowStartEnd(float f){ return(Mathf.Cos(Mathf.PI+(f)*Mathf.PI)*0.5f+0.5f); }
		// Sharp start smooth end - raise and fall curve function
		public static float SineSharpPulse(float f){ return(Mathf.Sin(f*Mathf.PI)); }
		// Smooth start smooth end - raise and fall curve function
		public static void SineSmoothPulse(float f){ float l=Mathf.Cos(f*Mathf.PI*2-Mathf.PI)*0.5f+0.5f; }
		
		/// <summary>
		/// Mirrored halves meet at 0.5 when x=0.5. A swing above 1 flattens the ends further, and
		/// swing=1 gives the plain sine ease.
		/// </summary>
		public static float SkewedSineSlowStartEnd(float x,float swing) {
			float k=x*Mathf.PI-Mathf.PI*0.5f;
			float half=k>0? Mathf.Sin(-k)+1:Mathf.Sin(k)+1; // Second half is mirror of first
			float result=k>0? 1-Mathf.Pow(half,swing)*0.5f:Mathf.Pow(half,swing)*0.5f;
			return(result);
		}
	}
