using System;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

// Class to upload files to an Autodesk account
//
// Instantiate one of these specifying if it is for Spark or not, then
// call SendBuildPlates() to upload all the files

[Serializable]
public class AutodeskUploader : BaseUploader
{
	bool isSpark;					// Is this for Spark or 123D?
	string api_host;				// API host to use
	int api_port;					// API port to use
	string api_path;				// API path to use
	string client_id;				// Client ID to use for refreshes
	string client_secret;			// And client special code
	string refreshToken;
	[NonSerialized]
	public static string APPNAME = "Tinkerplay";				// App name for creating and publishing
	[NonSerialized]
	public static string APPURL  = "tinkerplay.example/app";	// App ULR for publishing
	[NonSerialized]
	public static string APPAGENT= "TinkerPlay App";			// And user agent name

	public virtual string AuthToken {	// Access token string
		get { return token; }
	}
	public virtual bool IsSpark {		// Are we configured to uplaod to Spark?
		get { return isSpark; }
	}
	public virtual string RefreshToken {	// Refresh token string
		get { return refreshToken; }
	}

	Http uploadHttp;			//  Connection for uploads since we run in parallel and may need new server before its available on apiHttp
	string uploadServer;		// Upload server name
	ManualResetEvent haveServer;	// Manual reset event set after getting an upload server

	string assetID;				// ID of created asset
	byte[] imageBytes;			// Thumbnail image file
	string imageName;			// Image filename
	string imageContentType;	// Image thumbnail content type
	SimplePool attacher;		// Task pool for attaching files
	Http attachHttp;			// Connection for our attachment tasks
	int numPlates;				// Number of plates
	int currPlate;				// Plate being worked on
	Http apiHttp;				// Connection for API calls
	int multiLen;				// Length of multipart/form-data
	Http imageHttp;				// Connection for thumbnail upload

	// Constructor for uploader
	//	- Spark or 123D selected by isSpark
	//	- http connection for user-visible status
	//	- asset name, plates, token, refreshToken, image data, and image type
	public AutodeskUploader(bool isSpark, Http http, string assetName, List<ArchiveEntry[]> plates, string[] plateNames, float partSize, string token,
			string refreshToken, byte[] imageBytes, string imageName, string imageContentType) :
		base(http, assetName, plates, plateNames, partSize, token, Autodesk.LIBNAME)
	{
		haveServer = new ManualResetEvent(false);

		this.refreshToken = refreshToken;
		this.imageBytes = imageBytes;
		this.imageName = imageName;
		this.imageContentType = imageContentType;
		attacher = new SimplePool(1);
		fileAdder = new SimplePool(1);
		geometer = new SimplePool(1);
		this.isSpark = isSpark;
		if (isSpark) {
			api_host = Autodesk.SPARK_API_HOST;
			api_port = 443;
			api_path = Autodesk.SPARK_API_PATH;
			client_id = Autodesk.SPARK_CLIENT_ID;
			client_secret = Autodesk.SPARK_CLIENT_SECRET;
		} else {
			api_host = Autodesk.A123D_API_HOST;
			api_port = 443;
			api_path = Autodesk.A123D_API_PATH;
			client_id = Autodesk.A123D_AFC_CODE;
			client_secret = Autodesk.A123D_CLIENT_SECRET;
		}
	}

	// Cancel any in-progress send and close all connections
	public override void Cancel()
	{
		base.Cancel();
		attacher.CancelTasks();
		if (attachHttp != null) {
			attachHttp.Close();
			attachHttp = null;
		}
		haveServer.Reset();
	}

	// Close stops all threads at exit
	public override void Close()
	{
		attacher.StopThreads(true);
		base.Close();
	}

	// Send model and plate pieces to Autodesk's API
	// Assumes http connection already tested OK.
	public override void SendBuildPlates()
	{
		// In case we're doing a retry
		cancel.Reset();
		haveServer.Reset();
		http.cancel = false;

		// Log in if needed
		http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_LOGIN"), Autodesk.LIBNAME) + "(" + (!isSpark ? "123DApp" : "Spark") + ")";
		// Try to refresh the token if we need to
		if (isSpark && token == null && !RefreshAccessToken()) {
			return;
		}

		fileAdder.Start(null);
		attacher.Start(null);
		// Tee up a geometry task in the pool
		geometer.Start(null);
		attachHttp = new Http();
		geometer.EnqueueTask(0, CreateGeometry);

		// Get server for upload, if needed
		if (isSpark) {
			uploadServer = api_host;
		} else {
			uploadServer = null;
			attacher.EnqueueTask(0, GetUploadServer);
		}

		// Create art asset to hold all the results
		numPlates = plates.Count;
		currPlate = 0;
		apiHttp = new Http();
		int assetID = CreateAsset(apiHttp, creationName, 0, delegate(int attempt) {
			if (attempt == 0) {
				http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATING_ASSET"), currPlate + 1, numPlates);
			} else if (apiHttp.statusCode >= 400 && apiHttp.statusCode <= 499) {
				http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATION_FAILED"), apiHttp.Status(" (", ")", ""));
				return false;
			} else {
				http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATION_ASSET_FAILED"), currPlate + 1, apiHttp.Status(" (", ")", ""));
			}
			return true;
		});
		if (assetID == 0)
			return;

		// Upload thumbnail
		UploadThumbnail(assetID);

		// For each plate ...
		int bytesUploaded = 0;
		string[] archiveIDs = new string[numPlates];
		currPlate = 0;
		while (currPlate < numPlates && !IsCanceling()) {
			http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PREPPROGRESS"), currPlate + 1, numPlates);
			string fileName = PlateFileName(currPlate);

			// Wait for a geometry zip if we need to, or for cancel
			SimpleThreadPool.Log("Waiting for geometry ...");
			int idx = WaitHandle.WaitAny(new ManualResetEvent[]{ geomReady, cancel });
			if (idx == 1) {
				break;
			}
			geomReady.Reset();

			// For 123D, need an upload server
			if (!isSpark) {
				SimpleThreadPool.Log("Waiting for upload server ...");
				idx = WaitHandle.WaitAny(new ManualResetEvent[]{ haveServer, cancel });
				if (idx == 1) {
					break;
				}
				if (uploadServer == null) {
					http.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_NO_SERVER");
					return;
				}
			}

			// Build multipart message
			MultipartBuilder multi = new MultipartBuilder();
			multi.AddFile("file", fileName, "application/zip", geomData);
			multi.AddForm("software", "87");	// Software ID for TinkerPlay
			geomData = null;
			multiLen = multi.End();
			SimpleThreadPool.Log("Uploading " + fileName + ", " + multiLen + " bytes");
			http.requestBytesGoal = multiLen;

			// Tee up next file into queue
			if (currPlate < numPlates - 1)
				geometer.EnqueueTask(currPlate + 1, CreateGeometry);

			// Upload it
			archiveIDs[currPlate] = UploadFile(http, multi, fileName, delegate(int attempt) {
				if (http.statusCode >= 400 && http.statusCode <= 499) {
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"), http.Status(" (", ")", ""));
					return false;
				}
				if (attempt == 0) {
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEPROGRESS"), currPlate + 1, numPlates)
						+ " (" + NetUtils.FormatBytes(multiLen) + ")";
				} else {
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEFAIL"), currPlate + 1, http.Status(" (", ")", ""));
				}
				return true;
			});

			// Check for error
			if (archiveIDs[currPlate] == null) {
				if (http.statusCode >= 400 && http.statusCode <= 499) {
					return;
				}
			} else {
				// Plates are ready to attach when they are uploaded completely
				if (!IsCanceling()) {
					Debug.Log("Enqueuing attachment");
					attacher.EnqueueTask(new object[]{ assetID, archiveIDs[currPlate] }, AttachSourceFiles);
				}
				http.requestBytesGoal = -1;
				bytesUploaded += http.requestBytes;
			}

			currPlate++;
		}

		// End of thread, regular or cancel case
		if (IsCanceling()) {
			http.statusCode = 499;
			http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELLED"), "");
		} else
			http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_DONE_NAME"), creationName, Autodesk.LIBNAME, NetUtils.FormatBytes(bytesUploaded));
		if (currPlate < numPlates)
			SimpleThreadPool.Log("Partial upload, " + currPlate + "/" + numPlates);

		// Clean up
		apiHttp.Reset();
		http.Reset();
	}

	// Create an asset, returning its ID/0 on error
	// Sets http.statusLine on failure, if exception it's in that
	// User messages should be sent by high-level retryFunc()
	// Can call with null retryFunc to just try a few times as long as server is up
	// Parent asset is 0 for none, retryFunc can be null
	// Attempt number, status code, and status line are available for retry function
	int CreateAsset(Http httpConn, string assetName, int parentAsset, Func<int, bool> retryFunc)
	{
		Dictionary<string, object> dict = null;
		// Create attempts are a bit like attachments in that we might run into a bad connection
		for (int i = 0; i < Autodesk.MAX_RETRIES && !IsCanceling(); i++) {
			try {
				// Let caller send message if needed
				if (retryFunc != null && !retryFunc(i)) {
					break;
				}

				SimpleThreadPool.Log("Creating asset, attempt " + i);
				if (httpConn.connection == null)
					httpConn.SSLConnect(api_host, api_port, Autodesk.TIMEOUT);

				// URI escape in case we get name or desc with spaces or nonstandard characters
				string desc = WWW.EscapeURL(GetDescription());
				string tags = WWW.EscapeURL(APPNAME);
				string parentAssetParam = (parentAsset <= 0) ? "" : "&parent_asset_id=" + parentAsset;
				// Autodesk Spark doesn't include media_type_id
				string mediaTypeParam = !isSpark ? "&media_type_id=25" : "";
				dict = NetUtils.RESTRequest(httpConn,
					"POST " + api_path + "/assets?title=" + WWW.EscapeURL(assetName) + mediaTypeParam + "&description=" + desc + "&tags=" + tags
					+  "&publish=" + Autodesk.PUBLISH_ASSET + "&software=87&progress_status=1" + parentAssetParam + " HTTP/1.1\r\n"
					+ "User-Agent: " + APPNAME + " App 1.0\r\n"
					+ "Host: " + api_host + "\r\n"
					+ AuthLines()
					+ "Content-Type: application/json\r\n"
					+ "\r\n"
				,Autodesk.MAX_RESPONSE);
			} catch (Exception x) {
				SimpleThreadPool.Log("Exception Creating Asset: " + x);
				http.exception = x;
				http.statusCode = -1;
			}
			SimpleThreadPool.Log("Create Asset status: " + httpConn.Status("", "", ""));
			http.statusCode = httpConn.statusCode;
			http.statusLine = httpConn.statusLine;

			if (httpConn.statusCode != 201) {
				if (httpConn.statusCode == 401) {
					// Try to refresh Spark tokens
					if (isSpark) {
						SimpleThreadPool.Log("Invalid token or folder not found, trying to fix, status: " + httpConn.Status("", "", ""));
						if (RefreshAccessToken()) {
							httpConn.statusCode = 0;
							continue;
						}
					}

					// This will just add *_TRYAGAIN if needed
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_NEEDED"), httpConn.Status(" (", ").", "."));
					return 0;
				} else {
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATING_ASSET_FAILED"), httpConn.Status(" (", ").", "."));
					SimpleThreadPool.Log(http.userMsg);
				}
			} else {
				if (dict != null && httpConn.statusCode == 201 && !IsCanceling()) {
					// Should have found an Asset ID
					if (!dict.ContainsKey("asset_id")) {
						http.exception = new Exception(Autodesk.LIBNAME + " returned no Asset ID for new Asset.");
						return 0;
					}
					SimpleThreadPool.Log("Created asset: " + dict["asset_id"]);
					return Convert.ToInt32(dict["asset_id"]);
				}
			}
		}
		http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATION_FAILED"), http.Status(" (", ")", ""));
		return 0;
	}

	// Upload one file, multipart with a boundary
	string UploadFile(Http httpConn, MultipartBuilder multi, string fileName, Func<int, bool> retryFunc)
	{
		for (int i = 0; i < Autodesk.MAX_RETRIES && !IsCanceling(); i++) {
			SimpleThreadPool.Log("Uploading " + fileName + ", attempt " + i);

			try {
				// Let caller send message if needed
				if (retryFunc != null && !retryFunc(i)) {
					break;
				}

				// Open if need be
				if (httpConn.connection == null)
					httpConn.SSLConnect(uploadServer, api_port, Autodesk.TIMEOUT);

				// Do request
				httpConn.SendMessage("POST " + api_path + "/files/upload HTTP/1.1\r\n"
					+ "User-Agent: " + APPAGENT + "\r\n"
					+ "Host: " + api_host + "\r\n"
					+ AuthLines()
					+ "Content-Type: multipart/form-data; boundary=" + multi.Boundary + "\r\n"
					+ "Content-Length: " + multi.TotalBytes() + "\r\n"
					+ "\r\n");
	
				// Send parts in boundaries
				multi.Write(httpConn);
				httpConn.Flush();
				httpConn.Receive(Autodesk.MAX_RESPONSE, Autodesk.MAX_RESPONSE);

				// Get file ID's
				string rcv = Encoding.UTF8.GetString(httpConn.responseData, 0, httpConn.responseData.Length);
				SimpleThreadPool.Log("Raw receive: " + rcv);
				SimpleThreadPool.Log("Upload file status: " + httpConn.Status("", "", ""));

				// If transfer went OK, parse result
				if (httpConn.statusCode == 200) {
					// Get file IDs from response
					if (httpConn.responseData == null)
						throw new Exception("No data in UploadFile response");
					string resp = Encoding.UTF8.GetString(httpConn.responseData, 0, httpConn.responseData.Length);
					var dict = Json.Deserialize(resp) as Dictionary<string, object>;
					if (!dict.ContainsKey("files"))
						throw new Exception("Autodesk's response has no 'files' attribute");
					var files = dict["files"] as List<object>;
					string ids = "";
					for (int file = 0; file < files.Count; file++) {
						var one = files[file] as Dictionary<string, object>;
						if (!one.ContainsKey("file_id"))
							throw new Exception("An Autodesk files entry has no 'file_id' attribute");
						ids += (ids != "" ? "," : "") + one["file_id"];
					}
					return ids;
				} else {
					SimpleThreadPool.Log("Error uploading " + fileName + ", status: " + httpConn.Status("", "", ""));
				}
			} catch (Exception x) {
				httpConn.exception = x;
				httpConn.statusCode = -1;
				SimpleThreadPool.Log("Exception during upload of " + fileName + ": " + x);
				// Loop ...
			}
		}
		return null;
	}

	// Get our upload server between uploads
	void GetUploadServer (object task)
	{
		uploadServer = null;
		Http http = new Http();
		try {
			SimpleThreadPool.Log("Getting an upload server");
			for (int i = 0; i < Autodesk.MAX_RETRIES && !IsCanceling(); i++) {
				var dict = NetUtils.RESTRequest(http.SSLConnect(api_host, api_port, Autodesk.TIMEOUT),
					"GET " + api_path + "/server/upload HTTP/1.1\r\n"
					+ "User-Agent: " + APPAGENT + "\r\n"
					+ "Host: " + api_host + "\r\n"
					+ AuthLines()
					+ "Content-Type: application/json\r\n"
					+ "\r\n"
				,Autodesk.MAX_RESPONSE);
				SimpleThreadPool.Log("GetUploadStatus: " + http.Status("", "", ""));
				if (http.statusCode == 200) {
					if (http.responseData == null)
						throw new Exception("No data in Autodesk's GetUploadServer response");
					if (!dict.ContainsKey("server"))
						throw new Exception("Autodesk's response has no 'server' attribute");
					uploadServer = (string) dict["server"];
					SimpleThreadPool.Log("Got upload server: " + uploadServer);
					break;
				}
			}
		} catch (Exception x) {
			SimpleThreadPool.Log("Exception getting or connecting to upload server: " + x);
		}
		http.Close();
		haveServer.Set();
	}

	// Attach our source files together with the G-code as viewable
	// Parameter is a pair of asset ID and file ID list
	protected virtual void AttachSourceFiles (object t)
	{
		var pair = t as object[];
		int assetID = (int) pair[0];
		string fileID = (string) pair[1];
		for (int i = 0; i < Autodesk.MAX_RETRIES && !IsCanceling(); i++) {
			try {
				if (attachHttp.connection == null)
					attachHttp.SSLConnect(api_host, api_port, Autodesk.TIMEOUT);
				SimpleThreadPool.Log("Attaching file ID list " + fileID + " to asset " + assetID);
				NetUtils.RESTRequest(attachHttp,
					"POST " + api_path + "/assets/" + assetID + "/previews?file_ids=" + fileID + " HTTP/1.1\r\n"
					+ "User-Agent: " + APPAGENT + "\r\n"
					+ "Host: " + api_host + "\r\n"
					+ AuthLines()
					+ "Content-Type: application/json\r\n"
					+ "\r\n"
				,Autodesk.MAX_RESPONSE);
				SimpleThreadPool.Log("Asset model/preview file attach status: " + attachHttp.Status("", "", ""));
				if (attachHttp.statusCode == 201) {
					break;	// Done
				}
			} catch (Exception x) {
				SimpleThreadPool.Log("Exception attaching asset source files: " + x);
			}
		}
	}

	// Upload the thumbnail image to Autodesk for a given Asset ID
	protected virtual void UploadThumbnail (object task)
	{
		SimpleThreadPool.Log("UploadThumbnail");
		int assetID = (int) task;
		imageHttp = new Http();

		// Wait until we have our server for 123D
		if (!isSpark) {
			if(WaitHandle.WaitAny(new ManualResetEvent[]{ haveServer, cancel }) == 1)
				return;
		}

		try {
			// Build the thumbnail image upload
			MultipartBuilder multi = new MultipartBuilder();
			multi.AddFile("file", imageName, imageContentType, imageBytes);
			multi.AddForm("software", "87");	// Software ID for TinkerPlay
			multi.End();

			// Upload it
			SimpleThreadPool.Log("Uploading thumbnail image " + imageName + ", " + imageBytes.Length + " bytes, ct: " + imageContentType);
			string fileID = UploadFile(imageHttp, multi, imageName, delegate(int attempt) {
				// Don't bother alerting the user
				return !(imageHttp.statusCode >= 400 && imageHttp.statusCode <= 499);
			});
			imageHttp.Reset();
			if (fileID == null)
				return;
			int imageID = int.Parse(fileID);

			// Attach thumbnail to our Asset
			SimpleThreadPool.Log("Attaching image to asset " + assetID);
			for (int i = 0; i < Autodesk.MAX_RETRIES && !IsCanceling(); i++) {
				imageHttp.SSLConnect(api_host, api_port, Autodesk.TIMEOUT);
				string payload = WWW.EscapeURL("[{\"id\": " + imageID + ", \"caption\": \"" + imageName + "\", \"is_primary\": true, \"description\" : \"Thumbnail\"}]");
				NetUtils.RESTRequest(imageHttp,
					"POST " + api_path + "/assets/" + assetID + "/thumbnails?thumbnails=" + payload + " HTTP/1.1\r\n"
					+ "User-Agent: " + APPAGENT + "\r\n"
					+ "Host: " + api_host + "\r\n"
					+ AuthLines()
					+ "Content-Type: application/json\r\n"
					+ "\r\n"
				,Autodesk.MAX_RESPONSE);
				SimpleThreadPool.Log("Attach thumbnail status: " + imageHttp.Status("", "", ""));
				if (imageHttp.statusCode == 201) {
					break;	// Done
				}

				// Loop ...
			}

		} catch (Exception x) {
			SimpleThreadPool.Log("Exception attaching asset source files: " + x);
		}

		imageHttp.Close();
	}

	// Override - have to wrap with .zip for Autodesk to figure things out
	protected override string PlateFileName(int i)
	{
		return plateNames[i] + ".zip";
	}

	// Construct our authentication lines for the header
	string AuthLines()
	{
		if (!isSpark) {
			return "X-AFC: " + Autodesk.A123D_AFC_CODE + "\r\n"
					+ "X-Session: " + NetUtils.Muddle(token, false) + "\r\n";
		} else {
			return "Authorization: Bearer " + NetUtils.Muddle(token, false) + "\r\n";
		}
	}

	// Refresh the Spark access token using the refresh token
	bool RefreshAccessToken()
	{
		if (refreshToken == null) {
			SimpleThreadPool.Log("Autodesk::RefreshAccessToken() called but no refresh token provided");
			return false;
		}
		SimpleThreadPool.Log("Refreshing Autodesk Spark token...");
		try {
			var dict = NetUtils.RESTRequest(http.SSLConnect(api_host, api_port, Autodesk.TIMEOUT),
				"POST " + api_path + "/oauth/refreshtoken HTTP/1.1\r\n"
				+ "User-Agent: " + APPAGENT + "\r\n"
				+ "Host: " + api_host + "\r\n"
				+ "Content-Type: application/x-www-form-urlencoded\r\n"
				+ "\r\n",
				"refresh_token=" + NetUtils.Muddle(refreshToken, false) + "&client_id=" + client_id + "&client_secret=" + NetUtils.Muddle(client_secret, false) + "&grant_type=refresh_token"
			,Autodesk.MAX_RESPONSE);
			SimpleThreadPool.Log("Got AD refresh reply? " + (dict != null) + ", status: " + http.statusCode);
			http.Close();
			if (dict != null)
				if (http.statusCode == 200) {
					// Good response, new tokens
					if (!dict.ContainsKey("access_token") || !dict.ContainsKey("refresh_token"))
						throw new Exception("Autodesk token refresh reply is missing 'access_token' or 'refresh_token' parameter");
					token = NetUtils.Muddle((string) dict["access_token"], true);
					refreshToken = NetUtils.Muddle((string) dict["refresh_token"], true);
					SimpleThreadPool.Log("Spark refresh token updated.");
				} else {
					if (dict.ContainsKey("Error") && object.Equals(dict["Error"], "Invalid Refresh Token")) {
						// User has revoked access to application
						// Cause prompt to log in again
						http.statusCode = 403;	// "Forbidden"
						http.statusLine = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_NEEDED"), http.statusCode);
						return false;
					}
					http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"), http.Status(" (", ").", "."));
				}
		} catch (Exception x) {
			SimpleThreadPool.Log("Exception during Autodesk Spark token refresh: " + x);
			http.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"));
		}
		return token != null;
	}
}
