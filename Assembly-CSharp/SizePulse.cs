/*
 * Pulses the object's scale between its starting x scale and pulseSize along a sine wave.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class SizePulse : MonoBehaviour
{
	public float pulseSize;
	public float pulseSpeed;
	float originalSize;
	
	public virtual void Start()
	{
		originalSize = transform.localScale.x;
	}
	
	public virtual void Update()
	{
		float flux = (Mathf.Sin(Time.time * pulseSpeed) + 1) / 2;
		// All three axes get the same value, so a starting scale that differs between axes is
		// replaced by a uniform one.
		transform.localScale = Vector3.one * Mathf.Lerp(originalSize,pulseSize,flux);
	}
	
	public virtual void Main()
	{
	}
}
