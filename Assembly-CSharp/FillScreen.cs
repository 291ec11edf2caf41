/*
 * Each frame, stretches the attached GUITexture's pixel inset to the current screen width and
 * height, leaving the inset's x and y offsets unchanged.
 */
using UnityEngine;
using System;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class FillScreen : MonoBehaviour
{
	public virtual void Update()
	{
		GUITexture guiTex = GetComponent<GUITexture>();
		if((guiTex != null) && !((guiTex.pixelInset.width == Screen.width) && (guiTex.pixelInset.height == Screen.height)))
		{
			{
				// Rect is a struct, so the inset is copied, edited and then assigned back.
				Rect inset = guiTex.pixelInset;
				inset.width = Screen.width;
				guiTex.pixelInset = inset;
			}
			{
				Rect inset = guiTex.pixelInset;
				inset.height = Screen.height;
				guiTex.pixelInset = inset;
			}
		}
	}
	
	public virtual void Main()
	{
	}
}
