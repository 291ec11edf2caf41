/*
 * Places a GUITexture as a button centred on a screen point and sized from screen fractions,
 * hit-tests it, and swaps between an alternate texture and the original.
 */
using UnityEngine;

[System.Serializable]
public class GUIButton : MonoBehaviour{
	public GUITexture texture;
	public Texture2D altTexture;
	public bool altTextureOn;
	private Texture2D origTexture;
	
	// Button position in percent
	public float x;
	public float y;
	// Button size in percent
	public float width;
	public float height;
	
	/// <summary>
	/// The fields are multiplied straight by pixels, so they are fractions, and both sides scale
	/// with Screen.width. On a 1000×600 screen, x 0.5, y 0.5, width 0.2 and height 0.1 give a
	/// 200×100 inset at (400, 250).
	/// </summary>
	public virtual  void Start (){
		if (Application.isPlaying){
			Rect inset = texture.pixelInset;
			inset.width = width * Screen.width;
			inset.height = height * Screen.width;
			
			inset.x = x * Screen.width - inset.width/2;
			inset.y = y * Screen.height - inset.height/2;
			texture.pixelInset = inset;
		}
	}
	
	public virtual  bool Hit ( Vector2 position  ){
		return texture.HitTest(position);
	}
	
	public virtual  bool End ( Vector2 position  ){
		return texture.HitTest(position);
	}
	
	public virtual  void Update (){
		// In Editor behavior, recalculate pixelInsets incase the aspect ratio changes
		if (!Application.isPlaying  &&   texture != null){
			Rect inset = texture.pixelInset;
			inset.width = width * Screen.width;
			inset.height = height * Screen.width;
			
			inset.x = x * Screen.width - inset.width/2;
			inset.y = y * Screen.height - inset.height/2;
			texture.pixelInset = inset;
		}
	}
	
	public virtual  void SetAltTexture (){
		// The flag stops repeated calls from overwriting origTexture with the alternate; without
		// an altTexture, the flag is still set.
		if (!altTextureOn){
			origTexture = (Texture2D)texture.texture;
			if (altTexture)
				texture.texture = altTexture;
			altTextureOn = true;
		}
	}
	
	public virtual  void ResetTexture (){
		if (altTextureOn){
			texture.texture = origTexture;
			altTextureOn = false;
		}
	}
}
