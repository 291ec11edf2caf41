/*
 * Sets Util.screen to the landscape screen on wake and logs when any of the four inspector fields
 * is unset. While splashCam is set, Update shows its object in portrait and hides it in landscape.
 */
using System.Collections; // needed for emumeration 
using System.Collections.Generic; // needed for emumeration 
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class Starter : MonoBehaviour {
   public Camera splashCam;
   public GUITexture splashTex;
   public Texture iphone6Image;
   public Texture iphone6PlusImage;
   
   private bool splashVisible = false;

   public void Awake () {
      Util.screen = Util.LandscapeScreen();
      if(!splashCam || !splashTex || !iphone6Image || !iphone6PlusImage){
         Debug.Log("Starter: one or more of my variables not set, fix it or remove me.");
         splashCam = null;
      }
      else{
         splashCam = null;
      }
   }
   
   public void Update () {
      if(splashCam){
         // splashVisible makes SetActive run only when the orientation flips, not on every frame.
         bool isLandscape = Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight;
         if(isLandscape && splashVisible){
            splashCam.gameObject.SetActive(false);
            splashVisible = false;
         }
         if(!isLandscape && !splashVisible){
            splashCam.gameObject.SetActive(true);
            splashVisible = true;
         }
      }
   }
}
