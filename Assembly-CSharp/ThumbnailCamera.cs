/*
 * Renders the active bot alone from a temporary camera into a 2048x2048 render texture and returns
 * a cropped, downscaled thumbnail. GetThumbnail changes shared scene state for the render: it
 * activates the bot if needed, zeroes its rotation, moves it to the ScreenShot layer, applies the
 * thumbnail material and hides the dimensions tool. Each change is undone afterwards. realShotSize
 * is set only by Awake and stays 0 until then.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ThumbnailCamera : MonoBehaviour
{
	[NonSerialized]
	static float realShotSize;
	[NonSerialized]
	static float realTexSize;
	[NonSerialized]
	static float shotSize = 0.5f;
	[NonSerialized]
	static float texSize = 0.25f;
	[NonSerialized]
	static int renderWidth = 2048;
	[NonSerialized]
	static int renderHeight = 2048;

	public void Awake()
	{
		// 2048 / 2 gives 1024.
		realShotSize = renderWidth / 2;
	}

	public static Texture2D GetThumbnail(){ return GetThumbnail(false,string.Empty, null);}
	public static Texture2D GetThumbnail(bool save, string savePath, Material skyboxMat)
	{
		// The active render texture is saved so it can be put back after rendering.
		RenderTexture oldRT = RenderTexture.active;
		RenderTexture rt = new RenderTexture(renderWidth, renderHeight, 16, RenderTextureFormat.ARGB32);
		rt.Create();
		// Records whether this method activated the bot, so only then is it deactivated at the
		// end.
		bool deactivateBot = false;
		if(!StateControl.activeBot.activeInHierarchy){
			StateControl.activeBot.SetActive(true);
			deactivateBot = true;
		}	

		Quaternion rotation = StateControl.activeBotControl.transform.rotation;
        StateControl.activeBotControl.transform.rotation = Quaternion.identity;

		GameObject ss = new GameObject("ScreenShotCamera");
		ss.AddComponent<Camera>();

		float z;
		if(StateControl.activeBotControl.isEmpty) z = StateControl.editorCamera.transform.position.z - (StateControl.cameraMaxZ - StateControl.activeBot.transform.position.z);
		else z = StateControl.editorCamera.transform.position.z - (StateControl.cameraMaxZ - StateControl.activeBotControl.rootPart.transform.position.z);
		Vector3 pos = new Vector3();
		float x = StateControl.activeBotControl.transform.position.x;
		pos = new Vector3(x ,StateControl.activeBotControl.transform.position.y,StateControl.cameraEmptyMaxZ);
		
		// Camera depth is the bot's z, offset by the editor camera's distance from origin, then
		// moved 0.7 further along -z.
		z = StateControl.activeBotControl.transform.position.z - (StateControl.origin.z - StateControl.editorCamera.transform.position.z);
		z -= 0.7f;
		if(skyboxMat){
			Skybox skybox = ss.AddComponent<Skybox>();
			skybox.material = skyboxMat;	
		}
		ss.transform.position = new Vector3(pos.x, pos.y, z);
		ss.transform.rotation = StateControl.editorCamera.transform.rotation;
		ss.GetComponent<Camera>().depth = -1;
		// Only the ScreenShot layer is drawn; with a skybox, Extends is added and the far plane
		// extended, otherwise the clear colour is fully transparent black.
		ss.GetComponent<Camera>().cullingMask = (1 << LayerMask.NameToLayer("ScreenShot"));
		if(skyboxMat){
			ss.GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
			ss.GetComponent<Camera>().cullingMask |= 1 << LayerMask.NameToLayer("Extends");
			ss.GetComponent<Camera>().farClipPlane = 6000;
		}else{
			ss.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
			ss.GetComponent<Camera>().backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
		ss.GetComponent<Camera>().targetTexture = rt;

		int oldLayer = StateControl.activeBot.layer;
		Util.SetLayerRecursively(StateControl.activeBot, LayerMask.NameToLayer("ScreenShot"));
		StateControl.activeBotControl.ApplyBlueprintThumbnailMaterial();
		GameObject tool = GameObject.FindGameObjectWithTag("DimensionsTool");
		bool show = tool.activeInHierarchy;
		if(show)tool.SetActive(false);
		RenderTexture.active = rt;
		ss.GetComponent<Camera>().Render();
		// With realShotSize 1024 this reads a 512x512 square from (768, 768), the centre of the
		// 2048 render, then Bilinear scales it to 256x256.
		Texture2D shot = new Texture2D((int)(realShotSize / 2), (int)(realShotSize / 2), TextureFormat.ARGB32, false);
		shot.ReadPixels(new Rect(renderWidth / 2 - realShotSize / 4, renderWidth / 2 - realShotSize / 4, realShotSize / 2, realShotSize / 2), 0, 0, false);
		TextureScale.Bilinear(shot, shot.width / 2, shot.height / 2);
		shot.Apply(false);
		// The layer, rotation, material and tool visibility are restored before the camera and
		// render texture are released.
		Util.SetLayerRecursively(StateControl.activeBot, oldLayer);
		StateControl.activeBotControl.transform.rotation = rotation;
		StateControl.activeBotControl.ApplyBlueprintMaterial();
		if(show)tool.SetActive(true);
		UnityEngine.Object.Destroy(ss);
		RenderTexture.active = oldRT;
		rt.Release();
		UnityEngine.Object.Destroy(rt);

		// When requested, the thumbnail is also written to savePath through Util.SaveImage.
		if(save){
			Util.SaveImage(shot, savePath);
			shot.Apply(false);
		}
		if(deactivateBot) StateControl.activeBot.SetActive(false);

		return shot;
	}
}
