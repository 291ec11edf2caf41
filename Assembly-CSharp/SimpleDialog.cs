/*
 * Draws an immediate-mode box of word-wrapped text with localized OK and Cancel buttons along its
 * bottom edge. Dialog is meant to be called on every GUI pass, and it reports which button was
 * clicked.
 */
using System;
using UnityEngine;

[Serializable]
public class SimpleDialog : MonoBehaviour
{
	[NonSerialized]
	private static float padding = 0.1f;
	public virtual void Start()
	{
	}
	
	public virtual void Update()
	{
	}
	
	public static int Dialog(float x, float y, float width, float height, string text)
	{
		int px = (int)(x * Screen.width);
		int py = (int)(y * Screen.width);
		int pwidth = (int)(width * Screen.width);
		int pheight = (int)(height * Screen.width);
		GUIStyle boxStyle = new GUIStyle(GUI.skin.box);
		boxStyle.fontSize = (int)(0.02f * Screen.width);
		boxStyle.wordWrap = true;
		GUI.Box(new Rect(px, py, pwidth, pheight), text, boxStyle);
		// Example with pwidth 400: pad is 40, and both buttons sit 80 pixels above the box bottom,
		// each 160 wide and 60 tall. The Cancel button starts at the box's middle.
		int pad = (int)(padding * pwidth);
		int butty = py + pheight - pad * 2;
		int buttw = pwidth / 2 - pad;
		int buttonh = (int)(pad * 1.5f);
		GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
		buttonStyle.fontSize = (int)(0.02f * Screen.width);
		// The result is 1 for OK, -1 for Cancel, and 0 when neither button was clicked on this
		// pass.
		if (GUI.Button(new Rect(px + pad / 2, butty, buttw, buttonh), LORRARIALocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK"), buttonStyle))
		{
			return 1;
		}
		if (GUI.Button(new Rect(px + pwidth / 2 + pad / 2, butty, buttw, buttonh), LORRARIALocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_CANCEL"), buttonStyle))
		{
			return -1;
		}
		return 0;
	}
	
	public virtual void Main()
	{
	}
	
}
