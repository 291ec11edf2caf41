/*
 * Lays out this object's child objects ("cars") in a scrolling vertical window that bends them
 * into an arc, and lets a touch drag scroll it with inertia. Each car keeps a target position in a
 * LinearInterpol, and every Update maps that target's height, relative to Bottom, onto a curved
 * height, a pull toward −z and a tilt about rotAxis. UpdateStackExtents eases stackMin and
 * stackMax toward the live cars' heights, and Bottom uses them to limit scrolling. RemoveCar only
 * sets a death time; Update later disables or destroys the object and drops the car.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class FerrisWheel : Controller, IFerrisWheel {
	[Serializable]
	public enum RemoveMethod { Nothing, Disable, Destroy };

	/// <summary>
	/// Tilts are applied on top of rot, the rotation captured when the car was added; dieTime 0
	/// means alive, any other value is the Time.time at which the car is removed.
	/// </summary>
	[Serializable]
	public class Car {
		public GameObject go;
		public Quaternion rot;
		public LinearInterpol pos;
		public float dieTime;
		public AlphaFader fader;
		public RemoveMethod removeMethod;
	}

	public float height = 5;
	public float depth = 1;
	public bool startAllChildren;
	public float rollSpeed = 1;
	public float maxRot = 50;
	public Vector3 rotAxis = new Vector3(1, 0, 0);
	public float inertia = 0.5f;
	public float heightSwing = 1;
	public float rotationSwing = 1;
	public float adjustSpeed = 1;
	public Camera ferrisCamera;
	public bool enableInput = true;

	private Dictionary<int, Car> cars = new Dictionary<int, Car>();
	private Finger fingerOne;
	private float bottom;
	private float velocity;
	private float stackMin;
	private float stackMax;
	private float timeLastUpdate;

	/// <summary>
	/// Only direct children are accepted, and adding the same object twice is ignored.
	/// </summary>
	public virtual void AddCar(GameObject go) {
		int id = go.GetInstanceID();
		if (go.transform.parent != transform){
			Debug.Log("AddCar: car must be a child of the wheel");
			return;
		}
		if (cars.ContainsKey(id)) {
			Debug.Log("Wheel already contains this car");
			return;
		}
		Car car = new Car();
		car.go = go;
		car.rot = go.transform.localRotation;
		car.pos = new LinearInterpol(go.transform.localPosition);
		cars[id] = car;
	}

	public virtual void RemoveCar(GameObject go, RemoveMethod removeMethod, float dieTime) {
		Car car = null;
		if (!cars.TryGetValue(go.GetInstanceID(), out car)) {
			Debug.Log("Car is not on wheel");
			return;
		}
		// The tiny offset keeps dieTime nonzero even when 0 is passed, since 0 marks a live car;
		// passing 0 removes the car on the next Update.
		car.dieTime = dieTime + 0.0001f;
		car.removeMethod = removeMethod;
	}

	public virtual void SetCarPosition(GameObject go, Vector3 pos, float animLen, float animStart, TimeWarp timeWarp) {
		int id = go.GetInstanceID();
		if (!cars.ContainsKey(id)) {
			Debug.Log("Wheel does not contain a car for 'go'");
			return;
		}
		if (pos == null) {
			Debug.Log("Must specify 'pos'");
			return;
		}
		Car car = cars[id];
		car.pos.Set(car.pos.VVector3(), pos, animLen, animStart);
		if (timeWarp != null) car.pos.SetTimewarp(timeWarp);
	}

	public virtual void SetCarFader(GameObject go, AlphaFader fader) {
		int id = go.GetInstanceID();
		if (!cars.ContainsKey(id)) {
			Debug.Log("Wheel does not contain a car for 'go'");
			return;
		}
		Car car = cars[id];
		if (fader == null && car.fader != null)  car.fader.Reset();
		car.fader = fader;
	}

	public virtual AlphaFader GetCarFader(GameObject go) {
		int id = go.GetInstanceID();
		if (!cars.ContainsKey(id)) {
			Debug.Log("Wheel does not contain a car for 'go'");
			return null;
		}
		return cars[id].fader;
	}

	public virtual Vector3 GetCarPosition(GameObject go, float t) {
		int id = go.GetInstanceID();
		if (!cars.ContainsKey(id)) {
			Debug.Log("Wheel does not contain a car for 'go'");
			return Vector3.zero;
		}
		return cars[id].pos.VVector3(t);
	}

	public virtual float Bottom {
		get {
			// Bottom + height/2 is the window's centre, so this keeps that centre between stackMin
			// and stackMax; with height 5 and extents 0..10, Bottom ranges from −2.5 to 7.5.
			return Mathf.Clamp(bottom, stackMin - height * 0.5f, stackMax - height * 0.5f);
		}
	}

	public virtual void Reset () {
		cars.Clear();
		fingerOne = null;
		bottom = velocity = 0;
	}

	public static int CompareCarHeights(Car a, Car b) {
		float diff = a.pos.to.y - b.pos.to.y;
		if (diff == 0) return 0;
		return (diff >= 0) ? 1 : -1;

	}
	
	/// <summary>
	/// Only live cars (dieTime 0) are returned, ordered by ascending target height.
	/// </summary>
	public virtual GameObject[] GetCars() {
		List<Car> lst = new List<Car>();
		foreach(int k in cars.Keys) {
			if (cars[k].dieTime == 0)
				lst.Add(cars[k]);
		}
		lst = quickSort(lst, 0, lst.Count - 1);

		GameObject[] ret = new GameObject[lst.Count];
		for(int i = 0; i < lst.Count; i++) ret[i] = lst[i].go;
		
		return ret;
	}

	public virtual void Start () {
		TouchControl.instance.AddAfter(typeof(TexPaint), this);
		if (startAllChildren) {
			// The results include this transform and every descendant; the root is skipped here,
			// and AddCar logs and rejects grandchildren.
			foreach (object child in GetComponentsInChildren(typeof(Transform))) {
				Transform trans = child as Transform;
				if (trans != transform)
					AddCar(trans.gameObject);
			}
		}
	}

	public virtual void Update() {
		float time = Time.time;
		// Prevent multiple calls to Update() in the same frame.
		if (time == timeLastUpdate) return;
		timeLastUpdate = time;

		// Coasting happens only while no finger holds the wheel; velocity 1 with inertia 0.5
		// halves each frame and is zeroed after seven frames.
		if (fingerOne == null && velocity != 0) {
			bottom -= rollSpeed * velocity * Time.deltaTime;
			velocity *= inertia;
			if (Mathf.Abs(velocity) < 0.01f) velocity = 0;
		}
		UpdateStackExtents();
		// Dead cars are removed after the loop because the dictionary can't change while it is
		// enumerated.
		List<Car> carsToDie = new List<Car>();
		bool hasAliveCar = false;
		foreach (KeyValuePair<int, Car> kv in cars){
			Car car = kv.Value;
			if (car.dieTime != 0 && time >= car.dieTime) {
				carsToDie.Add(car);
				if (car.removeMethod == RemoveMethod.Disable)
					car.go.SetActive(false);
				else if (car.removeMethod == RemoveMethod.Destroy)
					Destroy(car.go);
				continue;
			}
			hasAliveCar = true;
			float value = 0, rot;
			Vector3 posTo = car.pos.VVector3(time), pos;
			// A flat wheel puts every car at height 0, pushed back the full depth, and value stays
			// 0, so there is no tilt.
			if (height < 0.0001f)
				pos = new Vector3(posTo.x, 0, posTo.z - depth);
			else {
				// Cars whose targets fall outside the window clamp to 0 or 1 and pile up at its
				// edges.
				float n = (posTo.y - Bottom) / height;
				float x = Mathf.Clamp(n, 0, 1);
				float h = Interpol.SkewedSineSlowStartEnd(x, heightSwing) * height;
				// cos(xπ − π/2) equals sin(xπ): 0 at both edges and 1 at x = 0.5, so a middle car
				// is pulled depth units toward −z and tilted the full −maxRot.
				value = Mathf.Max(0, Mathf.Cos(x * Mathf.PI - Mathf.PI / 2));
				float z = value * depth;
				pos = new Vector3(posTo.x, h, posTo.z - z);
			}
			car.go.transform.localPosition = pos;
			rot = Mathf.Pow(value, rotationSwing) * -maxRot;
			car.go.transform.localRotation = car.rot * Quaternion.AngleAxis(rot, rotAxis);
			
			if (car.fader != null) car.fader.Update();
		}
		Collider collider = GetComponent<Collider>();
		if (collider) collider.enabled = hasAliveCar;
		
		// Physically remove dead cars from dictionnary.
		foreach (Car car in carsToDie) cars.Remove(car.go.GetInstanceID());
	}

	/// <summary>
	/// Measures the live cars' current target heights; with no live cars, both targets are 0.
	/// </summary>
	void UpdateStackExtents () {
		float max = float.NegativeInfinity;
		float min = float.PositiveInfinity;
		float time = Time.time;
		foreach (var kv in cars) {
			if (kv.Value.dieTime != 0) continue;
			Vector3 pos = kv.Value.pos.VVector3(time);
			max = Mathf.Max(max, pos.y);
			min = Mathf.Min(min, pos.y);
		}
		if (max == float.NegativeInfinity) max = min = 0;

		float bottom = Bottom, top = bottom + height;

		if (max <= stackMax && max >= top) {
			// The extents are smaller than the wheel, so snap the wheel to encompass the cars.
			stackMax = max;
			stackMin = min;
		} else {
			// Adjust the extents to encompass the cars.
			float scale = adjustSpeed * Time.deltaTime * 100;
			float diffStack = Mathf.Abs(max - min - (stackMax - stackMin));
			float absSpeed = Mathf.Max(0.02f, 0.02f * diffStack) * scale;
			float diffMax = max - stackMax, diffMin = min - stackMin;
			if (Mathf.Abs(diffMax) < 0.01f && Mathf.Abs(diffMin) < 0.01f) {
				stackMax = max;
				stackMin = min;
			} else {
				stackMax += AbsMin(diffMax, absSpeed);
				stackMin += AbsMin(diffMin, absSpeed);
			}
		}
	}

	/// <summary>
	/// Limits the magnitude and keeps the sign: AbsMin(−0.5, 0.2) is −0.2.
	/// </summary>
	static float AbsMin (float f, float max) {
		return f < 0 ? -Mathf.Min(-f, max) : Mathf.Min(f, max);
	}

	// FinController implementation.

	public override bool Touch(Finger finger, int catchOrder) {
		// A touch counts only if the ray from ferrisCamera, or the main camera when none is set,
		// hits this object's own collider within 100 units.
		if (!enableInput) return false;
		Ray ray;
		if (ferrisCamera)
			ray = ferrisCamera.ScreenPointToRay(finger.position);
		else
			ray = Camera.main.ScreenPointToRay(finger.position);
		RaycastHit hit = new RaycastHit();
		if (GetComponent<Collider>().Raycast(ray, out hit, 100) != null && hit.collider != null 
			&& hit.collider.gameObject == this.gameObject) 
		{
			fingerOne = finger;
			velocity *= 0.95f; // Slow down by 5%.
			return true;
		}
		return false;
	}

	public override bool Move(Finger finger, int catchOrder) {
		if (fingerOne != null) {
			// Dragging a full screen height scrolls rollSpeed units; starting from the clamped
			// Bottom means a drag past a limit builds up no hidden offset.
			float delta = rollSpeed * (finger.deltaPosition.y / Screen.height);
			bottom = Bottom - delta;
			delta *= 5; // Arbitrary for velocity feel.
			// A quarter of the new speed is blended in: velocity 0 and delta 0.1 (0.5 after ×5)
			// give 0.125.
			velocity = delta * 0.25f + velocity * 0.75f; // Smooth things out.
		}
		return true;
	}

	public override bool Stationary(Finger finger, int catchOrder) {
		return true;
	}

	public override bool End(Finger finger, int catchOrder) {
		// Only the finger that grabbed the wheel releases it, and velocity is kept so the wheel
		// coasts.
		if (fingerOne != null && finger.fingerId == fingerOne.fingerId)
			fingerOne = null;
		return true;
	}

	public override bool Cancel(Finger finger, int catchOrder) {
		return End(finger, catchOrder);
	}
	
	
	public virtual void swap(List<Car> items, int firstIndex,int secondIndex) { 
        var temp = items[firstIndex]; 
        items[firstIndex] = items[secondIndex]; 
        items[secondIndex] = temp; 
	} 
	
	/// <summary>
	/// Hoare partition around the middle item's target height; the returned index starts the part
	/// holding items at or above the pivot.
	/// </summary>
	public virtual int partition(List<Car> items, int left, int right) {
        var pivot = items[(right + left) / 2]; 
        var i = left; 
        var j = right; 
        while (i <= j) 
        { 
            while (items[i].pos.to.y < pivot.pos.to.y)
            { 
                i++; 
            } 
            while (items[j].pos.to.y > pivot.pos.to.y)
            { 
                j--; 
            } 
            if (i <= j) 
            { 
                swap(items, i, j); //sawpping two elements 
                i++; 
                j--; 
            } 
        } 
        return i; 
	} 

	public virtual List<Car> quickSort(List<Car> items, int left, int right) { 
		int index;
        if (items.Count > 1)
        { 
            index = partition(items, left, right); // index returned from partition 
            if (left < index - 1)
            { 
                // more elements on the left side of the pivot 
                quickSort(items, left, index - 1); 
            } 
            if (index < right)
            { 
                // more elements on the right side of the pivot 
                quickSort(items, index, right); 
            } 
        } 
         return items; 
	}

}
