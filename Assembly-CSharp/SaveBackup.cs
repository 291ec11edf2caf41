/*
 * A coroutine uploads the saved state and then each structure file to serverURL as separate form
 * POSTs under the field "upload". It yields on each request, so the uploads run one after another.
 * Failures are only logged and do not stop later uploads.
 */
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Saving backup.
/// Utility class for uploading save files to a dedicated URL with POST packets.
/// </summary>
public static class SaveBackup
{

    /// <summary>
    /// Upload the specified data to the specified serverURL
    /// </summary>
    public static IEnumerator UploadToServer(string serverURL)
    {
        var stateData = FileControl.GetSerializedStateData();
        
        Debug.Log("Uploading state data");
        WWWForm form = new WWWForm();
        form.AddBinaryData("upload", Encoding.UTF8.GetBytes(stateData), "localstate", "application/octet-stream");
        WWW w = new WWW(serverURL, form);
        // Yielding the WWW resumes the coroutine only once that request has finished.
        yield return w;
        
        if(!string.IsNullOrEmpty(w.error))
        {
            Debug.Log("Failed to upload: " + w.error);
        }
        else
        {
            Debug.Log("Upload complete");
        }
        
        var structureData = FileControl.GetSerializedStructureData();
        var fileNames = FileControl.GetFileNames();
        
        for (var i = 0; i < structureData.Length; i++)
        {
            Debug.Log("Uploading structureData data " + i);
            form = new WWWForm();
            // fileNames[i] names the file for structureData[i], so GetFileNames must return at
            // least as many entries as GetSerializedStructureData.
            form.AddBinaryData("upload", Encoding.UTF8.GetBytes(structureData[i]), fileNames[i], "application/octet-stream");
            
            w = new WWW(serverURL, form);
            yield return w;
            
            if(!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Failed to upload: " + w.error);
            }
            else
            {
                Debug.Log("Upload complete");
            }
        }
        
    }
}
