/*
 * Captures the editor view as PNG snapshots and lets the user share, email or save them to the
 * gallery from a slide-out pane. Open renders a fixed 1024x768 shot, writes it under
 * persistentDataPath/Snapshots with a six-character generated name, shows it, and stores the path
 * in postFile for the share and email buttons. Hit swaps a pressed button to its alternate texture
 * and raises a busy flag. Callbacks, or ResetImages on regained focus, clear those flags and
 * restore the textures. The save button only sets saveImg, and Update starts TakeSnapShot from it
 * on a later frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;


[System.Serializable]
public class SnapshotPane : SlidePane
{
	/// <summary>
	/// Displays the latest shot from Open; the previous texture is destroyed each time it is
	/// replaced.
	/// </summary>
	public GUITexture snapshot;
	public GUITexture fbButton;
	public Texture2D fbAltTex;
	public GUITexture twitterButton;
	public Texture2D twitterAltTex;
	public GUITexture mailButton;
	public Texture2D mailAltTex;

	public GUITexture saveButton;
	public Texture2D saveAltTex;
	/// <summary>
	/// Set by Open after a capture; Update resets it whenever the pane is not fully open.
	/// </summary>
	public bool tookShot = false;
	public GUITexture shareButton;
	public GUITexture shareWindowsButton;
	public Texture2D shareAltTex;

	public GUITexture saveImage;

	public Animation saveAnim;

    public GameObject skyboxCamera;

	public bool opening = false;

	private String latestCodeUploaded, latestError;

	private SimplePool uploadThread = new SimplePool(1);

	/// <summary>
	/// Full path of the PNG written by Open; it is the attachment for both the share intent and the
	/// email composer, and only Open sets it.
	/// </summary>
	private string postFile;
	
	private string postFileName;
	
	/// <summary>
	/// Normal button textures cached in Start, so they can be restored after Hit swaps in the
	/// alternate ones.
	/// </summary>
	private Texture2D fbTex, mailTex, twitterTex, saveTex, shareTex;

	string TWITTER_HASHTAG = "madewithtinkerplay";
	string TWITTER_HANDLE = "Tinkerplay";

	/// <summary>
	/// sharing, emailing and saving stop Hit from re-triggering their button until a callback
	/// clears them; saveImg is a one-shot request consumed by Update.
	/// </summary>
	private bool facebooking = false, emailing = false, tweeting = false, saving = false, saveImg = false, sharing = false;
	public override void Start()
	{
		// The textures are cached before any press can replace them; the Twitter and Facebook
		// buttons are hidden, and the share button shows only for users over thirteen.
		fbTex = (Texture2D)fbButton.texture;
		mailTex = (Texture2D)mailButton.texture;
		twitterTex = (Texture2D)twitterButton.texture;
		saveTex = (Texture2D)saveButton.texture;
		shareTex = (Texture2D)shareButton.texture;
		twitterButton.gameObject.SetActive(false);
		fbButton.gameObject.SetActive(false);
		shareButton.gameObject.SetActive(SettingsPane.UserIsOverThirteen());
		base.Start();
	}
	/// <summary>
	/// Clears each pending action and restores its button; finishing a save also drops
	/// StateControl.transition, which Hit set, and unloads unused assets, as AlertCLicked does.
	/// </summary>
	public virtual void ResetImages () {
		if(sharing){
			sharing = false;
			shareButton.texture = shareTex;
		}
		if(emailing){
			emailing = false;
			mailButton.texture = mailTex;		
		}
		if(saving){
			saving = false;
			saveButton.texture = saveTex;
			StateControl.transition = false;
			Resources.UnloadUnusedAssets();
			Debug.Log("Done saving");
		}
	}
	/// <summary>
	/// Unity reports focus changes here; only regaining focus resets the pending buttons.
	/// </summary>
	public virtual void OnApplicationFocus (bool focusStatus)
	{
		if(focusStatus) ResetImages ();
	}
	public override void Update()
	{
		base.Update();
		shareButton.gameObject.SetActive(SettingsPane.UserIsOverThirteen());
		if(!SettingsPane.UserIsOverThirteen()){
            // For younger users the share button is hidden, and mail and save shift toward each
            // other by a third of their gap: with save 300 px right of mail, mail moves right 100
            // and save left 100 (integer division).
            int difference = (int)(saveButton.pixelInset.x - mailButton.pixelInset.x);
			Rect temp;
		   	temp = mailButton.pixelInset;
            temp.x = mailButton.pixelInset.x + difference / 3;
		    mailButton.pixelInset = temp;
            temp = saveButton.pixelInset;
            temp.x = saveButton.pixelInset.x - difference / 3;
            saveButton.pixelInset = temp;
		}

        if (latestCodeUploaded != null)
        {
			latestCodeUploaded = latestError = null;
		}
        // The pane counts as fully open once its slide curve reaches 1 at the current time; only
        // then is StateControl.transition cleared.
        if (open && paneRect != null && ((Curve)paneRect).Position(Time.time) >= 1)
        {
			StateControl.transition = false;
        }
		else
		{
			tookShot = false;
		}

		// The request is cleared as soon as the coroutine starts, so one press yields one capture.
		if(saveImg)
		{
			StartCoroutine(TakeSnapShot());
			saveImg = false;
		}
	}

	public virtual void ShowAlertOnImageSaved(bool result){
		if(result){
			EtceteraAndroid.showAlert(
				TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_TITLE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVED_MESSAGE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK")
				);
		}else{
			EtceteraAndroid.showAlert(
				TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVE_FAILED_TITLE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_ALERT_SAVE_FAILED_MESSAGE"),
				TKPLocalizationManager.Instance.GetTranslationForKey("DIALOG_BUTTON_OK")
				);
		}
	}
	
	/// <summary>
	/// Waits for the end of the frame, renders at the current screen size, writes the PNG, then
	/// passes the file to the Android gallery and alerts with the result.
	/// </summary>
	public virtual IEnumerator TakeSnapShot()
    {
        yield return new WaitForEndOfFrame();

        System.Object skyboxMaterial = null;

        // The skybox material is only used while the skybox camera is active; otherwise null goes
        // to the snapshot camera.
        if (skyboxCamera.activeSelf) skyboxMaterial = skyboxCamera.GetComponent<Skybox>().material;


        Vector3 editorCamPos = StateControl.editorCamera.transform.position;
        Quaternion editorCamRot = StateControl.editorCamera.transform.rotation;
        float depth = 1.0f;
        float width = Screen.width;
        float height = Screen.height;
        // Combines one bit per layer, so the capture draws only the Grid, Default and Extends
        // layers.
        int cullingMask = (1 << LayerMask.NameToLayer("Grid")) | (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Extends"));

        Texture2D snap = SnapshotCamera.TakeSnapshot(editorCamPos, editorCamRot, depth, width, height, cullingMask, ((Material)skyboxMaterial));

        string code = CodeGenerator.GetCode(6);
        string snapPath = Path.Combine(Application.persistentDataPath, "Snapshots");
        string textureFileName = Path.Combine(snapPath, code + ".png");
        byte[] imageBytes = snap.EncodeToPNG();
        if (!Directory.Exists(snapPath)) Directory.CreateDirectory(snapPath);

        File.WriteAllBytes(textureFileName, imageBytes);

        // Only the file is needed after this, so the in-memory texture is released.
        UnityEngine.Object.Destroy(snap);

        ShowAlertOnImageSaved(EtceteraAndroid.saveImageToGallery(textureFileName, code + ".png"));
    }
	
	public virtual void Upload (string filename, string code, string contentType, byte[] data)
	{
	}

	/// <summary>
	/// Marks opening, flashes and plays the camera sound, then waits 0.35 s and to the end of a
	/// frame before capturing.
	/// </summary>
	public virtual IEnumerator Open()
	{
		opening = true;
		StateControl.Flash();
        StateControl.guiAudio.Play("camera");
        yield return new WaitForSeconds(0.35f);
        yield return new WaitForEndOfFrame();

        System.Object skyboxMaterial = null;
        if (skyboxCamera.activeSelf) skyboxMaterial = skyboxCamera.GetComponent<Skybox>().material;


		Vector3 editorCamPos = StateControl.editorCamera.transform.position;
		Quaternion editorCamRot = StateControl.editorCamera.transform.rotation;
		float depth = 1.0f;
		// Fixed size, unlike TakeSnapShot, which uses the screen size.
		float width = 1024;
		float height = 768;
		int cullingMask = (1 << LayerMask.NameToLayer("Grid")) | (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Extends"));
		 
		Texture2D snap = SnapshotCamera.TakeSnapshot(editorCamPos, editorCamRot, depth, width, height, cullingMask, ((Material)skyboxMaterial));

		string code = CodeGenerator.GetCode(6);
		string snapPath = Path.Combine(Application.persistentDataPath, "Snapshots");
		string textureFileName = Path.Combine(snapPath, code + ".png");
		postFile = textureFileName;
		postFileName = code + ".png";
		byte[] imageBytes = snap.EncodeToPNG();
		if (!Directory.Exists(snapPath)) Directory.CreateDirectory(snapPath);
		
		File.WriteAllBytes(textureFileName, imageBytes);
		
		// Destroying with allowDestroyingAssets true frees the previous shot so repeated opens do
		// not pile up textures.
		if (snapshot.texture != null) UnityEngine.Object.DestroyImmediate(snapshot.texture, true);
		snapshot.texture = snap;
		tookShot = true;
		Mixpanel.LogScreenshotTaken();

		// open becomes true only once the capture and file write are done.
		open = true;
		opening = false;
	}
	public virtual void Close()
	{
		open = false;
		TouchControl.instance.EndAll();
	}

	public virtual void completionHandler(string error, object result)
	{
		if(error != null)
		{
			Debug.LogError(error);
		}
		else
		{
			Utils.logObject(result);
		}
	}

	/// <summary>
	/// Each button is tested independently against the same position; the method always returns
	/// false.
	/// </summary>
	public virtual bool Hit(Vector2 position)
	{
		if(!sharing && shareButton.HitTest(position) && SettingsPane.UserIsOverThirteen()){
			shareButton.texture = shareAltTex;
			// The hashtag is formatted into the localized message, and the PNG from Open is
			// attached.
			EtceteraAndroid.shareWithNativeShareIntent(
				string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_SOCIAL_TWEET_MESSAGE"), TWITTER_HASHTAG),
				TWITTER_HASHTAG,
				TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_SOCIAL_TWITTER_SHARE_VIA"),
				postFile
				);
			sharing = true;
			Mixpanel.LogScreenshotShareAttempt("twitter");
		}
		if(!emailing && mailButton.HitTest(position)){
            mailButton.texture = mailAltTex;
            DateTime time = System.DateTime.Now;
            string now = (time.Month.ToString("D2") + time.Day.ToString("D2") + "_" + time.Hour.ToString("D2") + time.Minute.ToString("D2"));
			// Opens the composer with an empty recipient, a subject and body built from the app
			// name and URL, and the snapshot attached.
			EtceteraAndroid.showEmailComposer(
				String.Empty, 
				string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_EMAIL_TITLE"), SettingsPane.APPNAME), 
				string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("SNAPSHOT_EMAIL_MESSAGE"), SettingsPane.APPNAME, SettingsPane.APPURL),
				false, 
				postFile
				);
			emailing = true;
		}
		// Nothing is captured here: Update acts on saveImg, and AlertCLicked or ResetImages later
		// clear saving and the transition.
		if(!saving && saveButton.HitTest(position)){
			StateControl.transition = true;
			saving = true;
			saveImg = true;
			saveButton.texture = saveAltTex;
		}	
		return false;
	}
	public virtual void FacebookFinished(bool result){
		Mixpanel.LogScreenshotShared("facebook",result);
		facebooking = false;
		fbButton.texture = fbTex;
	}
	
	/// <summary>
	/// Logged as shared whatever the result string holds.
	/// </summary>
	public virtual void MailFinished(string result)
	{
		Mixpanel.LogScreenshotShared("mail",true);
		emailing = false;
		mailButton.texture = mailTex;
	}
	
	public virtual void TwitterPostResult (bool result)
    {
		Mixpanel.LogScreenshotShared("twitter",result);
        if (result) Debug.Log("Post success");
        else Debug.Log("Post failed");
        tweeting = false;
        twitterButton.texture = twitterTex;
    }

	public virtual void SaveImageSucceededEvent()
	{
    }
    public virtual void SaveImageFailedEventIPhone(string reason)
	{
    }
	/// <summary>
	/// Ends a pending save the same way ResetImages does; other pending actions are left alone.
	/// </summary>
	public virtual void AlertCLicked (string button)
	{
		if(saving){
			saving = false;
			saveButton.texture = saveTex;
			StateControl.transition = false;
			Resources.UnloadUnusedAssets();
			Debug.Log("Done saving");
		}
		
	}
	/// <summary>
	/// Clears email and Facebook states; Dismiss does the same.
	/// </summary>
	public virtual void PromptCancelled ()
	{
		if(emailing){
			emailing = false;
			mailButton.texture = mailTex;
		}
		if(facebooking){
			facebooking = false;
			fbButton.texture = fbTex;
		}
	}
	public virtual void Dismiss ()
	{
		if(emailing){
			emailing = false;
			mailButton.texture = mailTex;
		}
		if(facebooking){
			facebooking = false;
			fbButton.texture = fbTex;
		}
	}
}
