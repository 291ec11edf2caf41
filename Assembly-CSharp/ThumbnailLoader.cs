using UnityEngine;
using System.IO;

[System.Serializable]
public class ThumbnailLoader : MonoBehaviour {	
	private static string thumbnailPath = "Thumbnails";
	private static string creationThumbnailPrefix = "creation";
	private static int thumbnailPNGSize = 512;

	private static string kitImagePath = "KitImages";
	private static string kitImageMainSuffix = "Main";
	private static string kitImagePartSuffix = "Parts";

	// Will attempt to load an image and return it as a Texture2D.
	public static Texture2D GetThumbnail (string id, bool loadFromResources) {
		string loadPath = null;
		Texture2D thumbnail = null;

		// Load image from resources or thumbnails directory.

		bool thumbnailFound = false;
		// Disk is tried first. Any read or decode exception falls through to Resources.
		if(!loadFromResources) {
			loadPath = Path.Combine(Application.persistentDataPath, thumbnailPath);
			loadPath = Path.Combine(loadPath, creationThumbnailPrefix + id + ".png");

			thumbnail = new Texture2D(thumbnailPNGSize, thumbnailPNGSize, TextureFormat.RGB24, false);
			byte[] fileData;

			try
			{
				fileData = File.ReadAllBytes(loadPath);
				if (fileData != null)
				{
					// LoadImage resizes the texture to the PNG's own size, so the 512 size above
					// is only a starting value.
					thumbnail.LoadImage(fileData);
					thumbnailFound = true;
				}
			}
			catch (System.Exception error)
			{
				// An exception on load will simply fallback to resources load.
				Debug.Log("Thumbnail not found in thumbnail path. Checking Resources. " + error);
			}
		}

	// Resource paths have no extension, as Resources.Load requires.
	if(!thumbnailFound || loadFromResources) {
		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (loadFromResources) // Predetermined structure.
			{
				loadPath = thumbnailPath + "/" + id;
			}
			else // New structure.
			{
				loadPath = thumbnailPath + "/" + creationThumbnailPrefix + id;
			}
		}
		else
		{
			if (loadFromResources) // Predetermined structure.
			{
				loadPath = thumbnailPath + "/" + id;
			}
			else // New structure.
			{
				loadPath = thumbnailPath + "/" + creationThumbnailPrefix + id;
			}
		}

		thumbnail = Resources.Load (loadPath) as Texture2D;
	}

		// Display a message if no thumnbail is found.
		if (thumbnail == null) {
			Debug.Log(loadPath + " Thumbnail not found in resources. Using default thumbnail.");
		}
		else
		{
			// Writes the loaded image back to the thumbnails folder, so the next disk load finds
			// it even when it came from Resources.
			if (!loadFromResources) // For placement in a location other than short term.
			{
				byte[] val = thumbnail.EncodeToPNG();
				string savePath = Path.Combine(Application.persistentDataPath, thumbnailPath);
				if (loadFromResources) // Predetermined structure.
					savePath = Path.Combine(savePath, id + ".png");
				else // New structure.
					savePath = Path.Combine(savePath, creationThumbnailPrefix + id + ".png");
				
				string directoryPath = Path.Combine(Application.persistentDataPath, thumbnailPath);
				// The folder may not exist on first run, and WriteAllBytes would throw without it.
				if (!Directory.Exists(directoryPath))
					Directory.CreateDirectory(directoryPath);
				
				File.WriteAllBytes(savePath, val);
			}
		}

		return thumbnail;
	}

	// Loads the main image from resources.
	public static Texture2D GetKitImageMain(string id)
	{
		return LoadImageFromResources(kitImagePath + "/" + id + kitImageMainSuffix);
	}

	// Loads the part image as a Texture2D from resources.
	public static Texture2D GetKitImageParts(string id)
	{
		return LoadImageFromResources(kitImagePath + "/" + id + kitImagePartSuffix);
	}

	public static Texture2D LoadImageFromResources(string path)
	{
		Debug.Log ("Laod image " + path);
		return Resources.Load(path) as Texture2D;
	}
}
