/*
 * Sends the attached camera's rendering into a screen-sized render texture for each frame,
 * creating the texture before rendering and releasing and destroying it afterward.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class BlitRenderTexture : MonoBehaviour
{
	public RenderTexture renderTexture;
	
	public virtual void OnPreRender()
	{
		// A new texture with a 16-bit depth buffer is made every frame, so OnPostRender must free
		// it each time.
		renderTexture = new RenderTexture(Screen.width,Screen.height,16);
		GetComponent<Camera>().targetTexture = renderTexture;
	}
	
	public virtual void OnPostRender()
	{
		GetComponent<Camera>().targetTexture = null;
		renderTexture.Release();
		Destroy(renderTexture);
	}
	
	public virtual void Main()
	{
	}
}
