using System;
using UnityEngine;

/// <summary>
/// The log used by worker threads. Lines are written one at a time, and each is also handed to
/// the hook when one is set (the remote logger sets it while it uploads).
/// </summary>
public static class SimpleThreadPool
{
	private static object logLock = new object();
	private static Action<string> logHook;

	public static void Log(string s)
	{
		lock (logLock)
		{
			Debug.Log(s);
			if (logHook != null)
				logHook(s);
		}
	}

	/// <summary>
	/// null removes the hook.
	/// </summary>
	public static void SetLogHook(Action<string> hook)
	{
		lock (logLock)
		{
			logHook = hook;
		}
	}
}
