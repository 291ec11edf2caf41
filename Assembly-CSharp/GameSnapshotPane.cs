/*
 * Each time this sliding pane finishes opening, it renders a snapshot from the editor camera and
 * gives it a generated code. It saves the PNG and the active model's structure JSON under the
 * app's persistent data folder, named by that code, and passes both to Upload. tookShot allows one
 * shot per opening, and closing the pane clears it. The status text is cleared on opening and
 * replaced once by a code message or an error when latestCodeUploaded is set.
 */
using UnityEngine;
using System;
using System.IO;


[System.Serializable]
public class GameSnapshotPane : SlidePane{
	public GUITexture snapshot;
	public GUIText codeText;
	public GUIText statusText;
	
	public bool tookShot;
	private String latestCodeUploaded;
	private String latestError;
	private SimplePool uploadThread;

	public GameSnapshotPane() {
		uploadThread = new SimplePool(1);
	}

	public override void Start () {
		base.Start();
	}
	
	private bool wasOpen;
	
	public override void Update () {
		base.Update();
		// Texts are cleared only on the frame the pane switches to open.
		if (wasOpen != open  &&  open){
			statusText.text = string.Empty;
			codeText.text = string.Empty;
		}
		wasOpen = open;
		
		if (latestCodeUploaded != null){
			if (latestCodeUploaded != string.Empty)
				statusText.text = "Copy your code and enter to win a 3D printed Modio.\n" + "Access your creation at\n" + "http://gallery.example/" + latestCodeUploaded + ".png";
			else if (latestError != null)
				statusText.text = latestError;
			// Clearing both means each result is shown only once.
			latestCodeUploaded = latestError = null;
		}
		
		if (open  &&  paneRect != null && paneRect.Position( Time.time ) >= 1){
			// The render covers only the Grid and Default layers, at 512×384, from the editor
			// camera's position and rotation.
			if (!tookShot){
				// Create and store snapshot image.
				Texture2D texture = SnapshotCamera.TakeSnapshot(StateControl.editorCamera.transform.position, 
					StateControl.editorCamera.transform.rotation, 0.8f, 512, 384, (1 << LayerMask.NameToLayer("Grid")) 
					| (1 << LayerMask.NameToLayer("Default")), null);
				
				string code = CodeGenerator.GetCode(6);
				codeText.text = code;
				
				string snapshotPath = Path.Combine(Application.persistentDataPath, "Snapshots");
				string snapshotFile = Path.Combine(snapshotPath, code + ".png");
				byte[] data = texture.EncodeToPNG();
				// On any write failure, the folder is created and the write is tried once more; a
				// second failure is not caught.
				try {
					File.WriteAllBytes(snapshotFile, data);
				} catch (Exception) {
					Directory.CreateDirectory(snapshotPath);
					File.WriteAllBytes(snapshotFile, data);
				}
				
				// Store structure data
				string structurePath = Path.Combine(Application.persistentDataPath, "Structures");
				string structureFile = Path.Combine(structurePath, code + ".txt");
				string json = MiniJSON.Json.Serialize(StructureLoader.GetStructureData(StateControl.activeBotControl.modelID));
				StreamWriter sw = null;
				try {
					sw = File.CreateText(structureFile);
				} catch(Exception) {
					Directory.CreateDirectory(structurePath);
					sw = File.CreateText(structureFile);
				}
				sw.Write(json);
				sw.Close();
				
				
				// Update GUI
				snapshot.texture = texture;
				tookShot = true;
				statusText.text = "     Uploading your image, please wait ...";
				latestCodeUploaded = null;
				
				// Both uploads share the code: the structure goes under a struct/ prefix, and the
				// image also receives the code.
				Upload("struct/" + code + ".txt", null, "text/plain", System.Text.Encoding.UTF8.GetBytes(json));
				Upload(code + ".png", code, "image/png", data);
			}
		} else {
			tookShot = false;
		}
	}
	
	public virtual void Upload( string filename, string code, string contentType, byte[] data ) {
		// All upload tasks are disabled for the art stuff
		Debug.Log("GameSnapshot Upload Disabled");
	}
}
