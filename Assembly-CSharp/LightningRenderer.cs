/*
 * Draws a jittering electric arc between two points given through SetPosition. Nothing is created
 * until both index 0 and index 1 have been set; the first time both are known, InitLine adds a
 * looping buzz AudioSource, a separate light object and a LineRenderer, taking the clip, volume
 * and material from StateControl. After that, each Update redraws the line with random offsets at
 * its inner points and nudges the light's range and intensity within fixed limits, keeping the
 * light midway between the endpoints. OnDestroy removes the added audio source, light object and
 * line.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class LightningRenderer : MonoBehaviour
{
	LineRenderer line;
	float width = .04f;
	int lightningSteps = 3;
	float maxOffset = .1f;
	Vector3 startPosition;
	Vector3 endPosition;
	Color startColor = new Color(.5f,.5f,.5f,1);
	Color endColor = new Color(1,1,1,1);
	Color lightColor = new Color(.3f,.3f,1,1);
	bool startSet;
	bool endSet;
	bool positionsSet;
	AudioClip sound;
	float soundVolume;
	GameObject lightObject;
	Light lightningLight;
	float lightIntensity = 1;
	float lightIntensityFlux = .2f;
	float lightIntensityCap = .3f;
	float lightRange = 1.5f;
	float lightRangeFlux = 1;
	float lightRangeCap = 1;
	AudioSource _audio;
	
	public virtual void InitLine()
	{
		sound = StateControl.guiAudio.GetClip("electronic_buzz");
		soundVolume = StateControl.guiAudio.GetVolume("electronic_buzz");
		_audio = ((AudioSource)(gameObject.AddComponent(typeof(AudioSource))));
		_audio.loop = true;
		_audio.clip = sound;
		_audio.volume = soundVolume;
		_audio.Play();
		lightObject = new GameObject("Lightning Light");
		lightningLight = ((Light)(lightObject.AddComponent(typeof(Light))));
		lightningLight.color = lightColor;
		lightningLight.range = lightRange;
		lightningLight.intensity = lightIntensity;
		line = ((LineRenderer)(gameObject.AddComponent(typeof(LineRenderer))));
		line.SetWidth(width,width);
		// lightningSteps segments need one extra vertex; with 3 steps the line has 4 points,
		// numbered 0 to 3.
		line.SetVertexCount(lightningSteps + 1);
		line.material = StateControl.lightningMaterial;
		line.SetColors(startColor,endColor);
		// Draws at once so the new line has positions in the same frame it is created.
		Update();
	}
	
	public virtual void Update()
	{
		if(positionsSet)
		{
			line.SetPosition(0,startPosition);
			for(int i = 1; i < lightningSteps; i++)
			{
				float fraction = UnityBuiltins.parseFloat(i) / UnityBuiltins.parseFloat(lightningSteps);
				Vector3 point = Vector3.Lerp(startPosition,endPosition,fraction);
				// Only x and y are jittered, and only when the endpoints differ.
				if(startPosition != endPosition)
				{
					point.x = point.x + UnityEngine.Random.Range(-maxOffset,maxOffset);
					point.y = point.y + UnityEngine.Random.Range(-maxOffset,maxOffset);
				}
				line.SetPosition(i,point);
			}
			line.SetPosition(lightningSteps,endPosition);
			// The range moves by up to ±lightRangeFlux each frame and is clamped to lightRange ±
			// lightRangeCap, which is 0.5 to 2.5 with the defaults.
			lightningLight.range = lightningLight.range + (((UnityEngine.Random.value - 0.5f) * lightRangeFlux) * 2);
			lightningLight.range = Mathf.Clamp(lightningLight.range,lightRange - lightRangeCap,lightRange + lightRangeCap);
			lightningLight.intensity = lightningLight.intensity + (((UnityEngine.Random.value - 0.5f) * lightIntensityFlux) * 2);
			lightningLight.intensity = Mathf.Clamp(lightningLight.intensity,lightIntensity - lightIntensityCap,lightIntensity + lightIntensityCap);
			lightObject.transform.position = (startPosition + endPosition) / 2;
		}
	}
	
	public virtual void SetPosition(int index, Vector3 position)
	{
		// Indices other than 0 and 1 are ignored; calls made after setup only move the endpoints
		// that Update reads.
		if(index == 0)
		{
			startPosition = position;
			startSet = true;
		}
		else
		{
			if(index == 1)
			{
				endPosition = position;
				endSet = true;
			}
		}
		if((startSet && endSet) && !(positionsSet))
		{
			positionsSet = true;
			InitLine();
		}
	}
	
	public virtual void OnDestroy()
	{
		if(_audio != null)
		{
			_audio.Stop();
			Destroy(((UnityEngine.Object)(_audio)));
		}
		Destroy(((UnityEngine.Object)(lightObject)));
		Destroy(((UnityEngine.Object)(line)));
	}
	
	public virtual void Main()
	{
	}
}
