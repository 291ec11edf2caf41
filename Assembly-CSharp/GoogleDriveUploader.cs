/*
 * Uploads build plates as zip files to Google Drive over raw HTTPS requests on a shared Http
 * connection. SendBuildPlates first makes sure there is an access token and an app root folder,
 * found by a title query or created under "root". It then creates a folder named after the
 * creation inside that root folder and passes control to the base class's SendBuildPlates, with
 * fileParentID pointing at the new folder. Folder creation reuses UploadFile with no data by
 * temporarily swapping the contentType, fileParentID and uploadFileDescription fields, which
 * UploadFile reads to build its JSON metadata. A 401 or 404 reply causes a token refresh through
 * refreshToken before the next attempt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

[Serializable]
public class GoogleDriveUploader : BaseUploader
{
	[NonSerialized]
	public static string APPAGENT = "TinkerPlay App";

	/// <summary>
	/// MIME type written into the metadata and used for the data part. It is "application/zip" for
	/// plates and is swapped to the folder type only while CreateFolder runs.
	/// </summary>
	private string contentType;

	/// <summary>
	/// Either empty or a complete JSON line ending in a comma and CRLF, inserted verbatim between
	/// mimeType and parents.
	/// </summary>
	private string uploadFileDescription;

	/// <summary>
	/// The only source of new access tokens. When it is null, GetToken fails at once.
	/// </summary>
	private string refreshToken;

	/// <summary>
	/// Null means SetupRootFolder must look up or create the folder. A non-null value passed to the
	/// constructor skips that lookup.
	/// </summary>
	private string rootFolderID;

	private string fileParentID;

	/// <summary>
	/// Read only by ShowFolderAttempt, to name the folder in the progress message.
	/// </summary>
	private string folderName;
	
	public GoogleDriveUploader(Http http, string creationName, List<ArchiveEntry[]> plates, string[] plateNames, float partSize, string token, string refreshToken, string rootFolderID) :
		base(http, creationName, plates, plateNames, partSize, token, "Google Drive")
	{
		contentType = "application/zip";
		uploadFileDescription = String.Empty;
		this.refreshToken = refreshToken;
		this.rootFolderID = rootFolderID;
	}
	
	/// <summary>
	/// The root folder must exist before the creation folder, because it becomes that folder's
	/// parent. If either step fails, the base upload never runs and the user message set by the
	/// failing step stays in place.
	/// </summary>
	public override void SendBuildPlates()
	{
		if (!SetupRootFolder()) return;
		string folderId = CreateFolder(creationName, rootFolderID, GetDescription());
		if (folderId != null)
		{
			fileParentID = folderId;
			base.SendBuildPlates();
		}
	}
	
	/// <summary>
	/// Returns the token in its stored form, written by GetToken through NetUtils.Muddle(...,
	/// true). After a refresh it may differ from the token given to the constructor.
	/// </summary>
	public virtual string Token
	{
		get
		{
			return token;
		}
	}
	
	/// <summary>
	/// After SetupRootFolder this holds the ID that was found or created.
	/// </summary>
	public virtual string RootFolderID
	{
		get
		{
			return rootFolderID;
		}
	}
	
	/// <summary>
	/// Makes up to MAX_RETRIES attempts, stopping early on cancel or when retryFunc returns false.
	/// Each attempt posts a multipart/related body: a JSON metadata part, then the data part if
	/// there is one. It returns true only on status 200 and closes the connection on either exit.
	/// </summary>
	protected override bool UploadFile(Http httpConn, byte[] data, string fileName, Func<int, bool> retryFunc)
	{
		for (int k = 0; (k < GoogleDrive.MAX_RETRIES && !IsCanceling()); k++)
		{
			SimpleThreadPool.Log("Uploading " + fileName + " type " + contentType + ", attempt " + k);
			try
			{
				// retryFunc receives the 0-based attempt index. CreateFolder passes
				// ShowFolderAttempt here, which ends the loop once the previous status counts as
				// terminal.
				if (retryFunc != null && !retryFunc(k))
				{
					break;
				}
				MultipartBuilder multipart = new MultipartBuilder();
				// uploadFileDescription must end in a comma, because "parents" always follows it.
				multipart.AddRelated("application/json",
				                     Encoding.UTF8.GetBytes("{\r\n" +
				                                            "   \"title\": \"" + fileName + "\",\r\n" +
				                                            "   \"mimeType\" : \"" + contentType + "\",\r\n" +
				                                            uploadFileDescription +
				                                            "   \"parents\" : [{\"id\" : \"" + fileParentID + "\"}]\r\n" +
				                                            "}\r\n"));
				// Null data means a folder is being created, so only the metadata part is sent.
				if (data != null)
				{
					multipart.AddRelated(contentType, data);
				}
				int contentLength = multipart.End();
				// The body sent is the whole multipart; a folder shows no progress.
				if (data != null) httpConn.requestBytesGoal = contentLength;
				httpConn.ClearDump();
				// Each attempt opens a new TLS connection, and the request header asks the server
				// to close it after replying.
				httpConn.SSLConnect(GoogleDrive.API_HOST, 443, GoogleDrive.TIMEOUT);
				httpConn.SendMessage("POST /upload" + GoogleDrive.API_PATH + "/files?uploadType=multipart HTTP/1.1\r\n" +
				                      "User-Agent: " + GoogleDriveUploader.APPAGENT + "\r\n" +
				                      "Host: " + GoogleDrive.API_HOST + "\r\n" +
				                      "Connection: close\r\n" +
				                      "Authorization: Bearer " + NetUtils.Muddle(token, false) + "\r\n" +
				                      "Accept: application/json\r\n" +
				                      "Content-Type: multipart/related; boundary=" + multipart.Boundary + "\r\n" +
				                      "Content-Length: " + multipart.TotalBytes() + "\r\n" +
				                      "\r\n");
				multipart.Write(httpConn);
				httpConn.Flush();
				httpConn.Receive(GoogleDrive.MAX_RESPONSE, GoogleDrive.MAX_RESPONSE);
				// Example: attempt 0 gets 401, the refresh succeeds, and attempt 1 is sent with
				// the new token. If the refresh fails, the error is logged below and the loop
				// moves on to the next attempt.
				if (httpConn.statusCode == 401 || httpConn.statusCode == 404)
				{
					SimpleThreadPool.Log("Invalid token or folder not found, trying to fix, status: " + httpConn.Status(string.Empty, string.Empty, string.Empty));
					if (GetToken())
					{
						// continue already skips the check below. The reset matters because, when
						// called from CreateFolder, ShowFolderAttempt reads this same status
						// through IsTerminalError, and a leftover 401 would stop the next attempt.
						httpConn.statusCode = 0;
						continue;
					}
				}
			}
			catch (System.Exception exp)
			{
				// An exception during cancellation is turned into status 499 with a localized
				// "cancelled" message. Any other exception is kept on the connection for the
				// caller to report.
				if (IsCanceling())
				{
					httpConn.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE") + " " +
					                   string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELLED"), string.Empty);
					httpConn.statusCode = 499;
				}
				else
				{
					httpConn.exception = exp;
					SimpleThreadPool.Log("Exception during GDrive upload of " + fileName + ": " + exp);
				}
			}
			// Only 200 counts as success. Any other status, including one left over from an
			// exception, leads to another attempt.
			if (httpConn.statusCode != 200)
			{
				SimpleThreadPool.Log("Error uploading " + fileName + ", status: " + httpConn.Status(string.Empty, string.Empty, string.Empty));
			}
			else
			{
				httpConn.Close();
				return true;
			}
		}
		// The last status and exception stay on httpConn for IsTerminalError and the caller's
		// messages.
		httpConn.Close();
		return false;
	}
	
	/// <summary>
	/// The ".zip" suffix matches the application/zip contentType used for plates.
	/// </summary>
	protected override string PlateFileName(int i)
	{
		return plateNames[i] + ".zip";
	}
	
	/// <summary>
	/// 401 is checked here after UploadFile has already had its chance to refresh the token. 401
	/// and 507 get Drive-specific messages, and every other status is left to the base class.
	/// </summary>
	protected override bool IsTerminalError()
	{
		bool retval;
		if (http.statusCode == 401)
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
			retval = true;
		}
		else if (http.statusCode == 507)
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_STORAGEFAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
			retval = true;
		}
		else
		{
			retval = base.IsTerminalError();
		}
		return retval;
	}
	
	/// <summary>
	/// Shows a "creating folder" message on every attempt. Returning false stops UploadFile's loop.
	/// </summary>
	private bool ShowFolderAttempt(int attempt)
	{
		http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CREATEFOLDER"), folderName, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
		return !IsTerminalError();
	}

	/// <summary>
	/// UploadFile reads contentType and fileParentID from fields, so they are saved, swapped for
	/// the folder values, and restored before the reply is parsed. On success it returns the "id"
	/// from the JSON reply; on failure it returns null and sets a localized message that includes
	/// the status.
	/// </summary>
	private string CreateFolder(string folderName, string folderParentID, string description)
	{
		string savedParentID = fileParentID, savedType = contentType;
		fileParentID = folderParentID;
		contentType = "application/vnd.google-apps.folder";
		this.folderName = folderName;
		uploadFileDescription = "   \"description\" : \"" + description + "\",\r\n";
		bool ok = UploadFile(http, null, folderName, ShowFolderAttempt);
		uploadFileDescription = String.Empty;
		fileParentID = savedParentID;
		contentType = savedType;
		if (ok)
		{
			if (http.responseBytes == null) throw new Exception("No data in Google Drive's response");
			string responseText = Encoding.UTF8.GetString(http.responseData, 0, http.responseData.Length);
			Dictionary<string, object> obj = Json.Deserialize(responseText) as Dictionary<string, object>;
			if (!obj.ContainsKey("id")) throw new Exception("Google Drive's response has no 'id' attribute");
			return (string) obj["id"];
		}
		else
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CREATEFOLDERFAIL"), folderName, http.Status(" (", ").", "."));
		}
		return null;
	}

	/// <summary>
	/// Gets a token only if none is held. It queries for one folder titled FOLDER_NAME in the Drive
	/// root and keeps the first untrashed match that has an id; otherwise it creates the folder.
	/// Query errors are only logged, so the code falls through to creating the folder.
	/// </summary>
	private bool SetupRootFolder()
	{
		http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_LOGIN"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
		if (token == null && !GetToken()) return false;
		if (rootFolderID != null) return true;
		bool statusOK = false;
		try
		{
			// The whole search expression is URL-escaped so it can be passed as the q parameter.
			string folderQuery = WWW.EscapeURL("title = '" + GoogleDrive.FOLDER_NAME + "' and mimeType = 'application/vnd.google-apps.folder' and 'root' in parents");
			Dictionary<string, object> result = NetUtils.RESTRequest(
				http.SSLConnect(GoogleDrive.API_HOST, 443, GoogleDrive.TIMEOUT),
				"GET " + GoogleDrive.API_PATH + "/files?q=" + folderQuery + "&maxResults=1 HTTP/1.1\r\n" +
				"User-Agent: " + APPAGENT + "\r\n" +
				"Host: " + GoogleDrive.API_HOST + "\r\n" +
				"Authorization: Bearer " + NetUtils.Muddle(token, false) + "\r\n" +
				"\r\n", GoogleDrive.MAX_RESPONSE);
			SimpleThreadPool.Log("Got list reply? " + (result != null) + ", status: " + http.statusCode);
			if (result != null && http.statusCode == 200 && !IsCanceling() && result.ContainsKey("items"))
			{
				List<object> objList = result["items"] as List<object>;
				foreach (object responseObj in objList)
				{
					Dictionary<string, object> obj = responseObj as Dictionary<string, object>;
					// With maxResults=1, a match that is in the trash leads to a new folder being
					// created, not an older untrashed one being found.
					if (obj.ContainsKey("labels"))
					{
						Dictionary<string, object> labels = obj["labels"] as Dictionary<string, object>;
						if (labels.ContainsKey("trashed"))
							if ((bool) labels["trashed"])
								continue;
					}
					if (obj.ContainsKey("id"))
					{
						rootFolderID = obj["id"] as string;
						SimpleThreadPool.Log("Found existing " + GoogleDrive.FOLDER_NAME + " folder");
						return true;
					}
				}
			}
		}
		catch (System.Exception exp)
		{
			SimpleThreadPool.Log("Exception during folder query: " + exp);
		}
		// Checked before creating the folder, so a cancel during the query creates nothing.
		if (IsCanceling()) return false;
		try
		{
			if (rootFolderID == null)
				rootFolderID = CreateFolder(GoogleDrive.FOLDER_NAME, "root", GoogleDrive.ROOT_FOLDER_DESCR);
		}
		catch (System.Exception exp)
		{
			SimpleThreadPool.Log("Exception during root folder creation: " + exp);
		}
		return rootFolderID != null;
	}
	
	/// <summary>
	/// Exchanges refreshToken for a new access token at TOKEN_HOST and stores it in
	/// NetUtils.Muddle(..., true) form. It returns whether a token is held after the attempt.
	/// </summary>
	private bool GetToken()
	{
		if (refreshToken == null)
		{
			SimpleThreadPool.Log("GoogleDrive::GetToken called but no refreshToken provided");
			return false;
		}
		SimpleThreadPool.Log("Refreshing token...");
		try
		{
			Dictionary<string, object> results = NetUtils.RESTRequest(
				http.SSLConnect(GoogleDrive.TOKEN_HOST, 443, GoogleDrive.TIMEOUT),
				"POST " + GoogleDrive.TOKEN_PATH + " HTTP/1.1\r\n" +
				"User-Agent: " + APPAGENT + "\r\n" +
				"Host: " + GoogleDrive.TOKEN_HOST + "\r\n" +
				"Content-Type: application/x-www-form-urlencoded\r\n" +
				"\r\n",
				"refresh_token=" + NetUtils.Muddle(refreshToken, false) + "&client_id=" + GoogleDrive.CLIENT_ID + "&client_secret=" + NetUtils.Muddle(GoogleDrive.CLIENT_SECRET, false) + "&grant_type=refresh_token",
				GoogleDrive.MAX_RESPONSE);
			SimpleThreadPool.Log("Got GD refresh reply? " + (results != null) + ", status: " + http.statusCode);
			// The connection is closed before the reply is examined, so the next request opens a
			// fresh one.
			http.Close();
			if (results != null && http.statusCode == 200)
			{
				// A 200 reply without access_token throws, and the catch below turns it into the
				// generic auth-failure message.
				if (!results.ContainsKey("access_token")) throw new System.Exception("Google Drive token refresh reply is missing 'access_token' parameter");
				this.token = NetUtils.Muddle((string)results["access_token"], true);
			}
			else
			{
				http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"), http.Status(" (", ").", "."));
			}
		}
		catch (System.Exception exp)
		{
			SimpleThreadPool.Log("Exception during Google Drive token refresh: " + exp);
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
		}
		return token != null;
	}
}
