/*
 * Varies the attached light's range between minSize and maxSize, either as a smooth sine pulse or,
 * when pulse is false, as a clamped random walk.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class HaloFlux : MonoBehaviour
{
	Light halo;
	public float minSize = 0.6f;
	public float maxSize = 1;
	public float fluxSpeed = 1.6f;
	bool pulse = true;
	bool growing = true;
	float pulseVelocity;
	public MeshRenderer fluxRenderer;
	public Color fluxColor;
	Color origColor;
	
	public virtual void Start()
	{
		halo = ((Light)(GetComponent(typeof(Light))));
		// Starts at the low end of the range.
		halo.range = minSize;
		if(fluxRenderer)			origColor = fluxRenderer.material.color;
	}
	
	public virtual void Update()
	{
		if(pulse)
		{
			float flux = (Mathf.Sin(Time.time * fluxSpeed) + 1) / 2;
			// With minSize 0.6 and maxSize 1, a flux of 0.5 gives a range of 0.8.
			halo.range = minSize + (flux * (maxSize - minSize));
		}
		else
		{
			// Each frame adds a random step between -fluxSpeed and fluxSpeed, scaled by frame
			// time, so the drift is per second.
			halo.range = halo.range + ((((UnityEngine.Random.value - 0.5f) * 2) * fluxSpeed) * Time.deltaTime);
			halo.range = Mathf.Clamp(halo.range,minSize,maxSize);
		}
	}
	
	public virtual void Main()
	{
	}
}
