using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// RemoteLogger: This class manages the system for uploading device logs to S3
/// </summary>
public class RemoteLogger {
	// AWS S3 settings
	public string bucket = "console.modio3d.com"; //type:full   //define:remoteLogging
	public string clientID = "DebugLogConsoleClient"; //type:full   //define:remoteLogging
	public int logPeriod = 5000; //define:remoteLogging

	/// <summary>
	/// uploading is both the worker's run flag and the gate that lets LogHook queue lines.
	/// </summary>
	private bool uploading;
	private bool sending;
	private Mutex logsLock = new Mutex();
	private Queue<string> logs;
	private bool logsPending;
	private string session;
	private int numSent;
	private Thread worker = null;

	/// <summary>
	/// Start this instance.
	/// </summary>
	public bool Start() {
		//define:remoteLogging
		if (!uploading) {
			Debug.Log("Starting log upload thread ...");

			try {
				uploading = true;
				logs = new Queue<string>();

				// The hook is installed before the worker starts, so lines logged in between are
				// queued.
				SimpleThreadPool.SetLogHook(LogHook);

				DateTime n = DateTime.Now;
				// Session name format is MMDD_HHMM_SS, with every field two digits.
				session = n.Month.ToString("D2") + n.Day.ToString("D2") +
					"_" + n.Hour.ToString("D2") + n.Minute.ToString("D2") +
					"_" + n.Second.ToString("D2");

				numSent = 0;

				worker = new Thread(UploadThread);
				worker.Start();
			} catch (Exception e) {
				Debug.Log("Unable to connect to S3: " + e);
				uploading = false;
				return false;
			}
		}
		return true;
		//enddefinition:remoteLogging
	}

	/// <summary>
	/// Stop this instance.
	/// </summary>
	public void Stop() {
		//define:remoteLogging
		if (uploading) {
			SimpleThreadPool.SetLogHook(null);
			uploading = false;
			// Join can wait up to logPeriod plus one upload, since the worker only checks the flag
			// after sleeping.
			worker.Join();
			worker = null;
			Debug.Log("Log uploading stopped");
		}
		//enddefinition:remoteLogging
	}

	//define:remoteLogging
	private void LogHook(string s) {
		if (uploading && !sending) {
			logsLock.WaitOne();
			logs.Enqueue(s);
			logsLock.ReleaseMutex();

			logsPending = true;
		}
	}

	/// <summary>
	/// Uploads the thread. always go back to the start of the while(uploading) loop and then attempt to upload new logs.
	/// </summary>
	/// <param name="param">Parameter.</param>
	private void UploadThread(System.Object param) {
		SimpleThreadPool.Log("Log uploader thread starting for session: " + session);

		int lastLogCount = 0;

		while (uploading) {
			Thread.Sleep(logPeriod);

			//if there are logs to send, wait until they stop arriving (or pile up) and then send them
			if (logsPending) {
				// A batch is sent once the count stays unchanged for one logPeriod or reaches 50.
				// A steady trickle therefore waits for 50 entries.
				bool sameCount = (lastLogCount == logs.Count);

				lastLogCount = logs.Count;

				if (!sameCount && logs.Count < 50)
					continue;

				lastLogCount = 0;

				StringBuilder sb = new StringBuilder();

				//get all the logs in a string that gets sent
				logsLock.WaitOne();
				while (logs.Count > 0)
					sb.Append(logs.Dequeue() + "\r\n--------------\r\n");
				logsPending = false;
				logsLock.ReleaseMutex();

				//encode the log data
				byte[] content = Encoding.UTF8.GetBytes(sb.ToString());

				//increment the number of times we've uploaded for this "session"
				numSent++;
				// The upload key is the session plus a three-digit counter, e.g. "_007" for the
				// seventh batch of this session.
				string tmpSession = session + "_" + numSent.ToString("D3");

				//Disable logging while the upload is going on
				sending = true;

				//Create the request
				Https h = null;
				try {
					h = new Https("s3.amazonaws.com", 443, 10000);
					h.Request(
						"PUT /console.modio3d.com/" + tmpSession + " HTTP/1.1" +
						"\r\n" +
						"Host: s3.amazonaws.com" +
						"\r\n" +
						"Connection: close" +
						"\r\n" +
						"Content-Length: " + content.Length +
						"\r\n" +
						"Content-Type: text/plain" +
						"\r\n" +
						"User-Agent: " + clientID +
						"\r\n" +
						"x-amz-acl: public-read" +
						"\r\n" +
						"\r\n", content, -1, 128000);
				} catch (Exception) {
				}

				if (h != null)
					h.Close();
				sending = false;

			}
		}
		SimpleThreadPool.Log("Log uploader thread ending");
	}
	//enddefinition:remoteLogging
}
