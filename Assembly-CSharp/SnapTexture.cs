/*
 * Takes a square snapshot of the active bot alone and shows it on this object's GUITexture,
 * optionally writing it out as a PNG. Start must run before Shoot, since it fetches the GUITexture
 * and sets the 1024 shot size. Shoot moves the bot onto the "ScreenShot" layer, renders it with a
 * temporary camera into a render texture, copies the centre into a texture, then restores the
 * layer, the active render texture and the temporary objects.
 */
using System.Collections; // needed for emumeration 
using System.Collections.Generic; // needed for emumeration 
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class SnapTexture : MonoBehaviour {
	private GUITexture guiTex;
	private bool shotTaken;
	
	private float shotSize = 0;
	private float realShotSize;

	public void  Start (){
		guiTex = GetComponent(typeof(GUITexture)) as GUITexture;
		Rect inset = guiTex.pixelInset;
		inset.width = 256;
		inset.height = 256;
		guiTex.pixelInset = inset;
		realShotSize = 1024;
	}
	
	public void  Update (){
	
	}

    public void Shoot(bool save) {
		
		RenderTexture oldRT = RenderTexture.active;
		// The render texture is at least the shot size on each side, so the centred read at 299
		// stays inside it; a 1920x1080 screen gives 1920x1080 and a read rectangle starting at
		// (448, 28).
		int rtWidth = Mathf.Max(Screen.width, (int)realShotSize);
		int rtHeight = Mathf.Max(Screen.height, (int)realShotSize);
		RenderTexture renderTexture = new RenderTexture(rtWidth, rtHeight, 16, RenderTextureFormat.ARGB32);
		Texture2D tex = new Texture2D((int)realShotSize, (int)realShotSize, TextureFormat.ARGB32, true);

		renderTexture.Create();
		
		GameObject camera = new GameObject("ScreenShotCamera");
		camera.AddComponent<Camera>();
		
		// Pulls the camera back along z by the bot's distance from cameraMaxZ, keeping the editor
		// camera's x, y and rotation.
		float zDistance = StateControl.editorCamera.transform.position.z - (StateControl.cameraMaxZ - StateControl.activeBot.transform.position.z);
		
		camera.transform.position = new Vector3(StateControl.editorCamera.transform.position.x, StateControl.editorCamera.transform.position.y, zDistance);
		camera.transform.rotation = StateControl.editorCamera.transform.rotation;
		
		camera.GetComponent<Camera>().depth = -1;
		camera.GetComponent<Camera>().clearFlags = CameraClearFlags.Color;
		camera.GetComponent<Camera>().backgroundColor = new Color(0.3f, 0.3f, 0.5f, 0);
		// Only objects on the "ScreenShot" layer are drawn, which is why the bot is moved onto it
		// just below.
		camera.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("ScreenShot");
		
		camera.GetComponent<Camera>().targetTexture = renderTexture;
		
		Util.SetLayerRecursively(StateControl.activeBot, LayerMask.NameToLayer("ScreenShot"));
		
		// ReadPixels copies from the active render texture, so this must be set before reading.
		RenderTexture.active = renderTexture;
        camera.GetComponent<Camera>().Render();
		                
		tex.ReadPixels(new Rect(rtWidth/2 - realShotSize/2, rtHeight/2 - realShotSize/2, realShotSize, realShotSize), 0, 0);
		
		tex.Apply(true);
		
        guiTex.texture = tex;
        
        // Puts the bot back on the Default layer once the pixels are copied.
        Util.SetLayerRecursively(StateControl.activeBot, LayerMask.NameToLayer("Default"));
        
        Destroy(camera);
        RenderTexture.active = oldRT;
        renderTexture.Release();
        Destroy(renderTexture);
        
        if (save) Save(tex);
    }
    
    public void Save(Texture2D tex){       
		byte[] pngData = tex.EncodeToPNG();
		System.IO.File.WriteAllBytes(Application.persistentDataPath + "/Screen.png", pngData);
    }
}
