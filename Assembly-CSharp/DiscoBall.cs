/*
 * Spins the object about its own up axis and cycles a child light through red, yellow, green and
 * blue, blending each color smoothly into the next.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class DiscoBall : MonoBehaviour
{
	private float turnSpeed = 50;
	private Light discoLight;
	private Color[] colors;
	private int currentColor;
	private float colorProgress;
	private float colorSpeed = 1;
	
	public virtual void Start()
	{
		discoLight = ((Light)(GetComponentInChildren(typeof(Light))));
		colors = new Color[]{Color.red,Color.yellow,Color.green,Color.blue};
		currentColor = 0;
	}
	
	public virtual void Update()
	{
		transform.RotateAround(transform.position,transform.up,turnSpeed * Time.deltaTime);
		colorProgress += (colorSpeed * Time.deltaTime);
		// When progress reaches 1 the index advances, wrapping from blue back to red, and only 1
		// is subtracted so the overshoot carries over and the timing doesn't drift.
		if(!(colorProgress < 1))
		{
			currentColor = (currentColor + 1) % colors.Length;
			colorProgress -= 1;
		}
		// With colorSpeed 1, each blend takes one second.
		discoLight.color = Color.Lerp(colors[currentColor],colors[(currentColor + 1) % colors.Length],colorProgress);
	}
	
	public virtual void Main()
	{
	}
}
