using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;

/// <summary>
/// Takes the URLs the system hands the app (sign-in redirects to the app's own URL) and calls the
/// handler registered for the URL's prefix with the URL's parameters, e.g.
/// "myapp://dropbox#access_token=abc&amp;uid=1" gives "access_token=abc&amp;uid=1".
/// </summary>
[Serializable]
public class URLInvoker : MonoBehaviour
{
	/// <summary>
	/// URL prefix to handler; filled by the settings pane before Start.
	/// </summary>
	public IDictionary<string, ICallable> dispatch = new Dictionary<string, ICallable>();

	/// <summary>
	/// For the system's web authentication broker, which answers "SUCCESS:" + URL or an
	/// error; no broker runs on this platform, so the callback is not kept.
	/// </summary>
	public virtual void SetAuthBrokerCallback(ICallable callback)
	{
	}

	public virtual void Start()
	{
		foreach (string prefix in dispatch.Keys)
			Application.RegisterUrlHandler(prefix, HandleURL);
	}

	/// <summary>
	/// The longest matching prefix wins. The parameters are the query and fragment together, '#'
	/// read as '&amp;'.
	/// </summary>
	public virtual void HandleURL(string url)
	{
		if (this == null) return;
		string match = null;
		foreach (string prefix in dispatch.Keys)
		{
			if (url.StartsWith(prefix, StringComparison.Ordinal) && (match == null || prefix.Length > match.Length))
				match = prefix;
		}
		if (match == null)
		{
			Debug.Log("No handler for URL " + url);
			return;
		}
		string parameters = string.Empty;
		int start = url.IndexOfAny(new char[] { '?', '#' }, match.Length);
		if (start != -1)
			parameters = url.Substring(start + 1).Replace('#', '&');
		dispatch[match].Call(new object[] { parameters });
	}
}
