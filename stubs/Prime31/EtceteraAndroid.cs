// Stand-in for EtceteraAndroid (Prime31 Etcetera plugin, global namespace): the plugin's native dialogs, web view, gallery, share and mail sheets, shown on standard output.
using System;
using System.IO;
using UnityEngine;

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Debug.Log("[Alert] " + title + ": " + message + " [" + positiveButton + "]");
		SystemSheet.Show();
	}

	public static void inlineWebViewShow(string url, int x, int y, int width, int height)
	{
		Debug.Log("[Web view] " + url + " at " + x + "," + y + " size " + width + "x" + height);
		// The page loads in the app's web view; a registered URL handler (a sign-in page) gets it as from OpenURL.
		Application.OpenURL(url);
	}

	public static void inlineWebViewClose()
	{
		Debug.Log("[Web view] closed");
	}

	/// <summary>
	/// The gallery is the folder Pictures under persistentDataPath: the image is copied there
	/// under the title. False if the copy fails.
	/// </summary>
	public static bool saveImageToGallery(string pathToPhoto, string title)
	{
		try
		{
			string gallery = Path.Combine(Application.persistentDataPath, "Pictures");
			Directory.CreateDirectory(gallery);
			string target = Path.Combine(gallery, title);
			File.Copy(pathToPhoto, target, true);
			Debug.Log("[Gallery] saved " + target);
			return true;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Debug.Log("[Gallery] could not save " + pathToPhoto + ": " + e.Message);
			return false;
		}
	}

	public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage)
	{
		Debug.Log("[Share] " + chooserText + " | subject: " + subject + " | text: " + text + " | image: " + fullPathToImage);
		SystemSheet.Show();
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath)
	{
		Debug.Log("[Mail] to: " + toAddress + " | subject: " + subject + " | " + (isHTML ? "html" : "text") + ": " + text + " | attachment: " + attachmentFilePath);
		SystemSheet.Show();
	}
}

/// <summary>
/// A system sheet or dialog over the app: on the next frame the app loses focus and, the sheet
/// being dismissed at once, gets it back.
/// </summary>
public class SystemSheet : MonoBehaviour
{
	public static void Show()
	{
		new GameObject("SystemSheet").AddComponent<SystemSheet>();
	}

	void Update()
	{
		PlayerLoop.SendApplicationFocus(false);
		PlayerLoop.SendApplicationFocus(true);
		Destroy(gameObject);
	}
}
