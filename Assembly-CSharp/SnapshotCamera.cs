using UnityEngine;

/// <summary>
/// Snapshot camera.
/// Renders a temporary camera into a Texture2D.
/// </summary>
public static class SnapshotCamera
{
    /// <summary>
	/// Takes the snapshot and returns a 2D Texture
	/// </summary>
	/// <returns>The snapshot.</returns>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	/// <param name="pHeight">Height of the image.</param>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	/// <param name="mask">Mask.</param>
	/// <param name="skyBoxMat">Sky box mat.</param>
	public static Texture2D TakeSnapshot(Vector3 position, Quaternion rotation, float pHeight, float width, float height, int mask, Material skyBoxMat)
	{
		// Store the current RenderTexture state
		RenderTexture oldRT = RenderTexture.active;
		
		// The render height is height / pHeight pixels. For example, width 400, height 200 and
		// pHeight 0.5 give a 400-pixel-high render and scale 2, so the texture is 800x400.
		float renderHeight= height / pHeight;
		
		// Scale our image the proper way
		float imageScale = width / height;
		float renderWidth = (imageScale * renderHeight);
		
		// Create a new RenderTexture (camera data blob) and tell the camera to render to it
		RenderTexture rt = new RenderTexture((int)renderWidth, (int)renderHeight, 16, RenderTextureFormat.Default);
		rt.Create();
		
		// Create the blank camera GameObject and attach a Skybox if a material was given
		var go = new GameObject("ScreenShotCamera");
		go.AddComponent<Camera>();
		var cam = go.GetComponent<Camera>();
        
		if (skyBoxMat != null)
		{
			Skybox sb = go.AddComponent<Skybox>();
			sb.material = skyBoxMat;
		}
		
		// Set position and rotation
		go.transform.position = position;
		go.transform.rotation = rotation;
        
		// Set the Camera's preferences (skybox clearing when a skybox is given, otherwise a solid transparent color)
		cam.depth = -1;
		if (skyBoxMat != null)
		{
			cam.clearFlags = CameraClearFlags.Skybox;
		}
		else
		{
			cam.clearFlags = CameraClearFlags.SolidColor;
		}
		
		// Set the camera's transparent black color
		cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
		cam.cullingMask = mask;
		
		// Set the target texture
		cam.targetTexture = rt;
		
		cam.farClipPlane = 15000;
		cam.nearClipPlane = 1f;
		
		// ReadPixels reads from the active RenderTexture, so rt must be active before the read.
		RenderTexture.active = rt;
		
		cam.Render();
		
		Texture2D image = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, true);
		
		// This crops a width x height rectangle from the centre of the render. In the 800x400
		// example, the crop starts at (200,100).
		image.ReadPixels(new Rect(renderWidth/2f - width/2f, renderHeight/2f - height/2f, width, height), 0, 0, false);

		// Downsample the image to half size with bilinear filtering
		TextureScale.Bilinear(image, image.width / 2, image.height / 2);

		image.Apply();

		// Destroy the camera, restore the old RenderTexture and destroy our buffer
		UnityEngine.Object.Destroy(go);
		// Restoring the previous target keeps other rendering unaffected. Destroy only takes
		// effect at the end of the frame.
		RenderTexture.active = oldRT;
		
		rt.Release();
		UnityEngine.Object.Destroy(rt);

		return image;
	}
}
