/*
 * Builds analytics events and sends them over HTTP to the Mixpanel track endpoint from a Unity
 * app. The static constructor fills the super properties and token, and on the first run recorded
 * in PlayerPrefs it queues a first-launch event. Each public Log method builds a property
 * dictionary and passes it to SendEvent. SendEvent adds the identity, token, time, any pending
 * duration and the super properties, serializes the result to JSON, Base64-encodes it and hands
 * the URL to a coroutine. Coroutines run on a persistent host object created on first use, and
 * they retry failed requests.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

public static class Mixpanel
{

    #region Constants and initialization.

    /// <summary>
    /// PlayerPrefs key that holds 1 once the first-launch event has been queued; a missing key or 0
    /// means it has not.
    /// </summary>
    private const string MIXPANEL_FIRST_LAUNCH_PREFS_KEY = "mixpanel_first_launch_logged";
    
    /// <summary>
    /// Number of retries after the first request, so one event is attempted at most three times
    /// (attempts 0, 1 and 2).
    /// </summary>
    private const int MAX_RETRY = 2;

    // Api Ref: https://mixpanel.com/docs/api-documentation/data-structures#http-od-properties
    private const string API_URL_FORMAT = "https://api.mixpanel.com/track/?data={0}&ip=1";       // Mixpanel IP resolution: https://mixpanel.com/docs/what-you-need-to-know-about-ip-address-geolocation-and-the-mixpanel-api

    /// <summary>
    /// Gate for sending. When false, SendEvent returns before building anything, so pending
    /// timed-event entries are also left in place.
    /// </summary>
    public static bool LoggingEnabled = true;
    /// <summary>
    /// Start times keyed by event name. TimeEvent writes them and the next SendEvent with the same
    /// name consumes them.
    /// </summary>
    private static readonly Dictionary<string, DateTime> _timedEvents = new Dictionary<string, DateTime>();
    private static string Token;
    /// <summary>
    /// Cached per-install identity. It stays empty until the first send, which loads it from
    /// PlayerPrefs or creates a GUID there.
    /// </summary>
    private static string DistinctID;
    /// <summary>
    /// Controls only the Debug.Log output of payloads and responses; LoggingEnabled is what
    /// controls sending.
    /// </summary>
    private static bool EnableLogging = false;
    /// <summary>
    /// Properties merged into every event. Their keys must not clash with the reserved keys or with
    /// per-call property names, because SendEvent adds them with Add.
    /// </summary>
    private static readonly Dictionary<string, object> SuperProperties = new Dictionary<string, object>();
    /// <summary>
    /// Component that runs the send coroutines, because a static class cannot start coroutines
    /// itself; it is created on the first send.
    /// </summary>
    private static MonoBehaviour _coroutineObject;

    /// <summary>
    /// Runs once before the first use of any Mixpanel member, including an assignment to
    /// LoggingEnabled, so the first-launch event is queued while LoggingEnabled still holds its
    /// initial true. Token and super properties are set first because LogFirstStartup sends
    /// straight away through SendEvent, which needs both.
    /// </summary>
    static Mixpanel()
    {
        SuperProperties.Add("Platform", Sharp.Utils.GetPlatformString());
        SuperProperties.Add("HTTP OS Version", SystemInfo.operatingSystem);
        SuperProperties.Add("HTTP App Version", "1.2");
        Token = "YOUR_MIXPANEL_TOKEN";


        // GetInt returns 0 when the key is missing, so a fresh install logs the first launch. The
        // flag is stored as soon as the request is queued, not when it succeeds, so a failed send
        // is not repeated on later launches.
        if (PlayerPrefs.GetInt(MIXPANEL_FIRST_LAUNCH_PREFS_KEY) == 0)
        {
            LogFirstStartup();
            PlayerPrefs.SetInt(MIXPANEL_FIRST_LAUNCH_PREFS_KEY, 1);
        }
    }
    #endregion

    #region public raw log functions

    /// <summary>
    /// Logs an event without properties.
    /// </summary>
    /// <param name="eventName"></param>
    private static void LogEvent(string eventName)
    {
        SendEvent(eventName, null);
    }

    /// <summary>
    /// Logs an event with properties.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="properties"></param>
    private static void LogEvent(string eventName, IEnumerable<KeyValuePair<string, object>> properties)
    {
        SendEvent(eventName, properties);
    }

    /// <summary>
    /// Records time at this moment when event happened. Next time the event is logged, timer will be checked on how much
    /// time has passed in seconds between this and that "time-stamp".
    /// Caution: This can't be once set stopped or reset, it simply sends seconds elapsed since recorded time.
    /// </summary>
    /// <param name="eventName"></param>
    private static void TimeEvent(string eventName)
    {
        // Uses the indexer rather than Add, so timing the same event again restarts its clock
        // instead of throwing.
        _timedEvents[eventName] = DateTime.UtcNow;
    }

    #endregion

    #region Sending infrastructure.

    /// <summary>
    /// Builds the properties in a fixed order: reserved keys, optional duration, super properties,
    /// then caller properties. Each is added with Add, so a duplicate key (for example a caller
    /// property named "token" or "Platform") throws ArgumentException and the event is not sent.
    /// </summary>
    private static void SendEvent(string eventName, IEnumerable<KeyValuePair<string, object>> properties)
    {
        if (!LoggingEnabled)
        {
            return;
        }

        // While Token is null or empty nothing is sent, and DistinctID is not created either.
        if (string.IsNullOrEmpty(Token))
        {
            Debug.LogError("Attempted to send an event without setting the Mixpanel.Token variable.");
            return;
        }

        // The ID is created once per install and persisted, so all events from one device share a
        // distinct_id across launches. The static cache avoids a PlayerPrefs read on every later
        // send.
        if (string.IsNullOrEmpty(DistinctID))
        {
            if (!PlayerPrefs.HasKey("mixpanel_distinct_id"))
                PlayerPrefs.SetString("mixpanel_distinct_id", Guid.NewGuid().ToString());

            DistinctID = PlayerPrefs.GetString("mixpanel_distinct_id");
        }
        
        var data = new Dictionary<string, object>
        {
            {"distinct_id", DistinctID},
            {"token", Token},
            {"time", Sharp.Utils.UnixTimeStampUTC()}
        };

        // Consumes a pending timer. For example, TimeEvent at 10:00:00 and this event at
        // 10:00:04.5 adds duration 4.5. The entry is then removed, so only the first send after
        // TimeEvent carries a duration.
        if (_timedEvents.ContainsKey(eventName))
        {
            var utcNow = DateTime.UtcNow;
            var ts = utcNow - _timedEvents[eventName];
            _timedEvents.Remove(eventName);
            data.Add("duration", ts.TotalSeconds);
        }

        // Float values are widened to double before serialization. Widening keeps the float's
        // exact binary value, so 0.1f is carried as about 0.100000001490116 rather than 0.1.
        foreach (var entry in SuperProperties)
            if (entry.Value is float)
            {
                var val = ((float) entry.Value);
                double valD = val;
                data.Add(entry.Key, valD);
            }
            else
            {
                data.Add(entry.Key, entry.Value);
            }

        // Caller properties are optional; null skips this loop and sends only the reserved keys,
        // the duration and the super properties.
        if (properties != null)
            foreach (var entry in properties)
                if (entry.Value is float)
                {
                    var val = ((float) entry.Value);
                    double valD = val;
                    data.Add(entry.Key, valD);
                }
                else
                {
                    data.Add(entry.Key, entry.Value);
                }

        // Envelope sent to the track endpoint: the event name plus the merged properties object.
        var payload = new Dictionary<string, object>
        {
            {"event", eventName},
            {"properties", data}
        };
        var jsonPayload = Json.Serialize(payload);
        if (EnableLogging)
            Debug.Log("Sending mixpanel event: " + jsonPayload);

        // Encode payload to base64
        string payloadJSON64Encoded = EncodeTo64(jsonPayload);
        // Base64 output can contain '+', '/' and '=', which have meaning in a query string, so it
        // is percent-escaped; for example a trailing "==" becomes "%3D%3D".
        var url = string.Format(API_URL_FORMAT, Uri.EscapeDataString(payloadJSON64Encoded));
        StartCoroutine(SendEventCoroutine(url));
    }

    /// <summary>
    /// Converts to UTF-8 first so non-ASCII property values survive; for example "é" becomes two
    /// bytes before Base64 encoding.
    /// </summary>
    private static string EncodeTo64(string toEncode)
    {
        byte[] toEncodeAsBytes = Encoding.UTF8.GetBytes(toEncode);
        string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
        return returnValue;
    }
    
    private static void StartCoroutine(IEnumerator coroutine)
    {
        // Unity's == null is also true for a destroyed object, so the host is rebuilt if it was
        // destroyed. DontDestroyOnLoad keeps the host and its running requests alive across scene
        // loads.
        if (_coroutineObject == null)
        {
            var go = new GameObject("Mixpanel Coroutines");
            GameObject.DontDestroyOnLoad(go);
            _coroutineObject = go.AddComponent<CoroutineHost>();
        }

        _coroutineObject.StartCoroutine(coroutine);
    }

    /// <summary>
    /// Concrete component used only to host the send coroutines.
    /// </summary>
    private class CoroutineHost : MonoBehaviour
    {
    }

    /// <summary>
    /// Sends one GET request. On failure it starts a new coroutine with the same URL and attempt
    /// increased by one, so a retried event keeps its original time value.
    /// </summary>
    private static IEnumerator SendEventCoroutine(string url, int attempt = 0)
    {
        var www = new WWW(url);
        yield return www;

        // A transport error and a trimmed response body of "0" both count as failure; any other
        // body counts as success.
        bool error = false;
        if (www.error != null)
        {
            Debug.LogWarning("Error sending mixpanel event: " + www.error);
            error = true;
            
        }
        else if (www.text.Trim() == "0")
        {
            Debug.LogWarning("Error on mixpanel processing event: " + www.text);
            error = true;
        }
        else if (EnableLogging)
            Debug.Log("Mixpanel processed event: " + www.text);

        // Retry
        if (error && attempt < MAX_RETRY)
        {
            // Trace with MAX_RETRY 2: attempt 0 fails and starts attempt 1, which fails and starts
            // attempt 2. When that one fails, attempt equals MAX_RETRY and the error is logged
            // instead.
            StartCoroutine(SendEventCoroutine(url, attempt + 1));
        }
        else if (error && attempt >= MAX_RETRY)
        {
            Debug.LogError("Giving up sending event to Mixpanel: " + www.text);
        }
    }

    #endregion Sending infrastructure.

    #region Game Logic Mixpanel references

    #region PFV

    #region User
    /// <summary>
    /// Calls SendEvent directly, like the other property-based loggers; LogEvent is a thin wrapper
    /// with the same effect.
    /// </summary>
    public static void LogBlueprintCompleted(string name) {
        var dic = new Dictionary<string, object> {
            {"name", name}
        };
        SendEvent("blueprint completed", dic);
    }
    #endregion User

    #region Launch Events
    /// <summary>
    /// First time the app has been started, this event will be triggered once at the very beginning of application launch.
    /// </summary>
    public static void LogFirstStartup()
    {
        LogEvent("first app launch");
        Debug.Log("Mixpanel: Logged first app launch");
    }

    /// <summary>
    /// Sent on every call, unlike LogFirstStartup, which the static constructor guards with the
    /// PlayerPrefs flag.
    /// </summary>
    public static void LogStartup()
    {
        LogEvent("app launch");
    }
    #endregion Launch Events

    public static void LogAppClosedOrBackground()
    {
        LogEvent("app closed");
    }
    
    /// <summary>
    /// This event will be triggered only once,
    /// when user is presented with the alert for choosing whether or not
    /// use of anonymous data collection is wanted.
    /// </summary>
    public static void LogAnalyticsAlertShown()
    {
        LogEvent("analytics alert");
    }

    /// <summary>
    /// This event will be triggered only once after Analytics Alert was shown,
    /// when user may choose between original text based user data collection agreement,
    /// or contextual version based from personalised 3DPFV experience collection agreement.
    /// </summary>
    public static void LogAnalyticsAlertClicks(string option)
    {
        var dic = new Dictionary<string, object> {
            {"click option", option},
        };
        SendEvent("alert clicks", dic);
    }

    /// <summary>
    /// This event is called when analytics collection status is switched either from by alert or settings
    /// </summary>
    public static void LogAnalyticsCollectionSwitched(string option)
    {
        var dic = new Dictionary<string, object> {
            {"status", option},
        };
        SendEvent("data collection switch", dic);
    }

    public static void LogDeleteConfirmed()
    {
        LogEvent("delete confirmed");
    }

    public static void LogDuplicateConfirmed()
    {
        LogEvent("duplicate confirmed");
    }

    public static void LogHomeScreenClick(string option)
    {
        var dic = new Dictionary<string, object> {
            {"click option", option},
        };
        SendEvent("home screen clicks", dic);
    }

    /// <summary>
    /// Uses the same event name as the one-argument overload and adds "blueprint name", so both are
    /// grouped under "home screen clicks".
    /// </summary>
    public static void LogHomeScreenClick(string option, string blueprintName)
    {
        var dic = new Dictionary<string, object> {
            {"click option", option},
            {"blueprint name", blueprintName},
        };
        SendEvent("home screen clicks", dic);
    }

    public static void LogBlueprintClick(string blueprintName)
    {
        var dic = new Dictionary<string, object> {
            {"blueprint name", blueprintName},
        };
        SendEvent("blueprint clicks", dic);
    }

    #region Screenshots
    public static void LogScreenshotTaken()
    {
        LogEvent("screenshot taken");
    }

    public static void LogScreenshotSaved()
    {
        LogEvent("screenshot saved");
    }

    public static void LogScreenshotShareAttempt(string target)
    {
        var dict = new Dictionary<string, object>() { { "target", target } };
        LogEvent("screenshot share attempt", dict);
    }

    public static void LogScreenshotShared(string target, bool success)
    {
        var dict = new Dictionary<string, object> { {"target", target}, { "success", success }, };
        LogEvent("screenshot shared", dict);
    }
    #endregion Screenshots

    public static void LogPartTrashed()
    {
        LogEvent("part trashed");
    }

    /// <summary>
    /// Starts from defaults and overwrites them. For example, failed true and fromBlueprint true
    /// give drop status "failed" and type "blueprint", while load origin stays "scratch".
    /// </summary>
    public static void LogPartAddedFromScratch(string partID, bool failed, bool fromBlueprint)
    {
        var dict = new Dictionary<string, object>
                       {
                           { "load origin", "scratch"},
                           { "part id", partID},
                           { "drop status", "success"},
                           { "type", "regular"}
                       };
        if (failed)
            dict["drop status"] = "failed";
        if (fromBlueprint)
            dict["type"] = "blueprint";
        
        SendEvent("part added", dict);
    }

    /// <summary>
    /// Unlike LogPartAddedFromScratch, load origin and type are fixed to "blueprint" and the kit
    /// name is included.
    /// </summary>
    public static void LogPartAddedFromBlueprint(string blueprint, string partID, bool failed)
    {
        var dict = new Dictionary<string, object>
                       {
                           { "load origin", "blueprint"},
                           { "part id", partID},
                           { "drop status", "success"},
                           { "type", "blueprint"},
                           { "kit name", blueprint}
                       };
        if (failed)
            dict["drop status"] = "failed";
        
        SendEvent("part added", dict);
    }

    #region Printing

    /// <summary>
    /// ToLower normalizes the option. A null printer throws NullReferenceException before anything
    /// is sent, as in every logger here that lowercases its arguments.
    /// </summary>
    public static void LogPrinterMenuClicks(string printer)
    {

        var dict = new Dictionary<string, object>
                       {
                           {"click option", printer.ToLower()}
                       };
        SendEvent("printer menu clicks", dict);
    }

    /// <summary>
    /// Sends log analytics for printer types (for example for "sheets"). Calls are made for dispatcher
    /// </summary>
    /// <param name="maker">For example: "JSP Steel"</param>
    /// <param name="printerType">For example: "sheets"</param>
    public static void LogPrinterTypeSelected(string maker, string printerType)
    {
        var dict = new Dictionary<string, object> { { "click option", printerType.ToLower() } };
        // The event name itself is built from the maker, so each maker gets its own event; maker
        // "Maker X" gives "maker x menu clicks".
        SendEvent(maker.ToLower() + " menu clicks", dict);
    }

    public static void LogOutputTypeSelected(string what)
    {
        var dict = new Dictionary<string, object> { { "click option", what.ToLower() } };
        SendEvent("output menu clicks", dict);
    }

    public static void LogAuthenticationSuccessful(string provider)
    {
        var dic = new Dictionary<string, object>
                       {
                           {"provider", provider.ToLower()}
                       };
        SendEvent("authentication successful", dic);
    }

    public static void LogEnvironmentActive()
    {
        var dic = new Dictionary<string, object>
                       {
                           {"status", "environment"}
                       };
        SendEvent("environment applied", dic);
    }

    /// <summary>
    /// Reports the reset under the same event as LogEnvironmentActive; the two are told apart only
    /// by status "grid" versus "environment".
    /// </summary>
    public static void LogEnvironmentReset()
    {
        var dic = new Dictionary<string, object>
                       {
                           {"status", "grid"}
                       };
        SendEvent("environment applied", dic);
    }

    public static void LogEnvironmentModified(string environment, string name)
    {
        var dic = new Dictionary<string, object>
                       {
                           {"status", "environment"},
                           {"environment type", environment },
                           {"environment name", name },
                       };
        SendEvent("environment applied", dic);
    }

    /// <summary>
    /// Fuller overload of the upload attempt. Plate and part counts are sent as integers, while
    /// weight, time and size pass through as the caller's strings without lowercasing.
    /// </summary>
    public static void LogUploadStarted(bool colors, string maker, string model, string output, int amountPlates, int amountParts, string weight, string time, string size)
    {
        var dic = new Dictionary<string, object>
                       {
                           {"sort by color", "off"},
                           {"printer", maker.ToLower()},
                           {"model", model.ToLower()},
                           {"output", output.ToLower()},
                           {"plates", amountPlates},
                           {"parts", amountParts},
                           {"estimated weight", weight},
                           {"estimated time", time},
                           {"size", size},
                       };
        // The colors flag becomes the string "on" or "off", not a boolean.
        if (colors)
            dic["sort by color"] = "on";
        SendEvent("upload attempt", dic);
    }

    public static void LogUploadStarted(bool colors, string maker, string model, string output, int amount)
    {
        var dic = new Dictionary<string, object>
                       {
                           {"sort by color", "off"},
                           {"printer", maker.ToLower()},
                           {"model", model.ToLower()},
                           {"output", output.ToLower()},
                           {"amount", amount},
                       };
        if (colors)
            dic["sort by color"] = "on";
        SendEvent("upload attempt", dic);
    }

    /// <summary>
    /// Carries the same properties as the five-argument LogUploadStarted, so an attempt and its
    /// completion can be matched on printer, model, output and amount.
    /// </summary>
    public static void LogUploadCompleted(bool colors, string maker, string model, string output, int amount)
    {
        var dic = new Dictionary<string, object>
                       {
                           {"sort by color", "off"},
                           {"printer", maker.ToLower()},
                           {"model", model.ToLower()},
                           {"output", output.ToLower()},
                           {"amount", amount},
                       };
        if (colors)
            dic["sort by color"] = "on";
        SendEvent("upload completed", dic);
    }

    public static void LogUploadCanceled()
    {
        LogEvent("upload cancel");
    }

    public static void LogEnterPrintView()
    {
        LogEvent("enter print view");
    }

    #endregion Printing

    #region Textures

    public static void LogTexturesErased(string name)
    {
        // Lowercasing makes "Wood" and "wood" report the same texture name; a null name throws
        // before anything is sent.
        var dic = new Dictionary<string, object> {
            {"texture name", name.ToLower()}
        };

        SendEvent("textures erased", dic);
    }

    /// <summary>
    /// All four overloads end in the string-name overload. An index is sent as its decimal text, so
    /// 3 becomes "3", and detail mode defaults to false.
    /// </summary>
    public static void LogTexturesApplied(string type, int index)
    {
        LogTexturesApplied(type, index.ToString(), false);
    }
    
    public static void LogTexturesApplied(string type, string name)
    {
        LogTexturesApplied(type, name, false);
    }

    public static void LogTexturesApplied(string type, int index, bool detailMode)
    {
        LogTexturesApplied(type, index.ToString(), detailMode);
    }

    public static void LogTexturesApplied(string type, string name, bool detailMode)
    {
        // detailMode.ToString gives "True" or "False" with a capital letter, unlike
        // RemotePrintToggled, which sends lowercase "true" or "false".
        var dic = new Dictionary<string, object> {
            {"texture name", name.ToLower()},
            {"texture type", type.ToLower()},
            {"detail mode", detailMode.ToString()}
        };

        SendEvent("textures applied", dic);
    }
    #endregion Textures

    public static void LogAgeGatePresented()
    {
        LogEvent("age gate presented");
    }

    public static void LogAgeGateConfirmed()
    {
        LogEvent("age gate confirmed");
    }

    public static void LogAHelpPageInteraction(string button)
    {
        var dic = new Dictionary<string, object> {
            {"click option", button},
        };
        SendEvent("help clicks", dic);
    }
    
    public static void LogContextWheelOpen()
    {
        LogEvent("context menu opened");
    }
    
    /// <summary>
    /// The entry is passed as given, without lowercasing.
    /// </summary>
    public static void LogContextMenuClick(string entry)
    {
        var properties = new Dictionary<string, object> {
            {"entry", entry}
        };
        LogEvent("context menu entry clicked", properties);
    }
    
    public static void LogOpenPrintSettings()
    {
        LogEvent("opened print settings");
    }
    
    public static void LogClosePrintSettings()
    {
        LogEvent("closed print settings");
    }
    
    /// <summary>
    /// The key here is "partID", not the "part id" used by the part-added events.
    /// </summary>
    public static void LogEnterDetailMode(string partID)
    {
        var properties = new Dictionary<string, object> {
            {"partID", partID}
        };
        LogEvent("detail mode entered", properties);
    }

    public static void LogRotationGizmoUsed()
    {
        LogEvent("rotation gizmo used");
    }
    #endregion PFV

    #region Remote Printing

    /// <summary>
    /// Remote printing events. The methods call the outer class's private LogEvent, which nested
    /// types are allowed to reach.
    /// </summary>
    public static class RemotePrinting
    {
        #region constants
        public static class Provider
        {
            /// <summary>
            /// Provider value callers can pass as the provider argument; it is sent unchanged.
            /// </summary>
            public const string HUBS3D = "3dhubs";
        }
        #endregion

        #region public
        /// <summary>
        /// The boolean is sent as the text "true" or "false".
        /// </summary>
        public static void RemotePrintToggled(bool enabled)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"enabled", enabled ? "true" : "false"}
                      };
            LogEvent("remote printing toggled", dic);
        }

        /// <summary>
        /// The state is mapped to the text "open" or "closed".
        /// </summary>
        public static void ColorWheelTriggered(bool state)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"state", state ? "open" : "closed"}
                      };
            LogEvent("remote printing color wheel triggered", dic);
        }
        
        public static void UploadDialogConfirmed(string provider, int amount)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"amount", amount},
                          {"provider", provider}
                      };
            LogEvent("remote printing upload dialog confirmed", dic);
        }
        
        public static void LogRemotePrintUploadStarted(string provider, int amount, string size, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                              { "amount", amount },
                              { "provider", provider },
                              { "size", size },
                              { "price", price }
                      };
            LogEvent("remote printing upload started", dic);
        }
        
        /// <summary>
        /// The amount and failed counts are sent as separate integers.
        /// </summary>
        public static void LogRemotePrintUploadComplete(string provider, int amount, int failed)
        {
            var dic = new Dictionary<string, object>
                      {
                              { "amount", amount },
                              { "failed", failed },
                              { "provider", provider }
                      };
            LogEvent("remote printing upload completed", dic);
        }
        
        public static void LogLocalPrintHelpShown()
        {
            LogEvent("local printing help shown");
        }

        public static void LogRemotePrintHelpShown()
        {
            LogEvent("remote printing help shown");
        }

        /// <summary>
        /// Removes one trailing " (Instance)", the suffix Unity adds to the names of instantiated
        /// objects and materials. "Red (Instance)" becomes "Red", while "Red (Instance) (Instance)"
        /// keeps one suffix. A null orig or color throws NullReferenceException.
        /// </summary>
        public static void LogColorApplied(string orig, string color)
        {
            if (orig.EndsWith(" (Instance)"))
            {
                // Cuts exactly the suffix's 11 characters from the end, leaving the rest of the
                // name untouched.
                orig = orig.Substring(0, orig.Length - " (Instance)".Length);
            }
            if (color.EndsWith(" (Instance)"))
            {
                color = color.Substring(0, color.Length - " (Instance)".Length);
            }
            var dic = new Dictionary<string, object>
                      {
                              { "original", orig },
                              { "color", color }
                      };
            LogEvent("remote printing color applied", dic);
        }

        #endregion public
    }
    #endregion 

    #region IAP
    // Example for IAP assets:
    // IapPaneOpened("fossiles", "purchase", "0.59")
    // where "0.59" is the price
    public static class IAP
    {
        /// <summary>
        /// The price is sent as the caller's string and is not parsed into a number.
        /// </summary>
        public static void IapPaneOpened(string kitId, string mode, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                          {"mode", mode},
                      {"price", price},
                          
                      };
            LogEvent("iap pane opened", dic);
        }

        public static void IapPaneClosed()
        {
            LogEvent("iap pane closed");
        }
        
        /// <summary>
        /// The purchase methods share the kitID and price keys and differ only in event name, so a
        /// started purchase can be matched to its outcome by kit and price.
        /// </summary>
        public static void PurchaseStarted(string kitId, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      {"price", price},
                      };
            LogEvent("iap purchase started", dic);
        }
        
        public static void PurchaseSucceeded(string kitId, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      {"price", price},
                      };
            LogEvent("iap purchase succeeded", dic);
        }
        
        public static void PurchaseCanceled(string kitId, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      {"price", price},
                      };
            LogEvent("iap purchase canceled", dic);
        }
        
        public static void PurchaseError(string kitId, string price)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      {"price", price},
                      };
            LogEvent("iap purchase generic error", dic);
        }
        
        /// <summary>
        /// Restore events carry only kitID, with no price.
        /// </summary>
        public static void RestoreStarted(string kitId)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      };
            LogEvent("iap restore started", dic);
        }
        
        public static void RestoreCanceled(string kitId)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      };
            LogEvent("iap restore canceled", dic);
        }
        
        public static void RestoreSucceeded(string kitId)
        {
            var dic = new Dictionary<string, object>
                      {
                          {"kitID", kitId},
                      };
            LogEvent("iap restore succeeded", dic);
        }
    }
    #endregion
    #endregion Game Logic Mixpanel references
}
