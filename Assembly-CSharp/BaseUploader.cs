using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Plate uploads to a file service. The geometer thread zips plate N+1 (CreateGeometry) while
/// plate N is sent with UploadFile; subclasses supply the service's UploadFile and may add steps
/// around SendBuildPlates. Status and messages go to http, which the realizer shows.
/// </summary>
[Serializable]
public class BaseUploader : Uploader
{
	protected Http http;
	protected string creationName;
	protected List<ArchiveEntry[]> plates;
	protected string[] plateNames;
	protected float partSize;
	protected string token;
	protected string libName;

	/// <summary>
	/// One manifest per plate; added to the plate's zip as manifest.json when includeManifest.
	/// </summary>
	protected List<byte[]> manifests;
	protected bool includeManifest;

	protected SimplePool fileAdder;
	protected SimplePool geometer;

	/// <summary>
	/// Set by Cancel; every wait in an upload also waits on it.
	/// </summary>
	protected ManualResetEvent cancel;

	/// <summary>
	/// Set by CreateGeometry once geomData holds the next plate's zip.
	/// </summary>
	protected ManualResetEvent geomReady;
	protected byte[] geomData;

	public BaseUploader(Http http, string creationName, List<ArchiveEntry[]> plates, string[] plateNames, float partSize, string token, string libName)
	{
		this.http = http;
		this.creationName = creationName;
		this.plates = plates;
		this.plateNames = plateNames;
		this.partSize = partSize;
		this.token = token;
		this.libName = libName;
		cancel = new ManualResetEvent(false);
		geomReady = new ManualResetEvent(false);
		fileAdder = new SimplePool(1);
		geometer = new SimplePool(1);
	}

	public override bool IsCanceling()
	{
		return cancel.WaitOne(0);
	}

	public override void Cancel()
	{
		cancel.Set();
		if (http != null)
			http.cancel = true;
		fileAdder.CancelTasks();
		geometer.CancelTasks();
		geomReady.Reset();
		geomData = null;
	}

	public override void Close()
	{
		fileAdder.StopThreads(false);
		geometer.StopThreads(false);
	}

	/// <summary>
	/// Uploads the plates in order, each as PlateFileName(i). A terminal error stops the upload;
	/// any other failed plate is skipped.
	/// </summary>
	public override void SendBuildPlates()
	{
		int count = plates.Count;
		int totalBytes = 0;
		int failed = 0;
		int plateIndex = 0;
		geometer.Start(null);
		if (count > 0)
			geometer.EnqueueTask(0, CreateGeometry);
		for (plateIndex = 0; plateIndex < count && !IsCanceling(); plateIndex++)
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PREPPROGRESS"), plateIndex + 1, count);
			if (WaitHandle.WaitAny(new ManualResetEvent[] { geomReady, cancel }) == 1)
				break;
			geomReady.Reset();
			byte[] data = geomData;
			geomData = null;
			if (plateIndex < count - 1)
				geometer.EnqueueTask(plateIndex + 1, CreateGeometry);
			int plateNum = plateIndex + 1;
			http.requestBytesGoal = data.Length;
			bool ok = UploadFile(http, data, PlateFileName(plateIndex), delegate(int attempt)
			{
				if (IsTerminalError())
					return false;
				if (attempt == 0)
					http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEPROGRESS"), plateNum, count) + " (" + NetUtils.FormatBytes(data.Length) + ")";
				else
					http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEFAIL"), plateNum, http.Status(" (", ")", string.Empty));
				return true;
			});
			http.requestBytesGoal = -1;
			if (ok)
			{
				totalBytes += data.Length;
				continue;
			}
			failed++;
			if (IsCanceling() || IsTerminalError())
				break;
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLATEFAIL"), plateNum, http.Status(" (", ")", string.Empty));
		}
		if (IsCanceling())
		{
			http.statusCode = 499;
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELLED"), string.Empty);
		}
		else if (failed == 0)
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_DONE_NAME"), creationName, libName, NetUtils.FormatBytes(totalBytes));
		if (failed > 0 || plateIndex < count)
			SimpleThreadPool.Log("Partial upload, " + (plateIndex - failed) + "/" + count);
	}

	/// <summary>
	/// Runs on the geometer: zips plate plateIndex (an int) into geomData and sets geomReady. On a
	/// cancel nothing is handed over; a failure cancels the upload, since its plate can't be built.
	/// </summary>
	protected void CreateGeometry(object plateIndex)
	{
		int i = (int)plateIndex;
		try
		{
			Dictionary<string, byte[]> extraFiles = null;
			if (includeManifest && manifests != null && i < manifests.Count)
			{
				extraFiles = new Dictionary<string, byte[]>();
				extraFiles["manifest.json"] = manifests[i];
			}
			byte[] data = new ArchiveStreamer(plates[i], extraFiles).GetArchive();
			if (data == null || IsCanceling())
				return;
			geomData = data;
			geomReady.Set();
		}
		catch (Exception e)
		{
			SimpleThreadPool.Log("Exception building plate " + i + ": " + e);
			cancel.Set();
		}
	}

	/// <summary>
	/// What the service shows for the creation; plain text with no quotes.
	/// </summary>
	protected string GetDescription()
	{
		return creationName + ", made with the " + SettingsPane.APPNAME + " App (" + SettingsPane.APPURL + "), printed at " + Math.Round(partSize * 100) + "% size.";
	}

	protected virtual string PlateFileName(int i)
	{
		return plateNames[i] + ".zip";
	}

	/// <summary>
	/// Sends one file; retryFunc runs before each attempt and may stop the retries. The base has no
	/// service, so it sends nothing.
	/// </summary>
	protected virtual bool UploadFile(Http httpConn, byte[] data, string fileName, Func<int, bool> retryFunc)
	{
		SimpleThreadPool.Log("No service to upload " + fileName + " to");
		return false;
	}

	/// <summary>
	/// A 4xx status ends the upload with a message; resending would get the same answer.
	/// </summary>
	protected virtual bool IsTerminalError()
	{
		if (http.statusCode >= 400 && http.statusCode <= 499)
		{
			http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FAIL_STATUS"), libName, http.Status(" (", ")", string.Empty));
			return true;
		}
		return false;
	}
}
