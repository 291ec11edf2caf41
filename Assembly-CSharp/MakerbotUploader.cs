/*
 * Creates a new item on a remote service over HTTPS and uploads the build plates and an optional
 * image to it as files. SendBuildPlates creates the item with retries, then queues two tasks on
 * finesser: moving the item into a named collection, then attaching the image. For each plate, the
 * fileAdder pool registers the file and builds its upload form, and the geometer pool produces the
 * plate's data. The upload loop waits on fileReady and geomReady, takes both results, queues the
 * next plate's work, and then posts and finalizes the current plate. The waits also watch the
 * cancel event, so Cancel ends the pipeline at its next wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class MakerbotUploader : BaseUploader
{
	/// <summary>
	/// Name sent when creating the item; repeated SendBuildPlates calls give it a letter suffix.
	/// </summary>
	private string thingName;
	
	/// <summary>
	/// Unchanged constructor name that each suffixed thingName is built from.
	/// </summary>
	private string baseThingName;
	
	private string username;
	
	private byte[] imageBytes;
	
	private string imageName;
	
	private string imageContentType;
	
	/// <summary>
	/// Id returned by item creation; it goes into the file and collection request paths. Each
	/// SendBuildPlates run resets it to 0, which counts as false, until creation succeeds.
	/// </summary>
	private object thingID;
	
	/// <summary>
	/// Count of SendBuildPlates runs; it selects the name suffix.
	/// </summary>
	private int numTimesCreated;
	
	private SimplePool finesser;
	
	/// <summary>
	/// Handoff slot filled by AddThingFileToThing on fileAdder and emptied by the upload loop;
	/// together with the two URL fields it holds one plate's pending upload form.
	/// </summary>
	private MultipartBuilder fileMulti;
	
	private string fileActionURL;
	
	private string fileFinalizeURL;
	
	/// <summary>
	/// Signalled when the handoff slot has been filled, or left empty after a failure; the upload
	/// loop resets it before taking the slot.
	/// </summary>
	private ManualResetEvent fileReady;
	
	/// <summary>
	/// Collection id cached across runs once found, so later moves skip the lookup request.
	/// </summary>
	private object collectionID;
	
	public MakerbotUploader(Http http, string thingName, List<ArchiveEntry[]> plates, string[] plateNames, float partSize, List<byte[]> manifests, string username, string token, byte[] imageBytes, string imageName, string imageContentType)
		: base(http, thingName, plates, plateNames, partSize, token, Makerbot.LIBNAME)
	{
		// Starts unsignalled so the first plate waits for its upload form.
		fileReady = new ManualResetEvent(false);
		this.thingName = (baseThingName = thingName);
		this.manifests = manifests;
		this.username = username;
		this.imageBytes = imageBytes;
		this.imageName = imageName;
		this.imageContentType = imageContentType;
		finesser = new SimplePool(1);
		fileAdder = new SimplePool(1);
		geometer = new SimplePool(1);
		includeManifest = true;
	}

	public override void Cancel()
	{
		base.Cancel();
		// Clearing the signal stops a later run from taking a form left over from the cancelled
		// one.
		fileReady.Reset();
		finesser.CancelTasks();
	}

	public override void Close()
	{
		base.Close();
		finesser.StopThreads(false);
	}

	public override void SendBuildPlates()
	{
		int plateIndex = 0;
		int count = 0;
		int plateBytes = 0;
		SimpleThreadPool.Log("Entering SendBuildPlates");
		cancel.Reset();
		http.cancel = false;
		fileAdder.Start(null);
		finesser.Start(null);
		geometer.Start(null);
		// Geometry for plate 0 is requested before the item is created, so it overlaps the network
		// round trips.
		geometer.EnqueueTask(plateIndex, CreateGeometry);
		// First run keeps the base name; the second appends Convert.ToChar(97 + 1) = 'b', so
		// "Tower" becomes "Towerb", and the third gives "Towerc".
		if (numTimesCreated > 0)
		{
			thingName = RuntimeServices.op_Addition(baseThingName, (object)Convert.ToChar(97 + numTimesCreated));
		}
		// 0 converts to false, so if every attempt fails, the check after the loop takes the
		// failure branch.
		thingID = 0;
		numTimesCreated++;
		http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_LOGIN"), (object)Makerbot.LIBNAME);
		Https https = new Https();
		for (int i = 0; i < Makerbot.MAX_RETRIES && !IsCanceling(); i++)
		{
			Dictionary<string, object> dictionary = default(Dictionary<string, object>);
			try
			{
				// Reconnects the same Https object on each attempt; creation uses a timeout one
				// less than TIMEOUT.
				https.Connect(Makerbot.API_HOST, 443, Makerbot.TIMEOUT - 1);
				if (i == 0)
				{
					http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATE_THING"), (object)thingName);
				}
				SimpleThreadPool.Log(RuntimeServices.op_Addition("Creating thing, attempt ", (object)i));
				// Raw HTTP/1.1 request headers ending in a blank line; the hash below is passed as
				// the request payload.
				string request = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("POST /things/?access_token=", NetUtils.Muddle(token, false)), " HTTP/1.1\r\n"), "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), Makerbot.API_HOST), "\r\n"), "\r\n");
				Boo.Lang.Hash hash = new Boo.Lang.Hash();
				hash.Add("name", thingName);
				hash.Add("license", "cc-nc-sa");
				hash.Add("is_public", "0");
				hash.Add("category", "Construction Toys");
				hash.Add("description", GetDescription());
				hash.Add("tags", new string[2] { SettingsPane.APPNAME, "creation" });
				dictionary = NetUtils.JSONRequest(https, request, hash, Makerbot.MAX_RESPONSE);
			}
			catch (Exception ex)
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition("Exception Creating Thing: ", (object)ex));
				https.exception = ex;
				// Marks the attempt failed so the status check below retries it.
				https.statusCode = -1;
			}
			if (https.statusCode != 200)
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Thing creation error. StatusCode: ", (object)https.statusCode), ", line: "), https.statusLine));
				http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FAIL_STATUS"), (object)TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), (object)https.Status(" (", ")", string.Empty));
				continue;
			}
			// A null response or a cancel stops retrying instead of trying again.
			if (RuntimeServices.EqualityOperator(dictionary, null) || https.statusCode != 200 || IsCanceling())
			{
				break;
			}
			// A response without "id" leaves thingID null, so the loop records an exception and
			// tries again.
			thingID = (dictionary.ContainsKey("id") ? dictionary["id"] : null);
			if (RuntimeServices.ToBool(thingID))
			{
				break;
			}
			http.exception = new Exception(RuntimeServices.op_Addition(Makerbot.LIBNAME, " returned no ID for the new Thing."));
		}
		https.Reset();
		if (RuntimeServices.ToBool(thingID) || IsCanceling())
		{
			// Both tasks go on finesser in this order, so the collection move comes before the
			// image, while plates upload on other pools.
			finesser.EnqueueTask(delegate
			{
				MoveToCollection(thingID);
			});
			finesser.EnqueueTask(delegate
			{
				AddImageToThing();
			});
			count = plates.Count;
			// The form for plate 0 is requested here; each later one is queued only after the
			// previous form has been taken from the slot.
			fileAdder.EnqueueTask(PlateFileName(plateIndex), AddThingFileToThing);
			int totalBytes = 0;
			plateIndex = 0;
			while (plateIndex < count && !IsCanceling())
			{
				http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PREPPROGRESS"), (object)(plateIndex + 1), (object)count);
				string plateName = PlateFileName(plateIndex);
				// WaitAny returns the index of the signalled handle, and index 1 is the cancel
				// event.
				if (WaitHandle.WaitAny(new ManualResetEvent[2] { fileReady, cancel }) == 1)
				{
					break;
				}
				// Reset before taking the slot so the next Set from fileAdder marks fresh data.
				fileReady.Reset();
				// An empty slot means AddThingFileToThing gave up after its retries, so no later
				// plate can be uploaded.
				if (fileMulti == null)
				{
					break;
				}
				// The slot is copied into locals and cleared before the next AddThingFileToThing
				// is queued, because that task overwrites these fields.
				MultipartBuilder multi = fileMulti;
				string actionURL = fileActionURL;
				string finalizeURL = fileFinalizeURL;
				fileMulti = null;
				if (WaitHandle.WaitAny(new ManualResetEvent[2] { geomReady, cancel }) == 1)
				{
					break;
				}
				geomReady.Reset();
				multi.AddFile("file", plateName, "application/octet-stream", geomData);
				plateBytes = multi.End();
				// Releases the geometry once it has been added to the multipart body.
				geomData = null;
				// With count = 3, plate 0 queues work for plate 1, plate 1 queues work for plate
				// 2, and plate 2 queues nothing.
				if (plateIndex < count - 1)
				{
					fileAdder.EnqueueTask(PlateFileName(plateIndex + 1), AddThingFileToThing);
					geometer.EnqueueTask(plateIndex + 1, CreateGeometry);
				}
				http.requestBytesGoal = plateBytes;
				// The callback runs before each attempt. On attempt 0 it shows progress. On later
				// attempts a 4xx status returns false, which makes UploadFile give up; any other
				// status shows a failure message and retries.
				if (UploadFile(http, actionURL, multi, plateName, delegate(int attempt)
				{
					if (attempt == 0)
					{
						http.userMsg = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEPROGRESS"), (object)(plateIndex + 1), (object)count), " ("), NetUtils.FormatBytes(plateBytes)), ")");
					}
					else
					{
						if (http.statusCode >= 400 && http.statusCode <= 499)
						{
							http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FAIL_STATUS"), (object)TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), (object)http.Status(" (", ")", string.Empty));
							return false;
						}
						http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEFAIL"), (object)(plateIndex + 1), (object)http.Status(" (", ")", string.Empty));
					}
					return true;
				}))
				{
					if (IsCanceling())
					{
						break;
					}
					http.requestBytesGoal = -1;
					// Only successful uploads count toward the byte total shown in the final
					// message.
					totalBytes += http.requestBytes;
					FinalizeFileUpload(plateName, finalizeURL);
				}
				// Runs even when the upload failed, so a failed plate is skipped and the loop goes
				// on to the next one.
				plateIndex++;
			}
			if (IsCanceling())
			{
				// 499 marks the run as cancelled for whatever reads http.statusCode.
				http.statusCode = 499;
				http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELLED"), (object)string.Empty);
			}
			else
			{
				http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_DONE_NAME"), (object)thingName, (object)Makerbot.LIBNAME_SHORT, (object)NetUtils.FormatBytes(totalBytes));
			}
		}
		else
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CREATION_FAILED"), (object)https.Status(" (", ")", string.Empty));
			SimpleThreadPool.Log(http.userMsg);
		}
		// The loop ends early on cancel, an empty slot or a failed wait. When creation fails,
		// count stays 0, so nothing is logged.
		if (plateIndex < count)
		{
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Partial upload, ", (object)plateIndex), "/"), (object)count));
		}
		http.Reset();
	}

	/// <summary>
	/// Tries up to MAX_RETRIES times. Each attempt looks up the collection id by name if it is not
	/// cached, then posts the item into that collection. It returns on the first 200 response, and
	/// otherwise logs and resets.
	/// </summary>
	private void MoveToCollection(object thingID)
	{
		Https https = null;
		for (int i = 0; i < Makerbot.MAX_RETRIES && !IsCanceling(); i++)
		{
			try
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Moving thing ", thingID), " to collection "), Makerbot.COLLECTION_NAME));
				// A new connection on each attempt, with a timeout two less than TIMEOUT.
				https = new Https(Makerbot.API_HOST, 443, Makerbot.TIMEOUT - 2);
				if (RuntimeServices.EqualityOperator(collectionID, null))
				{
					Dictionary<string, object> dictionary;
					dictionary = NetUtils.JSONRequest(https, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("GET ", "/users/"), username), "/collections?access_token="), NetUtils.Muddle(token, false)), "&filter=app HTTP/1.1\r\n"), "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), Makerbot.API_HOST), "\r\n"), "\r\n"), Makerbot.MAX_RESPONSE);
					if (!RuntimeServices.EqualityOperator(dictionary, null) && https.statusCode == 200)
					{
						try
						{
							List<object> list;
							// The collections list is read from the "array" key. A missing key or
							// entries of the wrong shape throw here, and the attempt is retried.
							list = (List<object>)RuntimeServices.Coerce(dictionary["array"], typeof(List<object>));
							int count;
							count = list.Count;
							for (int j = 0; j < count; j++)
							{
								Dictionary<string, object> collection;
								collection = (Dictionary<string, object>)RuntimeServices.Coerce(list[j], typeof(Dictionary<string, object>));
								// Takes the first collection whose name matches COLLECTION_NAME.
								if (RuntimeServices.EqualityOperator(collection["name"], Makerbot.COLLECTION_NAME))
								{
									collectionID = collection["id"];
									SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Found ", Makerbot.COLLECTION_NAME), " Collection, ID: "), collectionID));
									break;
								}
							}
						}
						catch (Exception listEx)
						{
							SimpleThreadPool.Log(RuntimeServices.op_Addition("Malformed Collections list: ", (object)listEx));
							continue;
						}
					}
					else
					{
						SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Attempt ", (object)i), " failed to get collections"), https.Status(" (", ").", ".")));
						continue;
					}
				}
				// No match leaves collectionID null, so the next attempt fetches the list again.
				if (RuntimeServices.EqualityOperator(collectionID, null) || IsCanceling())
				{
					SimpleThreadPool.Log("Thing could not be moved to a collection.");
					continue;
				}
				// The add request reuses the same object with twice TIMEOUT.
				https.Connect(Makerbot.API_HOST, 443, Makerbot.TIMEOUT * 2);
				Dictionary<string, object> response;
				response = NetUtils.JSONRequest(https, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("POST /collections/", collectionID), "/thing/"), thingID), "?access_token="), NetUtils.Muddle(token, false)), "&filter=app HTTP/1.1\r\n"), "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), Makerbot.API_HOST), "\r\n"), "\r\n"), Makerbot.MAX_RESPONSE);
				if (!RuntimeServices.EqualityOperator(response, null) && https.statusCode == 200)
				{
					SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Succeeded in adding ", thingID), " to collection"));
					https.Reset();
					return;
				}
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Attempt ", (object)i), ", error adding to collection"), https.Status(" (", ").", ".")));
			}
			catch (Exception ex)
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Attempt ", (object)i), ", exception handling collections: "), (object)ex));
			}
		}
		// https is null only if no attempt ran, for example when a cancel came first.
		if (!RuntimeServices.EqualityOperator(https, null))
		{
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Failed to add ", thingID), " to collection"), https.Status(" (", ").", ".")));
			https.Reset();
		}
	}

	/// <summary>
	/// Runs on fileAdder. On failure it leaves fileMulti null and still sets fileReady unless
	/// cancelling, so the upload loop sees the null slot and ends.
	/// </summary>
	private void AddThingFileToThing(object fileName)
	{
		fileMulti = null;
		object[] array;
		array = AddFileToThing((string)RuntimeServices.Coerce(fileName, typeof(string)));
		if (!RuntimeServices.EqualityOperator(array, null))
		{
			fileMulti = (MultipartBuilder)RuntimeServices.Coerce(array[0], typeof(MultipartBuilder));
			fileActionURL = (string)RuntimeServices.Coerce(array[1], typeof(string));
			fileFinalizeURL = (string)RuntimeServices.Coerce(array[2], typeof(string));
			// The three fields are written before the signal so the upload loop reads a complete
			// set.
			fileReady.Set();
		}
		else if (!IsCanceling())
		{
			fileReady.Set();
		}
	}

	/// <summary>
	/// Does nothing when no image was supplied. It uses its own connection and no retry callback,
	/// so the plate progress message is left alone. It finalizes only after a successful upload.
	/// </summary>
	private void AddImageToThing()
	{
		if (imageBytes == null)
		{
			return;
		}
		object[] array;
		array = AddFileToThing(imageName);
		if (!RuntimeServices.EqualityOperator(array, null))
		{
			MultipartBuilder multipartBuilder;
			multipartBuilder = (MultipartBuilder)RuntimeServices.Coerce(array[0], typeof(MultipartBuilder));
			string actionURL;
			actionURL = (string)RuntimeServices.Coerce(array[1], typeof(string));
			string finalizeURL;
			finalizeURL = (string)RuntimeServices.Coerce(array[2], typeof(string));
			multipartBuilder.AddFile("file", imageName, imageContentType, imageBytes);
			multipartBuilder.End();
			Https httpConn;
			httpConn = new Https();
			if (UploadFile(httpConn, actionURL, multipartBuilder, imageName, null))
			{
				httpConn.Reset();
				FinalizeFileUpload(imageName, finalizeURL);
			}
			else
			{
				httpConn.Reset();
			}
		}
	}

	/// <summary>
	/// Registers fileName on the item and returns {form builder, upload URL, finalize URL}, or null
	/// after all retries fail or on cancel. The builder is preloaded with every entry whose parent
	/// is the response's "fields" object, in the order the entries were collected.
	/// </summary>
	private object[] AddFileToThing(string fileName)
	{
		Https https = null;
		for (int i = 0; i < Makerbot.MAX_RETRIES && !IsCanceling(); i++)
		{
			if (IsCanceling())
			{
				break;
			}
			List<MiniJSON.Json.EntryInfo> entries;
			Dictionary<string, object> dictionary;
			object actionURL;
			Dictionary<string, object> fields;
			object finalizeURL;
			try
			{
				entries = new List<MiniJSON.Json.EntryInfo>();
				// Uses a timeout of twice TIMEOUT minus one.
				https = new Https(Makerbot.API_HOST, 443, Makerbot.TIMEOUT * 2 - 1);
				string request = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("POST /things/", thingID), "/files?access_token="), NetUtils.Muddle(token, false)), " HTTP/1.1\r\n"), "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), Makerbot.API_HOST), "\r\n"), "\r\n");
				Boo.Lang.Hash hash = new Boo.Lang.Hash();
				hash.Add("filename", fileName);
				// entries collects each parsed JSON entry with its parent, so the form fields can
				// be picked out below.
				dictionary = NetUtils.JSONRequest(https, request, hash, Makerbot.MAX_RESPONSE, entries);
				if (RuntimeServices.EqualityOperator(dictionary, null))
				{
					SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Attempt ", (object)i), " failed to Add file, trying again"));
					continue;
				}
				actionURL = dictionary["action"];
				fields = (Dictionary<string, object>)RuntimeServices.Coerce(dictionary["fields"], typeof(Dictionary<string, object>));
				// The finalize URL is the form's "success_action_redirect" field.
				finalizeURL = fields["success_action_redirect"];
			}
			catch (Exception ex)
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition("Exception in File Add: ", (object)ex));
				continue;
			}
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Added file ", fileName), ", got finalizeURL "), finalizeURL));
			https.Reset();
			// A cancel after a successful registration returns null without building the form.
			if (IsCanceling())
			{
				return null;
			}
			MultipartBuilder multipartBuilder;
			multipartBuilder = new MultipartBuilder();
			for (int j = 0; j < entries.Count; j++)
			{
				if (RuntimeServices.EqualityOperator(entries[j].parent, fields))
				{
					multipartBuilder.AddForm(entries[j].key, (string)RuntimeServices.Coerce(entries[j].value, typeof(string)));
				}
			}
			return new object[3] { multipartBuilder, actionURL, finalizeURL };
		}
		SimpleThreadPool.Log("Adding file to Thing failed even after retries");
		if (!RuntimeServices.EqualityOperator(https, null))
		{
			https.Reset();
		}
		return null;
	}

	/// <summary>
	/// Posts to the redirect path with the token and logs the result. Nothing is returned, so a
	/// failed finalize does not stop the caller.
	/// </summary>
	private void FinalizeFileUpload(string fileName, string finalizeURL)
	{
		SimpleThreadPool.Log(RuntimeServices.op_Addition("Connecting to finalize: ", fileName));
		string[] urlParts;
		// Index 1 of the parsed URL is used as the host and index 2 as the path.
		urlParts = NetUtils.ParseURL(finalizeURL);
		Https https;
		https = new Https();
		try
		{
			https.Request(urlParts[1], 443, Makerbot.TIMEOUT - 4, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("POST ", urlParts[2]), "?access_token="), NetUtils.Muddle(token, false)), " HTTP/1.1\r\n"), "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), urlParts[1]), "\r\n"), "Content-Type: application/json\r\n"), "\r\n"), null, 0, Makerbot.MAX_RESPONSE);
		}
		catch (Exception ex)
		{
			SimpleThreadPool.Log(RuntimeServices.op_Addition("Exception in finalize: ", (object)ex));
			https.statusCode = -1;
		}
		if (https.statusCode == 200)
		{
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Finalized ", fileName), ", via "), urlParts[2]));
		}
		else
		{
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Finalization of ", fileName), ", via "), urlParts[2]), " failed, but nobody cares"));
		}
		https.Reset();
	}

	/// <summary>
	/// Posts the multipart body up to MAX_RETRIES times and returns true only on a 303 response
	/// with a location header. The connection is closed on both outcomes. retryFunc may be null,
	/// and returning false from it ends the retries.
	/// </summary>
	private bool UploadFile(Http httpConn, string URL, MultipartBuilder multi, string fileName, Func<int, bool> retryFunc)
	{
		for (int i = 0; i < Makerbot.MAX_RETRIES; i++)
		{
			if (IsCanceling())
			{
				break;
			}
			SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Uploading ", fileName), ", attempt "), (object)i));
			try
			{
				if (retryFunc != null && !retryFunc(i))
				{
					break;
				}
				string[] urlParts;
				urlParts = NetUtils.ParseURL(URL);
				string host;
				host = urlParts[1];
				httpConn.SSLConnect(host, 443, Makerbot.TIMEOUT - 5);
				// The request line always posts to "/" on the host taken from URL, and
				// Content-Length comes from the builder's TotalBytes.
				httpConn.SendMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("POST / HTTP/1.1\r\n", "User-Agent: "), SettingsPane.APPAGENT), "\r\n"), "Host: "), host), "\r\n"), "Content-Type: multipart/form-data; boundary="), multi.Boundary), "\r\n"), "Content-Length: "), (object)multi.TotalBytes()), "\r\n"), "\r\n"));
				multi.Write(httpConn);
				httpConn.Flush();
				httpConn.ReceiveHeaders();
			}
			catch (Exception ex)
			{
				httpConn.exception = ex;
				// -1 fails the 303 check below, so the attempt counts as failed.
				httpConn.statusCode = -1;
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Exception during upload of ", fileName), ": "), (object)ex));
			}
			if (httpConn.statusCode != 303 || !httpConn.headers.ContainsKey("location"))
			{
				SimpleThreadPool.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Error uploading ", fileName), ", status: "), httpConn.Status(string.Empty, string.Empty, string.Empty)));
				continue;
			}
			httpConn.Close();
			return true;
		}
		httpConn.Close();
		return false;
	}

	/// <summary>
	/// For example, plateNames[0] = "Base" gives "Base.thing".
	/// </summary>
	protected override string PlateFileName(int i)
	{
		return RuntimeServices.op_Addition(plateNames[i], ".thing");
	}
}
