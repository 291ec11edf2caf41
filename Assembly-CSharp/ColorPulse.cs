/*
 * Swings the renderer's material color back and forth between its starting color and pulseColor
 * along a sine wave.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class ColorPulse : MonoBehaviour
{
	public Color pulseColor;
	public float pulseSpeed;
	Color originalColor;
	
	public virtual void Start()
	{
		originalColor = GetComponent<Renderer>().material.color;
	}
	
	public virtual void Update()
	{
		// Maps sine's range of -1 to 1 onto 0 to 1; at Time.time*pulseSpeed = π/2, flux is 1 and
		// the color is exactly pulseColor.
		float flux = (Mathf.Sin(Time.time * pulseSpeed) + 1) / 2;
		GetComponent<Renderer>().material.color = Color.Lerp(originalColor,pulseColor,flux);
	}
	
	public virtual void Main()
	{
	}
}
