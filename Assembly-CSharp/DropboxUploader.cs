/*
 * Sends plates to Dropbox: SendBuildPlates shows a sign-in message and then runs the base loop,
 * which calls UploadFile for each plate. Each file is PUT into the creation's folder, and every
 * attempt opens a new connection, up to MAX_RETRIES attempts.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Uploads each plate as a zip into a folder named after the creation, in the app's Dropbox
/// folder (files_put, overwriting a file of the same name).
/// </summary>
[Serializable]
public class DropboxUploader : BaseUploader
{
	public DropboxUploader(Http http, string creationName, List<ArchiveEntry[]> plates, string[] plateNames, float partSize, string token) :
		base(http, creationName, plates, plateNames, partSize, token, "Dropbox")
	{
	}

	public override void SendBuildPlates()
	{
		http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_LOGIN"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
		base.SendBuildPlates();
	}

	protected override bool UploadFile(Http httpConn, byte[] data, string fileName, Func<int, bool> retryFunc)
	{
		// The two names are escaped separately so the slash between them stays a path separator; a
		// creation named "My Bot" becomes My%20Bot.
		string path = Dropbox.API_PATH + "files_put/auto/" + Uri.EscapeDataString(creationName) + "/" + Uri.EscapeDataString(fileName);
		for (int k = 0; k < Dropbox.MAX_RETRIES && !IsCanceling(); k++)
		{
			SimpleThreadPool.Log("Uploading " + fileName + " to Dropbox, attempt " + k);
			try
			{
				// The base loop's callback updates the message and returns false on a 4xx status,
				// which ends the retries.
				if (retryFunc != null && !retryFunc(k))
					break;
				httpConn.SSLConnect(Dropbox.CONTENT_HOST, 443, Dropbox.TIMEOUT);
				httpConn.SendMessage("PUT " + path + "?overwrite=true HTTP/1.1\r\n" +
				                     "User-Agent: " + SettingsPane.APPAGENT + "\r\n" +
				                     "Host: " + Dropbox.CONTENT_HOST + "\r\n" +
				                     "Connection: close\r\n" +
				                     "Authorization: Bearer " + NetUtils.Muddle(token, false) + "\r\n" +
				                     "Content-Type: application/zip\r\n" +
				                     "Content-Length: " + data.Length + "\r\n" +
				                     "\r\n", data, NetUtils.LUMPSIZE);
				httpConn.Receive(Dropbox.MAX_RESPONSE, Dropbox.MAX_RESPONSE);
			}
			catch (Exception exp)
			{
				// A failure during a cancel is recorded as 499, while any other failure keeps its
				// exception and sets the status to -1.
				if (IsCanceling())
				{
					httpConn.statusCode = 499;
				}
				else
				{
					httpConn.exception = exp;
					httpConn.statusCode = -1;
					SimpleThreadPool.Log("Exception during Dropbox upload of " + fileName + ": " + exp);
				}
			}
			// Only a 200 counts as success, and any other status moves on to the next attempt.
			if (httpConn.statusCode == 200)
			{
				httpConn.Close();
				return true;
			}
			SimpleThreadPool.Log("Error uploading " + fileName + ", status: " + httpConn.Status(string.Empty, string.Empty, string.Empty));
		}
		httpConn.Close();
		return false;
	}
}
