/*
 * Stores, edits and persists the settings used when sending a model to a printer: the printer
 * maker and model, the build volume and its display units, the chosen output service, and the
 * sign-in credentials for each service. Awake loads the bundled printer catalogue, then the saved
 * JSON settings file, and registers handlers for sign-in redirects. Start indexes the pane's named
 * GUITexture and GUIText children, builds the text styles and loads the settings again now that
 * those children are known. OnGUI redraws the whole form every frame from the shared field state,
 * and Update reacts to the pane opening or closing and runs deferred saves and web-view hides.
 * Sign-in handlers fill in tokens and AuthHttp and then set AuthReqDone, and the next
 * OnGUIFileService pass turns that result into a message and a save.
 */
using Boo.Lang.Runtime;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine.UI;
using UnityEngine;

[Serializable]
public class SettingsPane : SlidePane, ISettingsPane
{
    /// <summary>
    /// Set to this in Awake and returned by Instance(), so it is null for any caller that runs
    /// before Awake.
    /// </summary>
    private ISettingsPane _instance;
    public string[] makerNames;
    /// <summary>
    /// Maps each maker name to its printer entries from PrinterTypes.json. LoadPrinters adds a
    /// "name" key to each entry, and PrinterMakerChanged reads its "size" list and "timeFactor"
    /// value.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>[]> makerPrinters;
    /// <summary>
    /// printerNames, printerSizes and printerTimeFactors are parallel arrays that
    /// PrinterMakerChanged rebuilds for the selected maker. They are empty for the OTHER_PRINTER
    /// entry, and that empty state is what switches OnGUI to manual size entry.
    /// </summary>
    private string[] printerNames;
    private Vector3[] printerSizes;
    private float[] printerTimeFactors;
    private GUIStyle disabledStyle;
    private GUIStyle errorStyle;
    private GUIStyle errorMsgStyle;
    private Dictionary<string, GUITexture> fields;
    private Dictionary<string, GUIText> texts;
    /// <summary>
    /// Text shown in the width, depth and height boxes, in display units. The matching
    /// fieldSizeFloats slot holds the parsed value; NaN marks an invalid entry, and TryParseSize
    /// then leaves fieldSize unchanged.
    /// </summary>
    private string[] fieldSizeStr;
    private float[] fieldSizeFloats;
    private string fieldPortStr;
    /// <summary>
    /// Text drawn under the connect button or the port field; messageStyle picks normal or red
    /// colouring for it.
    /// </summary>
    private string message;
    private GUIStyle messageStyle;
    /// <summary>
    /// A pool with one worker. DeliverOAuthCallback queues oauthTask here, so the token exchanges
    /// of the sign-in handlers run off the GUI loop when they arrive through that path.
    /// </summary>
    private SimplePool netThread;
    /// <summary>
    /// Non-null while a sign-in exchange is running or its result has not yet been shown. The
    /// handler sets AuthReqDone once it finishes, and OnGUIFileService then reads userMsg and
    /// exception, resets AuthHttp and sets it back to null.
    /// </summary>
    private Http AuthHttp;
    private bool AuthReqDone;
    /// <summary>
    /// Set only by ShowWebView for the inline Google Drive view and cleared by DoHideWebView. While
    /// it is true, Touch keeps every touch and closes the view on touches outside webViewRect.
    /// </summary>
    private bool webViewVisible;
    private bool webBrokerVisible;
    private Rect webViewRect;
    /// <summary>
    /// HideWebView only sets this flag, and Update makes the actual close call. The plugin call
    /// therefore comes from Update even when the request comes from a handler running on netThread.
    /// </summary>
    private bool pleaseHideWebView;
    /// <summary>
    /// CheckNetworkAndAge refreshes haveNetwork at most once a second while the pane is open. A
    /// false value disables the connect button and replaces its label.
    /// </summary>
    private float timeLastNetCheck;
    private bool haveNetwork;
    /// <summary>
    /// Holds the last age-check result, so that crossing the thirteen-year boundary while the pane
    /// is open refreshes the connect text.
    /// </summary>
    private bool wasOverThirteen;
    private string makerbotUsername;
    private string makerbotFullname;
    /// <summary>
    /// Stored tokens hold the value returned by NetUtils.Muddle(..., true). They are passed through
    /// NetUtils.Muddle(..., false) before being put into a request header.
    /// </summary>
    private string makerbotToken;
    private string newMakerbotToken;
    private string newMakerbotFullname;
    private string dropboxToken;
    private string dropboxUsername;
    private string googleRefreshToken;
    private string googleToken;
    private string googleUsername;
    private OAuthServer oauthServer;
    private string autodeskSparkToken;
    private string autodeskSparkRefreshToken;
    private string autodeskSparkUsername;
    private string autodesk123DSession;
    private string autodesk123DUsername;
    private string localFilePath;
    private bool showingFolderSelection;
    /// <summary>
    /// Exists only while fieldPort equals LOG_MAGICPORT; CheckLogMagicPort creates and stops it.
    /// </summary>
    private RemoteLogger remoteLogger;
    /// <summary>
    /// Build volume in centimetres. TryParseSize multiplies inch entries by 2.54 before storing
    /// them, and OnGUI copies catalogue sizes here directly.
    /// </summary>
    public Vector3 fieldSize;
    /// <summary>
    /// Menu state for maker, printer and output. Each selected value indexes makerNames,
    /// printerNames or OUTPUT_KEYS and OUTPUT_DESCS, in that order.
    /// </summary>
    public SettingsPane.DropState fieldMaker;
    public SettingsPane.DropState fieldPrinter;
    public SettingsPane.DropState fieldOutput;
    /// <summary>
    /// OnGUILocalWeb keeps this within 1..65535 and falls back to DEFAULT_PORT otherwise. A value
    /// read by LoadSettings is not range-checked.
    /// </summary>
    public int fieldPort;
    public GUIStyle paneStyle;
    public GUIStyle listStyle;
    public GUIStyle msgStyle;
    /// <summary>
    /// 0 means centimetres and 1 means inches. The value also indexes MIN_SIZE and MAX_SIZE.
    /// </summary>
    public int units;
    public URLInvoker urlInvoker;
    public Text urlTextField;
    public Text licenseTextField;
    public GameObject licensePanel;
    /// <summary>
    /// Its input is switched off while this pane is open and back on when it closes; see
    /// EnableRealizerInput.
    /// </summary>
    public RealizerPane realizer;
    public bool analyticsOn;
    public bool appHasStarted;
    public bool licenseAccepted;
    public bool showedPrintHelp;
    public bool showedRemoteHelp;
    public bool showLicenseOnUpdate;
    /// <summary>
    /// Birth date parts, where 0 means unset; BirthdayHasBeenSet tests only the year. They are
    /// static so that the static SetBirthday can write them.
    /// </summary>
    [NonSerialized]
    public static int birthDay;
    [NonSerialized]
    public static int birthMonth;
    [NonSerialized]
    public static int birthYear;
    [NonSerialized]
    private static bool saveOnNextUpdate;
    [NonSerialized]
    public static int OUTPUT_LOCALWEB;
    [NonSerialized]
    public static string[] OUTPUT_DESCS;
    [NonSerialized]
    public static object OTHER_PRINTER;
    /// <summary>
    /// Sets per-instance defaults. Awake later sets fieldPort again and loads saved values over
    /// these.
    /// </summary>
    public SettingsPane()
    {
        FieldsInitialization();
    }
    void FieldsInitialization()
    {
        fields = new Dictionary<string, GUITexture>();
        texts = new Dictionary<string, GUIText>();
        // Starts with three "0.0" strings and zeroed floats. No slot is NaN, so TryParseSize
        // succeeds before anything has been typed.
        fieldSizeStr = new string[] {
		    "0.0",
		    "0.0",
		    "0.0"
	    };
        fieldSizeFloats = new float[3];
        fieldPortStr = string.Empty;
        message = string.Empty;
        netThread = new SimplePool(1);
        fieldSize = new Vector3(0f, 0f, 0f);
        fieldMaker = new SettingsPane.DropState();
        fieldPrinter = new SettingsPane.DropState();
        fieldOutput = new SettingsPane.DropState();
        fieldPort = SettingsPane.DEFAULT_PORT;
        units = 1;
    }
	[NonSerialized]
	public static string APPNAME = "Tinkerplay";
	[NonSerialized]
	public static string APPURL = "tinkerplay.example";
	[NonSerialized]
	public static string APPAGENT = "TinkerPlay App";
	[NonSerialized]
	public static int OUTPUT_MAKERBOT = 1;
	[NonSerialized]
	public static int OUTPUT_DROPBOX = 2;
	[NonSerialized]
	public static int OUTPUT_GOOGLEDRIVE = 3;
	[NonSerialized]
	public static int OUTPUT_AUTODESK123D = 4;
	/// <summary>
	/// The name written to the settings file for each output, at the index given by its OUTPUT_*
	/// value. LoadSettings maps the saved name back to an index, and an unknown name falls back to
	/// 0 (localweb).
	/// </summary>
	[NonSerialized]
	public static string[] OUTPUT_KEYS = new string[] {
		"localweb",
		"makerbot",
		"dropbox",
		"googledrive",
		"autodesk123d"
	};
	/// <summary>
	/// Holds each OUTPUT_* value in key order; with the present values every entry equals its own
	/// index.
	/// </summary>
	[NonSerialized]
	public static int[] OUTPUT_TYPES = new int[] {
		OUTPUT_LOCALWEB,
		OUTPUT_MAKERBOT,
		OUTPUT_DROPBOX,
		OUTPUT_GOOGLEDRIVE,
		OUTPUT_AUTODESK123D
	};
	[NonSerialized]
	private static int DEFAULT_PORT = 2014;
	/// <summary>
	/// MIN_SIZE and MAX_SIZE are indexed by units: [0] is centimetres, and [1] is set in Awake to
	/// [0]/2.54. So 4..99 cm becomes roughly 1.57..38.98 inches.
	/// </summary>
	[NonSerialized]
	private static float[] MIN_SIZE = new float[] {
		4,
		0
	};
	[NonSerialized]
	private static float[] MAX_SIZE = new float[] {
		99,
		0
	};
	[NonSerialized]
	private static string SETTINGS_FILENAME = "settings";
	[NonSerialized]
	private static string PRINTERS_RESNAME = "PrinterTypes.json";
	/// <summary>
	/// Response size limit passed to every sign-in request.
	/// </summary>
	[NonSerialized]
	private static int MAX_RESPONSE = 65536;
	/// <summary>
	/// A port value that turns on remote log upload; see CheckLogMagicPort.
	/// </summary>
	[NonSerialized]
	private static int LOG_MAGICPORT = -1;

    /// <summary>
    /// Opens the pane with the given output already selected. A non-empty msg is shown in the red
    /// message style. An empty msg falls through to SetConnectText, which resets the style to
    /// normal.
    /// </summary>
    public virtual void Show(int outputMethod, string msg)
    {
        this.gameObject.SetActive(true);
        this.Open();
        this.fieldOutput.selected = outputMethod;
        this.OutputTypeChanged();
        this.messageStyle = this.errorMsgStyle;
        if (!string.IsNullOrEmpty(msg))
        {
            this.message = msg;
        }
        else
        {
            this.SetConnectText();
        }
    }

    
    public virtual void Open()
    {
        this.open = true;
        // The overlay is placed one unit in front of the pane on its layer.
        StateControl.SetOverlay(1, this.transform.position.z - 1, this.gameObject.layer);
        Mixpanel.LogOpenPrintSettings();
    }
    
    public virtual void Close()
    {
        this.open = false;
        StateControl.HideOverlay();
        Mixpanel.LogClosePrintSettings();
    }
    
    public virtual int OutputType
    {
        get
        {
            return this.fieldOutput.selected;
        }
    }
    
    public virtual string OutputTypeDesc
    {
        get
        {
            // Fills in the labels on first use, in case this runs before Awake.
            if (SettingsPane.OUTPUT_DESCS == null) this.DefineLocalizationForServices();
            return SettingsPane.OUTPUT_DESCS[this.fieldOutput.selected];
        }
    }
    
    public virtual Vector3 PrinterSize
    {
        get
        {
            return this.fieldSize;
        }
    }
    
    public virtual float PrinterTimeFactor
    {
        get
        {
            // Falls back to 1 when the selection is past the end of the array, for example when
            // OTHER_PRINTER leaves a zero-length array with selection 0.
            return (this.fieldPrinter.selected >= this.printerTimeFactors.Length) ? 1f : this.printerTimeFactors[this.fieldPrinter.selected];
        }
    }
    
    public virtual string LocalFilePath
    {
        get
        {
            return this.localFilePath;
        }
    }
    
    public virtual string CurrentMessage
    {
        get
        {
            return this.message;
        }
    }
    
    /// <summary>
    /// Returns the stored credential that marks the selected service as connected. For Google Drive
    /// this is the refresh token, not the access token. Localweb, or any other index, logs and
    /// returns null, which OnGUIFileService reads as "not connected".
    /// </summary>
    public virtual string CurrentAuthToken
    {
        get
        {
            string token = null;
            int selected = this.fieldOutput.selected;
            if (selected == SettingsPane.OUTPUT_MAKERBOT)
            {
                token = this.makerbotToken;
            }
            else
            {
                if (selected == SettingsPane.OUTPUT_DROPBOX)
                {
                    token = this.dropboxToken;
                }
                else
                {
                    if (selected == SettingsPane.OUTPUT_GOOGLEDRIVE)
                    {
                        token = this.googleRefreshToken;
                    }
                    else
                    {
                        if (selected == SettingsPane.OUTPUT_AUTODESK123D)
                        {
                            token = this.autodesk123DSession;
                        }
                        else
                        {
                            Debug.Log("CurrentAuthToken: no match, selection is " + this.fieldOutput.selected);
                            token = null;
                        }
                    }
                }
            }
            return token;
        }
    }
    
    public virtual string MakerbotUsername
    {
        get
        {
            return this.makerbotUsername;
        }
    }
    
    public virtual string PrinterMaker
    {
        get
        {
            return this.makerNames[this.fieldMaker.selected];
        }
    }
    
    public virtual string PrinterType
    {
        get
        {
            // Returns empty when the maker has no catalogue printers, such as OTHER_PRINTER, so
            // the index is never taken on an empty array.
            return (this.printerNames.Length == 0) ? string.Empty : this.printerNames[this.fieldPrinter.selected];
        }
    }

    /// <summary>
    /// Saves at once so that the new refresh token is written to disk.
    /// </summary>
    public virtual void SetAutodeskSparkRefreshToken(string refreshToken)
    {
        this.autodeskSparkRefreshToken = refreshToken;
        this.SaveSettings();
    }
    
    public virtual bool IsWebViewVisible()
    {
        return this.webViewVisible;
    }

    
    /// <summary>
    /// First folds valid typed sizes into fieldSize through TryParseSize; if any box is invalid,
    /// the previous fieldSize is written instead. The whole tree is then written as JSON to
    /// persistentDataPath/settings, replacing the file. Null or empty credentials are written as
    /// "", which GetDefBlank turns back into null on load. Write errors are only logged.
    /// </summary>
    public virtual void SaveSettings()
    {
        this.TryParseSize();
        Dictionary<string, object> settings = new Dictionary<string, object>();
        settings["analyticsOn"] = this.analyticsOn;
        settings["appHasStarted"] = this.appHasStarted;
        settings["licenseAccepted"] = this.licenseAccepted;
        settings["showedPrintHelp"] = this.showedPrintHelp;
        settings["showedRemoteHelp"] = this.showedRemoteHelp;
        settings["birthDay"] = SettingsPane.birthDay;
        settings["birthMonth"] = SettingsPane.birthMonth;
        settings["birthYear"] = SettingsPane.birthYear;
        Dictionary<string, object> printer = new Dictionary<string, object>();
        printer["maker"] = this.makerNames[this.fieldMaker.selected];
        printer["type"] = (this.printerNames.Length == 0) ? string.Empty : this.printerNames[this.fieldPrinter.selected];
        printer["size"] = new float[] {
		    this.fieldSize.x,
		    this.fieldSize.y,
		    this.fieldSize.z
	    };
        // Stores the localized unit label rather than a code. LoadSettings compares against the
        // localized centimetres label, so if the language changes between runs a saved centimetres
        // setting reads back as inches.
        printer["displayUnits"] = ((this.units == 0)?TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS"):TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES"));
        settings["printer"] = printer;
        Dictionary<string, object> outputs = new Dictionary<string, object>();
        outputs["selected"] = SettingsPane.OUTPUT_KEYS[this.fieldOutput.selected];
        Dictionary<string, int> localWeb = new Dictionary<string, int>();
        localWeb["port"] = this.fieldPort;
        outputs["localweb"] = localWeb;
        outputs["localFilePath"] = ((string.IsNullOrEmpty(this.localFilePath))?string.Empty:this.localFilePath);
        Dictionary<string, string> makerbot = new Dictionary<string, string>();
        makerbot["username"] = ((string.IsNullOrEmpty(this.makerbotUsername))?string.Empty:this.makerbotUsername);
        makerbot["token"] = ((string.IsNullOrEmpty(this.makerbotToken))?string.Empty:this.makerbotToken);
        makerbot["fullname"] = ((string.IsNullOrEmpty(this.makerbotFullname))?string.Empty:this.makerbotFullname);
        outputs["makerbot"] = makerbot;
        Dictionary<string, string> dropbox = new Dictionary<string, string>();
        dropbox["username"] = ((string.IsNullOrEmpty(this.dropboxUsername))?string.Empty:this.dropboxUsername);
        dropbox["token"] = ((string.IsNullOrEmpty(this.dropboxToken))?string.Empty:this.dropboxToken);
        outputs["dropbox"] = dropbox;
        Dictionary<string, string> googleDrive = new Dictionary<string, string>();
        googleDrive["refreshToken"] = ((string.IsNullOrEmpty(this.googleRefreshToken))?string.Empty:this.googleRefreshToken);
        googleDrive["username"] = ((string.IsNullOrEmpty(this.googleUsername))?string.Empty:this.googleUsername);
        outputs["googledrive"] = googleDrive;
        Dictionary<string, string> autodesk123D = new Dictionary<string, string>();
        autodesk123D["session"] = ((string.IsNullOrEmpty(this.autodesk123DSession))?string.Empty:this.autodesk123DSession);
        autodesk123D["username"] = ((string.IsNullOrEmpty(this.autodesk123DUsername))?string.Empty:this.autodesk123DUsername);
        outputs["autodesk123d"] = autodesk123D;
        Dictionary<string, string> autodeskSpark = new Dictionary<string, string>();
        autodeskSpark["refreshToken"] = ((string.IsNullOrEmpty(this.autodeskSparkRefreshToken))?string.Empty:this.autodeskSparkRefreshToken);
        autodeskSpark["username"] = ((string.IsNullOrEmpty(this.autodeskSparkUsername))?string.Empty:this.autodeskSparkUsername);
        outputs["autodeskspark"] = autodeskSpark;
        settings["outputs"] = outputs;
        Dictionary<string, object> ui = new Dictionary<string, object>();
        ui["musicOn"] = StateControl.musicPlayer.musicOn;
        settings["ui"] = ui;
        string json = Json.Serialize(settings);
        string path = Path.Combine(Application.persistentDataPath, SettingsPane.SETTINGS_FILENAME);
        try
        {
            TextWriter writer = File.CreateText(path);
            writer.Write(json);
            writer.Close();
        }
        catch (Exception e)
        {
            Debug.Log("**** Error persisting settings: " + e);
        }
        // Starts or stops the remote logger to match the port just saved.
        this.CheckLogMagicPort();
    }
    
    /// <summary>
    /// Clears the credentials of the selected service only. Localweb has none, so for it this only
    /// saves and refreshes the message. Tokens become null and names become empty, which
    /// SetConnectText reads as disconnected.
    /// </summary>
    public virtual void Disconnect()
    {
        int selected = this.fieldOutput.selected;
        if (selected == SettingsPane.OUTPUT_MAKERBOT)
        {
            this.makerbotToken = null;
            this.makerbotUsername = string.Empty;
            this.makerbotFullname = string.Empty;
        }
        else
        {
            if (selected == SettingsPane.OUTPUT_DROPBOX)
            {
                this.dropboxToken = null;
                this.dropboxUsername = string.Empty;
            }
            else
            {
                if (selected == SettingsPane.OUTPUT_GOOGLEDRIVE)
                {
                    this.googleRefreshToken = null;
                    this.googleToken = null;
                    this.googleUsername = string.Empty;
                }
                else
                {
                    if (selected == SettingsPane.OUTPUT_AUTODESK123D)
                    {
                        this.autodesk123DSession = null;
                        this.autodesk123DUsername = string.Empty;
                    }
                }
            }
        }
        this.SaveSettings();
        this.SetConnectText();
    }

    public virtual ISettingsPane Instance ()
    {
        return this._instance;
    }

    /// <summary>
    /// The order matters. Localization must run first because LoadPrinters appends OTHER_PRINTER,
    /// which DefineLocalizationForServices sets. LoadPrinters must run before LoadSettings, which
    /// matches the saved maker name against makerNames.
    /// </summary>
    public virtual void Awake ()
    {
        this._instance = this;
        this.DefineLocalizationForServices();
        this.fieldPort = SettingsPane.DEFAULT_PORT;
        this.LoadPrinters();
        this.LoadSettings();
        this.wasOverThirteen = UserIsOverThirteen();
        // Works out the inch limits from the centimetre limits. The arrays are static, but the
        // result is the same on every call.
        SettingsPane.MAX_SIZE[1] = SettingsPane.MAX_SIZE[0] / 2.54f;
        SettingsPane.MIN_SIZE[1] = SettingsPane.MIN_SIZE[0] / 2.54f;
        if (!this.urlInvoker)
        {
            Debug.Log("No url invoker set, cannot perform oauth2 authentication");
        }
        else
        {
            // Sign-in redirects to these URIs are handed to the Dropbox and Autodesk handlers.
            // Broker results go to DeliverOAuthCallback, which expects a "SUCCESS:" prefix.
            this.urlInvoker.dispatch[Dropbox.DISPATCH_URI] = (Boo.Lang.ICallable)new StringCallback(this.DropboxOAuthHandler);
            this.urlInvoker.dispatch[Autodesk.REDIRECT_URI] = (Boo.Lang.ICallable)new StringCallback(this.AutodeskOAuthHandler);
            this.urlInvoker.SetAuthBrokerCallback((Boo.Lang.ICallable)new StringCallback(this.DeliverOAuthCallback));
        }
        if (this.analyticsOn)
        {
            Mixpanel.LoggingEnabled = true;
            Mixpanel.LogStartup();
        }
        else
        {
            Mixpanel.LoggingEnabled = false;
        }
    }

    /// <summary>
    /// Turns off the base class's own touch registration and instead adds this pane after
    /// GUIController in TouchControl's order.
    /// </summary>
    public override void Start ()
    {
        this.registerForTouch = false;
        base.Start();
        TouchControl.instance.AddAfter(typeof(GUIController), (Controller)this);
        Dictionary<GUIElement, Rect>.KeyCollection.Enumerator keys = this.elemSize.Keys.GetEnumerator();
        // Indexes child elements by name. GUITextures whose names start with "Fld" are hidden
        // because OnGUI draws live controls at their rects through FldPos. Every GUITexture goes
        // into fields and every GUIText into texts.
        while (keys.MoveNext())
        {
            GUIElement element = keys.Current;
            if (element.GetComponent<GUITexture>())
            {
                if (element.name.StartsWith("Fld"))
                {
                    element.GetComponent<GUITexture>().gameObject.SetActive(false);
                }
                this.fields[element.name] = element.GetComponent<GUITexture>();
            }
            else
            {
                if (element.GetComponent<GUIText>())
                {
                    this.texts[element.name] = element.GetComponent<GUIText>();
                }
            }
        }
        // Scales the shared styles by FontSizeFactor, then derives a red error style and a grey
        // disabled style from them.
        this.paneStyle.fontSize = (int)(this.paneStyle.fontSize * this.FontSizeFactor);
        this.listStyle.fontSize = (int)(this.listStyle.fontSize * this.FontSizeFactor);
        this.msgStyle.fontSize = (int)(this.msgStyle.fontSize * this.FontSizeFactor);
        this.errorStyle = new GUIStyle(this.paneStyle);
        this.errorStyle.normal.textColor = new Color(0.8f, 0.2f, 0.2f);
        this.errorMsgStyle = new GUIStyle(this.msgStyle);
        this.errorMsgStyle.normal.textColor = this.errorStyle.normal.textColor;
        this.disabledStyle = new GUIStyle(this.paneStyle);
        this.disabledStyle.normal.textColor = new Color(0.8f, 0.8f, 0.8f);
        this.messageStyle = this.msgStyle;
        // Loads again now that fields and texts are filled. During Awake, OutputTypeChanged and
        // UnitsChanged found none of their keys and skipped their UI updates.
        this.LoadSettings();
        if (!this.licenseAccepted)
        {
            // The license text is treated as a format string whose {0} becomes the platform name.
            this.licenseTextField.text = string.Format(this.licenseTextField.text, Sharp.Utils.GetPlatformString());
            this.licensePanel.SetActive(true);
        }
        this.SaveSettings();
    }

    /// <summary>
    /// OUTPUT_DESCS is built once, in the order of OUTPUT_KEYS. OTHER_PRINTER is re-translated on
    /// every call.
    /// </summary>
    private void DefineLocalizationForServices()
    {
        if (SettingsPane.OUTPUT_DESCS == null)
            SettingsPane.OUTPUT_DESCS = new string[] {
			    TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_WEB"),
			    TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"),
			    TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"),
			    TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"),
			    TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123")
		    };
        SettingsPane.OTHER_PRINTER = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER");
    }

    public virtual void OnAcceptLicense ()
    {
        Mixpanel.LogAnalyticsAlertClicks("i accept");
        licenseAccepted  = true;
        licensePanel.SetActive(false);
        this.SaveSettings();
    }

    public virtual void OnRejectLicense ()
    {
        Mixpanel.LogAnalyticsAlertClicks("i reject");
        // Declining the license quits the app.
        Application.Quit();
    }

    public virtual void OnLicenseLink ()
    {
        Application.OpenURL(urlTextField.text);
    }

    public virtual void ShowLicensePopup ()
    {
    }

    /// <summary>
    /// A deferred birthday save also marks the app as started.
    /// </summary>
    public override void Update ()
    {
        if (SettingsPane.saveOnNextUpdate)
        {
            if (!this.appHasStarted)
            {
                this.appHasStarted = true;
            }
            this.SaveSettings();
            SettingsPane.saveOnNextUpdate = false;
        }
        // Comparing lastOpen with open catches the frame of a transition. On close the pane saves,
        // collapses both menus, gives input back to the realizer and clears the message. On open
        // it resets the message and blocks realizer input.
        if (this.lastOpen && !this.open)
        {
            this.SaveSettings();
            this.fieldMaker.open = false;
            this.fieldPrinter.open = false;
            this.EnableRealizerInput(true);
            this.message = string.Empty;
        }
        else
        {
            if (!this.lastOpen && this.open)
            {
                this.messageStyle = this.msgStyle;
                this.SetConnectText();
                this.EnableRealizerInput(false);
            }
        }
        // The web view is closed here rather than in HideWebView; see pleaseHideWebView.
        if (this.pleaseHideWebView)
        {
            this.DoHideWebView();
            this.pleaseHideWebView = false;
        }
        // The network and age check runs only while the pane is shown.
        if (this.open) this.CheckNetworkAndAge();
        base.Update();
    }
    
    /// <summary>
    /// Runs on netThread. It drops the 8-character "SUCCESS:" prefix and sends the payload to the
    /// handler of the currently selected output. For Dropbox only the part after '#' is kept when
    /// something follows it, so "cb#access_token=abc" becomes "access_token=abc".
    /// </summary>
    private void oauthTask (string token)
    {
        string payload = token.Substring(8);
        int selected = this.fieldOutput.selected;
        if (selected == SettingsPane.OUTPUT_GOOGLEDRIVE)
        {
            this.GoogleOAuthCallback(payload);
        }
        else
        {
            if (selected == SettingsPane.OUTPUT_MAKERBOT)
            {
                this.MakerbotOAuthCallback(payload);
            }
            else
            {
                if (selected == SettingsPane.OUTPUT_DROPBOX)
                {
                    int hashIndex = payload.IndexOf("#");
                    if (hashIndex != -1 && hashIndex + 1 < payload.Length)
                    {
                        payload = payload.Substring(hashIndex + 1);
                    }
                    this.DropboxOAuthHandler(payload);
                }
                else
                {
                    SimpleThreadPool.Log("Got token but current output is: " + this.fieldOutput.selected);
                }
            }
        }
    }

    /// <summary>
    /// Success results are queued on the single netThread worker. Otherwise the first six
    /// characters are dropped from the text, and the rest is reported through AuthHttp, but only
    /// when an AuthHttp exists to carry it.
    /// </summary>
    public virtual void DeliverOAuthCallback (string token)
    {
        this.webBrokerVisible = false;
        if (token.StartsWith("SUCCESS:"))
        {
            this.netThread.Start((Action<object>)null);
            this.netThread.EnqueueTask((object)token, (Boo.Lang.ICallable)new StringCallback(this.oauthTask));
        }
        else
        {
            if (this.AuthHttp != null)
            {
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, token.Substring(6));
                this.AuthHttp.statusCode = -1;
                this.AuthReqDone = true;
            }
        }
    }

    /// <summary>
    /// Immediate-mode drawing that runs every frame while the pane is open. With a catalogue
    /// printer, the size comes from printerSizes and is shown only as converted text. 0.39370078 is
    /// 1/2.54, so a 25.4 cm side reads as 10.0 inches.
    /// </summary>
    public virtual void OnGUI ()
    {
        if (!this.open)
        {
            return;
        }
        GUI.color = MeshUtils.AlphaColor(GUI.color, ((Curve)this.elemAlpha).V() * 2);
        GUI.skin.settings.cursorColor = Color.gray;
        bool dropDownOpen = (this.fieldPrinter.open?true:this.fieldMaker.open);
        bool noPrinters = this.printerNames.Length == 0;
        if (!noPrinters)
        {
            this.fieldSize = this.printerSizes[this.fieldPrinter.selected];
            float factor = (this.units == 0)?1f:0.39370078f;
            this.fieldSizeFloats[0] = this.fieldSize.x * factor;
            this.fieldSizeFloats[1] = this.fieldSize.y * factor;
            this.fieldSizeFloats[2] = this.fieldSize.z * factor;
            this.fieldSizeStr[0] = this.fieldSizeFloats[0].ToString("F1");
            this.fieldSizeStr[1] = this.fieldSizeFloats[1].ToString("F1");
            this.fieldSizeStr[2] = this.fieldSizeFloats[2].ToString("F1");
        }
        else
        {
            int oldUnits = this.units;
            string centimetersLabel = (this.units == 0)?"  <i>" + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") + "</i>":"  " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS");
            bool centimetersEnabled = !dropDownOpen;
            if (!dropDownOpen)
            {
                centimetersEnabled = this.units == 1;
            }
            if (this.Button("FldUnits0", centimetersLabel, centimetersEnabled, this.paneStyle))
            {
                this.units = 0;
            }
            string inchesLabel = (this.units == 1)?" <i>" + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES") + "</i>":" " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES");
            bool inchesEnabled = !dropDownOpen;
            if (!dropDownOpen)
            {
                inchesEnabled = this.units == 0;
            }
            if (this.Button("FldUnits1", inchesLabel, inchesEnabled, this.paneStyle))
            {
                this.units = 1;
            }
            // Converts the typed sizes to the new unit before the fields are drawn again.
            if (oldUnits != this.units)
                this.UnitsChanged();
            for (int k = 0; k < 3; k++)
                this.fieldSizeStr[k] = this.SizeField(k, this.fieldSizeStr[k], !dropDownOpen, (!dropDownOpen)?this.paneStyle:this.disabledStyle);
            // Turns valid entries into fieldSize every frame; invalid entries leave fieldSize as
            // it was.
            this.TryParseSize();
        }
        // The unit and dimension labels appear only in manual size mode.
        this.texts["TextUnits0"].gameObject.SetActive(noPrinters);
        this.texts["TextUnits1"].gameObject.SetActive(noPrinters);
        this.texts["TextUnits2"].gameObject.SetActive(noPrinters);
        this.texts["TextHeight"].gameObject.SetActive(noPrinters);
        this.texts["TextDepth"].gameObject.SetActive(noPrinters);
        string connectFormat = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_BUTTON");
        string disconnectFormat = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_DISCONNECT");
        // Draws the controls of the selected output. Service names are passed both as the
        // analytics label and as the {0} of the connect and disconnect formats.
        int output = this.fieldOutput.selected;
        if (output == SettingsPane.OUTPUT_LOCALWEB)
        {
            this.OnGUILocalWeb();
        }
        else
        {
            if (output == SettingsPane.OUTPUT_MAKERBOT)
            {
                this.OnGUIFileService("Makerbot", Makerbot.OAUTH_URL, string.Format(connectFormat, "Makerbot Cloud"), string.Format(disconnectFormat, "Makerbot Cloud"));
            }
            else
            {
                if (output == SettingsPane.OUTPUT_DROPBOX)
                {
                    this.OnGUIFileService("Dropbox", Dropbox.OAUTH_URL, string.Format(connectFormat, "Dropbox"), string.Format(disconnectFormat, "Dropbox"));
                }
                else
                {
                    if (output == SettingsPane.OUTPUT_GOOGLEDRIVE)
                    {
                        this.OnGUIFileService("Google Drive", GoogleDrive.OAUTH_URL, string.Format(connectFormat, "Google Drive"), string.Format(disconnectFormat, "Google Drive"));
                    }
                    else
                    {
                        if (output == SettingsPane.OUTPUT_AUTODESK123D)
                        {
                            this.OnGUIFileService("Autodesk 123D", Autodesk.A123D_OAUTH_URL, string.Format(connectFormat, "Autodesk 123D"), string.Format(disconnectFormat, "Autodesk 123D"));
                        }
                    }
                }
            }
        }
        int previous = this.fieldOutput.selected;
        // The output button is inactive while the printer menu is open. Its list is drawn after
        // the button so that it appears on top.
        if (this.Button("FldOutput", SettingsPane.OUTPUT_DESCS[this.fieldOutput.selected], !this.fieldPrinter.open, this.paneStyle))
        {
            this.fieldOutput.open = !this.fieldOutput.open;
        }
        if (this.DropDown("FldOutput", SettingsPane.OUTPUT_DESCS, null, this.fieldOutput))
        {
            this.fieldOutput.open = false;
        }
        // Any change of output refreshes the port field visibility and the connect message.
        if (previous != this.fieldOutput.selected)
        {
            Mixpanel.LogOutputTypeSelected(SettingsPane.OUTPUT_DESCS[this.fieldOutput.selected]);
            this.OutputTypeChanged();
        }
        // Here the maker list is drawn before its button. Opening the maker menu closes the
        // printer menu.
        previous = this.fieldMaker.selected;
        if (this.DropDown("FldPrintMaker", this.makerNames, null, this.fieldMaker))
        {
            this.fieldMaker.open = false;
        }
        if (this.Button("FldPrintMaker", this.makerNames[this.fieldMaker.selected], true, this.paneStyle))
        {
            this.fieldMaker.open = !this.fieldMaker.open;
            this.fieldPrinter.open = false;
        }
        // A new maker rebuilds the printer arrays and resets the printer choice to 0.
        if (previous != this.fieldMaker.selected)
        {
            Mixpanel.LogPrinterMenuClicks(this.makerNames[this.fieldMaker.selected]);
            this.PrinterMakerChanged();
        }
        if (!noPrinters)
        {
            if (this.DropDown("FldPrintName", this.printerNames, null, this.fieldPrinter))
            {
                this.fieldPrinter.open = false;
                Mixpanel.LogPrinterTypeSelected(this.PrinterMaker, this.PrinterType);
            }
            // The printer button is hidden while the maker menu is open.
            if (!this.fieldMaker.open && this.printerNames.Length > 0 && this.Button("FldPrintName", this.printerNames[this.fieldPrinter.selected], true, this.paneStyle))
            {
                this.fieldPrinter.open = !this.fieldPrinter.open;
            }
        }
    }

    /// <summary>
    /// The port box can be edited only when no menu is open and no sign-in is pending. Non-digits
    /// are removed and the text is cut to 5 characters. A value that does not parse or falls
    /// outside 1..65535 sets fieldPort to DEFAULT_PORT, while the box keeps the typed text: "70000"
    /// shows as typed but gives 2014.
    /// </summary>
    public virtual void OnGUILocalWeb ()
    {
        bool dropDownOpen = this.fieldOutput.open;
        if (!dropDownOpen)
        {
            dropDownOpen = this.fieldPrinter.open;
        }
        GUIStyle style = ((this.AuthHttp == null)?this.paneStyle:this.disabledStyle);
        bool enabled = !dropDownOpen;
        if (!dropDownOpen)
        {
            enabled = style != this.disabledStyle;
        }
        this.fieldPortStr = this.TextField("FldPort", this.fieldPortStr, enabled, style);
        this.fieldPortStr = Regex.Replace(this.fieldPortStr, "[^0-9]", string.Empty);
        if (this.fieldPortStr.Length > 5)
        {
            this.fieldPortStr = this.fieldPortStr.Substring(0, 5);
        }
        if (!int.TryParse(this.fieldPortStr, out this.fieldPort) || this.fieldPort < 1 || this.fieldPort > 65535)
        {
            this.fieldPort = SettingsPane.DEFAULT_PORT;
        }
        this.Message("WebMessageArea", this.message, this.errorMsgStyle);
    }

    /// <summary>
    /// Records the chosen folder on success; either way the selection state is cleared.
    /// </summary>
    public virtual void SelectedFolderCallback (string path, bool success)
    {
        if (!success)
        {
            this.showingFolderSelection = false;
        }
        else
        {
            Debug.Log(path);
            this.localFilePath = path;
            this.showingFolderSelection = false;
        }
    }

    /// <summary>
    /// Shows localFilePath as the message next to a folder button.
    /// </summary>
    public virtual void OnGUILocalFile ()
    {
        this.message = localFilePath;
        bool dropDownOpen = this.fieldOutput.open;
        if (!dropDownOpen)
        {
            dropDownOpen = this.fieldPrinter.open;
        }
        bool enabled = !dropDownOpen;
        string label = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_FOLDER_PATH");
        this.Button("ConnectButton", label, enabled, this.paneStyle);
        this.Message("OauthMessageArea", this.message, this.messageStyle);
    }

    /// <summary>
    /// First handles a finished sign-in. Success is judged by whether the selected service now has
    /// a token, not by the HTTP status. On success it saves and logs; on failure it shows userMsg,
    /// or the exception text, in red. The button needs network access, no open menu and no pending
    /// sign-in. A press always calls Disconnect first, so a press while connected only signs out.
    /// </summary>
    public virtual void OnGUIFileService (string serviceName, string oauthURL, string connectStr, string disconnectStr)
    {
        if (this.AuthHttp != null)
        {
            if (this.webViewVisible)
            {
                this.HideWebView();
            }
            if (this.AuthReqDone)
            {
                if (string.IsNullOrEmpty(this.CurrentAuthToken))
                {
                    this.message = (this.AuthHttp.exception == null?this.AuthHttp.userMsg:string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_ERROR"), this.AuthHttp.exception.Message));
                    this.messageStyle = this.errorMsgStyle;
                }
                else
                {
                    this.SetConnectText();
                    this.SaveSettings();
                    Mixpanel.LogAuthenticationSuccessful(serviceName);
                }
                this.AuthHttp.Reset();
                this.AuthHttp = null;
            }
            else
            {
                this.messageStyle = this.msgStyle;
                this.message = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_COMPLETING"), serviceName);
            }
        }
        string url = oauthURL;
        bool enabled = this.haveNetwork;
        if (enabled)
        {
            bool dropDownOpen = this.fieldOutput.open;
            if (!dropDownOpen)
            {
                dropDownOpen = this.fieldPrinter.open;
            }
            enabled = !dropDownOpen;
        }
        if (enabled)
        {
            enabled = this.AuthHttp == null;
        }
        bool connected = this.CurrentAuthToken != null;
        string label = (!connected?connectStr:disconnectStr);
        if (!this.haveNetwork)
        {
            label = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_NOCONNECTION");
        }
        if (this.Button("ConnectButton", label, enabled, ((this.AuthHttp == null)?this.paneStyle:this.disabledStyle)))
        {
            this.Disconnect();
            if (!connected)
            {
                // Google Drive and Makerbot redirect to a local OAuthServer. Its port replaces
                // "$$$PORT$$$" in the sign-in URL, so port 50123 yields a URL carrying "50123".
                // Dropbox and Autodesk use the URL dispatch set up in Awake instead.
                if (this.fieldOutput.selected == SettingsPane.OUTPUT_GOOGLEDRIVE || this.fieldOutput.selected == SettingsPane.OUTPUT_MAKERBOT)
                {
                    int port;
                    if (this.fieldOutput.selected == SettingsPane.OUTPUT_GOOGLEDRIVE)
                    {
                        port = this.StartOAuthServer(new StringCallback(this.GoogleOAuthCallback));
                    }
                    else
                    {
                        port = this.StartOAuthServer(new StringCallback(this.MakerbotOAuthCallback));
                    }
                    // Stops if no server could be started. StartOAuthServer returns -1 when the
                    // component is missing or fails to start.
                    if (port <= 0)
                    {
                        this.message = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_OAUTH2");
                        return;
                    }
                    url = url.Replace("$$$PORT$$$", string.Empty + port);
                }
                Debug.Log("Launching authentication URL: " + url);
                this.ShowWebView(url);
            }
        }
        this.Message("OauthMessageArea", this.message, this.messageStyle);
    }

    /// <summary>
    /// Turns a GUITexture pixelInset, whose origin is bottom-left, into a GUI rect, whose origin is
    /// top-left. On a 768-high screen an inset at y 100 with height 40 gives y 628.
    /// </summary>
    public virtual Rect FldPos (string fld)
    {
        Rect pos = this.fields[fld].pixelInset;
        pos.y = Util.screen.height - pos.y - pos.height;
        return pos;
    }

    /// <summary>
    /// When disabled, the field is drawn as a label and the incoming value is returned unchanged.
    /// </summary>
    public virtual string TextField (string fld, string value, bool enabled, GUIStyle style)
    {
        string result;
        if (enabled)
        {
            result = GUI.TextField(this.FldPos(fld), value, style);
        }
        else
        {
            GUI.Label(this.FldPos(fld), value, style);
            result = value;
        }
        return result;
    }

    public virtual void Message (string fld, string value, GUIStyle style)
    {
        GUI.Label(this.FldPos(fld), value, style);
    }

    /// <summary>
    /// Turns the style red when the current text does not parse or is outside the range for the
    /// current unit. For example, "40" in inches is above the limit of about 38.98. fieldSizeFloats
    /// is updated only when the text changes, to the parsed value or NaN. Index 0, 1 and 2 map to
    /// width, depth and height and then to x, y and z.
    /// </summary>
    public virtual string SizeField (int fldIndex, string value, bool enabled, GUIStyle style)
    {
        float size = default(float);
        if (!float.TryParse(value, out size) || size < SettingsPane.MIN_SIZE[this.units] || !(size <= SettingsPane.MAX_SIZE[this.units]))
        {
            style = this.errorStyle;
        }
        string[] names = new string[] {
		    "FldWidth",
		    "FldDepth",
		    "FldHeight"
	    };
        string fieldName = names[fldIndex];
        if (enabled)
        {
            string oldValue = value;
            value = GUI.TextField(this.FldPos(fieldName), value, style);
            if (value != oldValue)
            {
                if (!float.TryParse(value, out size) || size < SettingsPane.MIN_SIZE[this.units] || !(size <= SettingsPane.MAX_SIZE[this.units]))
                {
                    this.fieldSizeFloats[fldIndex] = float.NaN;
                }
                else
                {
                    this.fieldSizeFloats[fldIndex] = size;
                }
            }
        }
        else
        {
            GUI.Label(this.FldPos(fieldName), value, this.disabledStyle);
        }
        return value;
    }

    /// <summary>
    /// When disabled, the button is drawn as a label and reports no press.
    /// </summary>
    public virtual bool Button (string fld, string value, bool enabled, GUIStyle style)
    {
        bool pressed;
        if (enabled)
        {
            pressed = GUI.Button(this.FldPos(fld), value, style);
        }
        else
        {
            GUI.Label(this.FldPos(fld), value, style);
            pressed = false;
        }
        return pressed;
    }

    /// <summary>
    /// Draws an open menu just below its field. The box starts at 0.9 of the field height and is
    /// rows×h+0.5h tall; rows start 1.25h below the field top. With h 40 and 3 choices the box is
    /// 140 tall, with rows at +50, +90 and +130. The box rect is kept for HitTest. A click stores
    /// the index, or codes[index] when codes is given.
    /// </summary>
    public virtual bool DropDown (string fld, string[] choices, int[] codes, SettingsPane.DropState ds)
    {
        bool chosen = false;
        if (ds.open)
        {
            Rect pos = this.FldPos(fld);
            float height = pos.height;
            float rowHeight = 1 * height;
            ds.rect = new Rect(pos.x, pos.y + height - 0.1f * height, pos.width, rowHeight * choices.Length + height * 0.5f);
            GUI.Box(ds.rect, (Texture)null, this.paneStyle);
            for (int index = 0; index < choices.Length; index++)
            {
                Rect row = new Rect(pos.x, pos.y + height * 0.25f + (1 + index) * rowHeight, pos.width, height);
                if (GUI.Button(row, "  " + choices[index], this.listStyle))
                {
                    ds.selected = ((codes == null)?index:codes[index]);
                    chosen = true;
                }
            }
        }
        return chosen;
    }

    /// <summary>
    /// Converts the stored display values after units has already changed: ×2.54 going to
    /// centimetres and ×1/2.54 going to inches, so 10.0 in becomes 25.4 cm. NaN slots keep their
    /// text. Slots whose TextUnits label is not yet indexed, as during Awake, are skipped
    /// completely.
    /// </summary>
    private void UnitsChanged()
    {
        float factor = (this.units == 0)?2.54f:0.39370078f;
        for (int index = 0; index < 3; index++)
        {
            if (this.texts.ContainsKey("TextUnits" + index))
            {
                this.texts["TextUnits" + index].text = (this.units == 0)?TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS"):TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES");
                if (!float.IsNaN(this.fieldSizeFloats[index]))
                {
                    this.fieldSizeFloats[index] = this.fieldSizeFloats[index] * factor;
                    this.fieldSizeStr[index] = this.fieldSizeFloats[index].ToString("F1");
                }
            }
        }
    }
    
    /// <summary>
    /// Shows the port field's parent only for localweb and reloads its text from fieldPort. It also
    /// clears the message and refreshes the connect text. Each step is skipped until Start has
    /// indexed the fields.
    /// </summary>
    private void OutputTypeChanged()
    {
        if (this.fields.ContainsKey("FldPort"))
        {
            this.fields["FldPort"].transform.parent.gameObject.SetActive(this.fieldOutput.selected == SettingsPane.OUTPUT_LOCALWEB);
            this.message = string.Empty;
            if (this.fieldOutput.selected == SettingsPane.OUTPUT_LOCALWEB)
            {
                this.fieldPortStr = string.Empty + this.fieldPort;
            }
        }
        if (this.fields.ContainsKey("ConnectButton"))
            this.SetConnectText();
    }
    
    /// <summary>
    /// Time.time checks limit this to once a second. A change in the age result, such as a birthday
    /// passing while the pane is open, rebuilds the connect message.
    /// </summary>
    private void CheckNetworkAndAge()
    {
        if (!(Time.time - this.timeLastNetCheck <= 1.0f))
        {
            this.haveNetwork = NetUtils.LocalIPAddress() != null;
            this.timeLastNetCheck = Time.time;
            bool wasOver = this.wasOverThirteen;
            this.wasOverThirteen = UserIsOverThirteen();
            if (wasOver != this.wasOverThirteen)
            {
                this.SetConnectText();
                Debug.Log("Happy birthday!");
            }
        }
    }
    
    /// <summary>
    /// A connected service gets the "connected" text. Otherwise the instructions are shown: the
    /// over-13 format takes the app name and the service, and the under-13 format takes only the
    /// service. Localweb matches no branch and keeps its current message.
    /// </summary>
    private void SetConnectText()
    {
        this.messageStyle = this.msgStyle;
        string instructions = string.Empty;
        if (UserIsOverThirteen())
        {
            instructions = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_INSTRUCTIONS");
        }
        else
        {
            instructions = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_INSTRUCTIONS_COPPA");
        }
        if (this.fieldOutput.selected == SettingsPane.OUTPUT_DROPBOX)
        {
            if (this.dropboxToken != null)
            {
                this.message = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
                return;
            }
            if (UserIsOverThirteen())
            {
                this.message = string.Format(instructions, SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
                return;
            }
            this.message = string.Format(instructions, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
        }
        else
        {
            if (this.fieldOutput.selected == SettingsPane.OUTPUT_GOOGLEDRIVE)
            {
                if (this.googleRefreshToken != null)
                {
                    this.message = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
                    return;
                }
                if (UserIsOverThirteen())
                {
                    this.message = string.Format(instructions, SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
                    return;
                }
                this.message = string.Format(instructions, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
            }
            else
            {
                if (this.fieldOutput.selected == SettingsPane.OUTPUT_AUTODESK123D)
                {
                    if (this.autodesk123DSession != null)
                    {
                        this.message = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"));
                        return;
                    }
                    if (UserIsOverThirteen())
                    {
                        this.message = string.Format(instructions, SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"));
                        return;
                    }
                    this.message = string.Format(instructions, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"));
                }
                else
                {
                    if (this.fieldOutput.selected == SettingsPane.OUTPUT_MAKERBOT)
                    {
                        if (this.makerbotToken != null)
                        {
                            this.message = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_CONNECTED"), SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"));
                            return;
                        }
                        if (UserIsOverThirteen())
                        {
                            this.message = string.Format(instructions, SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"));
                            return;
                        }
                        this.message = string.Format(instructions, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false and leaves fieldSize alone if any slot is NaN. Otherwise it stores the three
    /// values in centimetres, so 5.0 in becomes 12.7.
    /// </summary>
    private bool TryParseSize()
    {
        int index = 0;
        while (index < 3)
        {
            if (float.IsNaN(this.fieldSizeFloats[index]))
            {
                return false;
            }
            index++;
        }
        float factor = (this.units == 0)?1f:2.54f;
        this.fieldSize.x = this.fieldSizeFloats[0] * factor;
        this.fieldSize.y = this.fieldSizeFloats[1] * factor;
        this.fieldSize.z = this.fieldSizeFloats[2] * factor;
        return true;
    }

    /// <summary>
    /// A missing or unreadable file becomes "{ }", and unparsable JSON becomes an empty dictionary,
    /// so every value falls back to its default. Each section is read inside its own try, so one
    /// bad section does not stop the rest from loading.
    /// </summary>
    public virtual void LoadSettings ()
    {
        string path = null;
        TextReader reader;
        string json;
        try
        {
            path = Path.Combine(Application.persistentDataPath, SettingsPane.SETTINGS_FILENAME);
            reader = File.OpenText(path);
            json = reader.ReadToEnd();
            reader.Close();
        }
        catch (Exception)
        {
            Debug.Log("Failed to read settings file  (" + path + "), using default settings");
            json = "{ }";
        }
        Dictionary<string, object> settings = Json.Deserialize(json) as Dictionary<string, object>;
        if (settings == null)
        {
            settings = new Dictionary<string, object>();
            Debug.Log("Failed to parse settings file, using default settings");
        }
        string printerType = string.Empty;
        string printerMaker = string.Empty;
        this.fieldSize = Vector3.zero;
        try {
            if (settings.ContainsKey("printer"))
            {
                Dictionary<string, object> printer = settings["printer"] as Dictionary<string, object>;
                printerType = (string)SettingsPane.GetDef(printer, "type", string.Empty);
                printerMaker = (string)SettingsPane.GetDef(printer, "maker", "Makerbot");
                // Defaults to the localized inches label, so with no saved unit the display is in
                // inches.
                object displayUnits = SettingsPane.GetDef(printer, "displayUnits", TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES"));
                if (RuntimeServices.EqualityOperator(displayUnits, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS")))
                {
                    this.units = 0;
                }
                else
                {
                    this.units = 1;
                }
                // Called before sizes are read. It relabels the unit texts and converts whatever
                // display values are already held.
                this.UnitsChanged();
                if (printer.ContainsKey("size"))
                {
                    List<object> size = printer["size"] as List<object>;
                    if (size.Count == 3)
                    {
                        // Saved sizes are in centimetres and are shown in display units, then
                        // divided back, so a saved 20 cm reads 7.874 in and fieldSize stays 20.
                        float factor = (this.units == 0)?1.0f:0.39370078f;
                        int index = 0;
                        while (index < 3)
                        {
                            float value = RuntimeServices.UnboxSingle(size[index]);
                            this.fieldSizeFloats[index] = value * factor;
                            this.fieldSizeStr[index] = this.fieldSizeFloats[index].ToString("F1");
                            index++;
                        }
                        this.fieldSize.x = this.fieldSizeFloats[0] / factor;
                        this.fieldSize.y = this.fieldSizeFloats[1] / factor;
                        this.fieldSize.z = this.fieldSizeFloats[2] / factor;
                    }
                }
            } 
        } catch (Exception e) {
            Debug.Log("Exception parsing 'printer' settings: " + e + ", using defaults");
        }
        int u = 0;
		while (u < this.makerNames.Length) {
			if (this.makerNames[u] == printerMaker) {
				break;
			}
			u++;
		}
		// An unknown or missing maker name falls back to the first maker.
		this.fieldMaker.selected = (u >= this.makerNames.Length)?0:u;
		this.PrinterMakerChanged();
		this.fieldPrinter.selected = (u >= this.printerNames.Length)?0:u;
		u = 0;
		while (u < this.printerNames.Length) {
			if (this.printerNames[u] == printerType) {
				break;
			}
			u++;
		}
		// The printer choice is matched by name within the selected maker's list, falling back to
		// 0.
		this.fieldPrinter.selected = (u >= this.printerNames.Length)?0:u;
		object selectedKey = null;
		try {
			if (settings.ContainsKey("outputs")) {
				Dictionary<string, object> outputs = settings["outputs"] as Dictionary<string, object>;
				selectedKey = SettingsPane.GetDef(outputs, "selected", "localweb");
				if (outputs.ContainsKey("localweb")) {
					Dictionary<string, object> localWeb = outputs["localweb"] as Dictionary<string, object>;
					this.fieldPort = RuntimeServices.UnboxInt32(SettingsPane.GetDef(localWeb, "port", SettingsPane.DEFAULT_PORT));
				}
				if (outputs.ContainsKey("localFilePath")) {
					this.localFilePath = outputs["localFilePath"] as string;
				}
				if (outputs.ContainsKey("makerbot")) {
					Dictionary<string, object> makerbot = outputs["makerbot"] as Dictionary<string, object>;
					this.makerbotUsername = (string)SettingsPane.GetDefBlank(makerbot, "username", null);
					this.makerbotToken = (string)SettingsPane.GetDefBlank(makerbot, "token", null);
					this.makerbotFullname = (string)SettingsPane.GetDefBlank(makerbot, "fullname", null);
					// A record with a username but no full name is treated as older-format data,
					// and its token and username are cleared.
					if (this.makerbotFullname == null && this.makerbotUsername != null) {
						Debug.Log("Old settings file detected, clearing old makerbot creds");
						this.makerbotToken = this.makerbotUsername = null;
					}
				}
				if (outputs.ContainsKey("dropbox")) {
					Dictionary<string, object> dropbox = outputs["dropbox"] as Dictionary<string, object>;
					this.dropboxUsername = (string)SettingsPane.GetDefBlank(dropbox, "username", null);
					this.dropboxToken = (string)SettingsPane.GetDefBlank(dropbox, "token", null);
				}
				if (outputs.ContainsKey("googledrive")) {
					Dictionary<string, object> googleDrive = outputs["googledrive"] as Dictionary<string, object>;
					this.googleRefreshToken = (string)SettingsPane.GetDefBlank(googleDrive, "refreshToken", null);
					this.googleUsername = (string)SettingsPane.GetDefBlank(googleDrive, "username", null);
				}
				if (outputs.ContainsKey("autodesk123d")) {
					Dictionary<string, object> autodesk123D = outputs["autodesk123d"] as Dictionary<string, object>;
					this.autodesk123DSession = (string)SettingsPane.GetDefBlank(autodesk123D, "session", null);
					this.autodesk123DUsername = (string)SettingsPane.GetDefBlank(autodesk123D, "username", null);
				}
				if (outputs.ContainsKey("autodeskspark")) {
					Dictionary<string, object> autodeskSpark = outputs["autodeskspark"] as Dictionary<string, object>;
					this.autodeskSparkRefreshToken = (string)SettingsPane.GetDefBlank(autodeskSpark, "refreshToken", null);
					this.autodeskSparkUsername = (string)SettingsPane.GetDefBlank(autodeskSpark, "username", null);
				}
			} 
		} catch (Exception e) {
			Debug.Log("Exception parsing 'outputs' settings: " + e + ", using defaults");
		}
		try {
			if (settings.ContainsKey("ui")) {
				Dictionary<string, object> ui = settings["ui"] as Dictionary<string, object>;
                // Music defaults to on when the ui section or its key is missing.
                StateControl.musicPlayer.musicOn = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(ui, "musicOn", true));
			} else {
                StateControl.musicPlayer.musicOn = true;
			}
		} catch (Exception e) {
			Debug.Log("Exception parsing 'ui' settings: " + e + ", using defaults");
		}
		try {
			this.analyticsOn = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(settings, "analyticsOn", true));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'analyticsOn' settings: " + e);
		}
		try {
			this.appHasStarted = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(settings, "appHasStarted", false));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'appHasStarted' settings: " + e);
		}
		try {
			this.licenseAccepted = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(settings, "licenseAccepted", false));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'licenseAccepted' settings: " + e);
		}
		try {
			this.showedPrintHelp = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(settings, "showedPrintHelp", false));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'showedPrintHelp' settings: " + e);
		}
		try {
			this.showedRemoteHelp = RuntimeServices.UnboxBoolean(SettingsPane.GetDef(settings, "showedRemoteHelp", false));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'showedRemoteHelp' settings: " + e);
		}
		try {
			// Missing birth parts default to 0, which BirthdayHasBeenSet treats as unset.
			SettingsPane.birthDay = RuntimeServices.UnboxInt32(SettingsPane.GetDef(settings, "birthDay", 0));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'birthDay' settings: " + e);
		}
		try {
			SettingsPane.birthMonth = RuntimeServices.UnboxInt32(SettingsPane.GetDef(settings, "birthMonth", 0));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'birthMonth' settings: " + e);
		}
		try {
			SettingsPane.birthYear = RuntimeServices.UnboxInt32(SettingsPane.GetDef(settings, "birthYear", 0));
		} catch (Exception e) {
			Debug.Log("Exception parsing 'birthYear' settings: " + e);
		}
		// If no outputs section was read, selectedKey stays null, matches no key, and the
		// selection becomes 0 (localweb).
		u = 0;
		while (u < SettingsPane.OUTPUT_KEYS.Length) {
			if (RuntimeServices.EqualityOperator(SettingsPane.OUTPUT_KEYS[u], selectedKey)) {
				break;
			}
			u++;
		}
		if (this.realizer.isLocal) {
			this.fieldOutput.selected = u >= SettingsPane.OUTPUT_KEYS.Length?0:u;
		} else {
			this.fieldOutput.selected = u >= SettingsPane.OUTPUT_KEYS.Length?0:u;
		}
		// Refreshes the logger and the output UI to match the values just loaded.
		this.CheckLogMagicPort();
		this.OutputTypeChanged();
    }
    /// <summary>
    /// Creates and starts one RemoteLogger when the port equals LOG_MAGICPORT, for example a saved
    /// port of -1. Any other port stops and drops an existing logger.
    /// </summary>
    private void CheckLogMagicPort() {
		if (this.fieldPort == SettingsPane.LOG_MAGICPORT) {
			if (this.remoteLogger == null) {
				this.remoteLogger = new RemoteLogger();
				this.remoteLogger.Start();
				Debug.Log("Log upload enabled");
			}
		} else if (this.remoteLogger != null) {
			this.remoteLogger.Stop();
			this.remoteLogger = null;
			Debug.Log("Disabled remote logger");
		}
	}

    /// <summary>
    /// Top-level entries of the bundled catalogue are makers, and entries whose parent is that
    /// maker's object are its printers. Scanning the entries list that Json.Deserialize fills gives
    /// maker and printer order as the list records it, not as the dictionaries enumerate.
    /// OTHER_PRINTER is added last. On failure there are no makers and no printers.
    /// </summary>
    public virtual void LoadPrinters ()
    {
        try {
			TextAsset asset = Resources.Load<TextAsset>("Info/PrinterTypes.json");
			if (!asset) {
				throw new Exception("Failed to read PrinterTypes.json");
			}
			StreamReader reader = new StreamReader(new MemoryStream(asset.bytes));
			string json = reader.ReadToEnd();
			reader.Close();
			List<Json.EntryInfo> entries = new List<Json.EntryInfo>();
			Dictionary<string, object> root = Json.Deserialize(json, entries) as Dictionary<string, object>;
			List<string> makers = new List<string>();
			this.makerPrinters = new Dictionary<string, Dictionary<string, object>[]>();
			int makerIndex = 0;
			while (makerIndex < entries.Count) {
				if ((Dictionary<string, object>)entries[makerIndex].parent == root) {
					string makerName = entries[makerIndex].key;
					makers.Add(makerName);
					Dictionary<string, object> makerEntry = (Dictionary<string, object>)entries[makerIndex].value;
					List<Dictionary<string, object>> printers = new List<Dictionary<string, object>>();
					int printerIndex = 0;
					while (printerIndex < entries.Count) {
						if ((Dictionary<string, object>)entries[printerIndex].parent == makerEntry) {
							string printerName = entries[printerIndex].key;
							Dictionary<string, object> printerInfo = (Dictionary<string, object>)makerEntry[printerName];
							printerInfo["name"] = printerName;
							printers.Add(printerInfo);
						}
						printerIndex++;
					}
					this.makerPrinters[makerName] = printers.ToArray();
				}
				makerIndex++;
			}
			makers.Add((string)SettingsPane.OTHER_PRINTER);
			this.makerNames = makers.ToArray();
		} catch (Exception e) {
			Debug.Log("Failed to read or parse PrinterTypes.json  (" + e + "), no printers will be available");
			this.makerNames = new string[0];
			this.makerPrinters = new Dictionary<string, Dictionary<string, object>[]>();
		}
    }
    
    /// <summary>
    /// OTHER_PRINTER gives zero-length arrays, which puts OnGUI in manual size mode. Every
    /// catalogue printer needs a three-element "size" list and a "timeFactor", or the cast or
    /// lookup throws. The printer choice is reset to 0.
    /// </summary>
    private void PrinterMakerChanged()
    {
        string maker = this.makerNames[this.fieldMaker.selected];
        int count = 0;
        Dictionary<string, object>[] printers = null;
        if (!RuntimeServices.EqualityOperator(maker, SettingsPane.OTHER_PRINTER))
        {
            printers = this.makerPrinters[maker];
            count = printers.Length;
        }
        this.printerNames = new string[count];
        this.printerSizes = new Vector3[count];
        this.printerTimeFactors = new float[count];
        int index = 0;
        while (index < count)
        {
            Dictionary<string, object> printer = printers[index];
            this.printerNames[index] = (string)printer["name"];
            List<object> size = (List<object>)printer["size"];
            this.printerSizes[index] = new Vector3(RuntimeServices.UnboxSingle(size[0]), RuntimeServices.UnboxSingle(size[1]), RuntimeServices.UnboxSingle(size[2]));
            this.printerTimeFactors[index] = RuntimeServices.UnboxSingle(printer["timeFactor"]);
            index++;
        }
        this.fieldPrinter.selected = 0;
    }
    
    /// <summary>
    /// Returns def only when the key is absent; a stored null is returned as is.
    /// </summary>
    [Boo.Lang.DuckTyped()]
    private static object GetDef(Dictionary<string, object> dict, string name, object def)
    {
        object value;
        if (!dict.ContainsKey(name) )
        {
            value = def;
        }
        else
        {
            value = dict[name];
        }
        return value;
    }
        
    /// <summary>
    /// Like GetDef, but a stored empty string also gives def, so blank saved credentials load as
    /// null.
    /// </summary>
    [Boo.Lang.DuckTyped()]
    private static object GetDefBlank(Dictionary<string, object> dict, string name, object def)
    {
        object result;
        if (!dict.ContainsKey(name) )
        {
            result = def;
        }
        else
        {
            object value = dict[name];
            if (value.GetType() == typeof(string) && (string)value == string.Empty)
            {
                result = def;
            }
            else
            {
                result = value;
            }
        }
        return result;
    }

    /// <summary>
    /// A web view open on the first catch pass takes every touch, and a touch outside its rect also
    /// closes it. Otherwise the touch is caught only while the pane is open. Passes after the first
    /// are never caught.
    /// </summary>
    public override bool Touch (Finger finger, int catchOrder)
    {
        bool caught;
        if (catchOrder > 0)
        {
            caught = false;
        }
        else
        {
            if (this.webViewVisible)
            {
                if (this.webViewRect.Contains(finger.position))
                {
                    caught = true;
                }
                else
                {
                    this.HideWebView();
                    caught = true;
                }
            }
            else
            {
                caught = this.open;
            }
        }
        return caught;
    }

    /// <summary>
    /// Moving and stationary touches are always reported as handled.
    /// </summary>
    public override bool Move (Finger finger, int catchOrder)
    {
        return true;
    }

    public override bool Stationary (Finger finger, int catchOrder)
    {
        return true;
    }

    /// <summary>
    /// Closes the pane when a touch ends outside the pane's own GUITexture and outside the open
    /// printer or output list. It reports the touch as handled in every case.
    /// </summary>
    public override bool End(Finger finger, int catchOrder)
    {
        if (this.enabled && this.open && this.lastOpen && !this.GetComponent<GUITexture>().HitTest(finger.position) && !this.fieldPrinter.HitTest(finger.position) && !this.fieldOutput.HitTest(finger.position))
        {
            this.Close();
            return true;
        }
        else
            return true;
    }

    /// <summary>
    /// Also switches the ferris wheel input when one is present.
    /// </summary>
    private void EnableRealizerInput(bool enable)
    {
        if (this.realizer)
        {
            this.realizer.enableInput = enable;
            if (this.realizer.ferrisWheel) {
				this.realizer.ferrisWheel.enableInput = enable;
			}
        }
    }
    
    /// <summary>
    /// Reached from URL dispatch or from oauthTask, with URL parameters. Without access_token it
    /// picks a message: access_denied means the user declined, error_description is shown
    /// unescaped, and otherwise a generic message is used. With a token it stores it, sets a
    /// placeholder name and asks for the account display name. AuthReqDone is set on every path.
    /// </summary>
    private void DropboxOAuthHandler(string paramString)
    {
        this.HideWebView();
        this.AuthHttp = new Http();
        this.AuthReqDone = false;
        Dictionary<string, string> parameters = NetUtils.ParseURLParameters(paramString);
        if (!parameters.ContainsKey("access_token"))
        {
            if (parameters.ContainsKey("error"))
            {
                if (parameters["error"] == "access_denied")
                {
                    AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CHOOSE_CONNECT"), APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
                }
                else
                {
                    if (parameters.ContainsKey("error_description"))
                    {
                        AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"), WWW.UnEscapeURL(parameters["error_description"]));
                    }
                    else
                    {
                        AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"));
                    }
                }
            }
            else
            {
                AuthHttp.userMsg = String.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_TOKEN"));
            }
            AuthHttp.statusCode = -1;
            AuthReqDone = true;
        }
        else
        {
            // The token is kept even if the name request below fails or throws.
            dropboxToken = NetUtils.Muddle(parameters["access_token"], true);
            dropboxUsername = "(Unknown)";
            try
            {
                SimpleThreadPool.Log("Making DB account info request");
                // Builds a raw HTTP/1.1 request line by line, ending with an empty CRLF line to
                // close the headers.
                Dictionary<string, object> reply = NetUtils.JSONRequest(AuthHttp.SSLConnect(Dropbox.TOKEN_HOST, 443, Dropbox.TIMEOUT), "GET " + Dropbox.API_PATH + "account/info HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Dropbox.TOKEN_HOST + "\r\n" + "Connection: close\r\n" + "Authorization: Bearer " + NetUtils.Muddle(dropboxToken, false) + "\r\n" + "\r\n", MAX_RESPONSE);
                SimpleThreadPool.Log("Got DB info reply? " + (reply != null) + AuthHttp.Status(" (", ").", "."));
                if (reply != null && AuthHttp.statusCode == 200)
                {
                    SimpleThreadPool.Log("Got success reply, extracting name");
                    if (reply.ContainsKey("display_name"))
                    {
                        object displayName = reply["display_name"];
                        if (!(displayName is string)) displayName = RuntimeServices.Coerce(displayName, typeof(string));
                        this.dropboxUsername = (string)displayName;
                        SimpleThreadPool.Log("Got DB name: " + dropboxUsername);
                    }
                    else
                    {
                        SimpleThreadPool.Log("Unexpected: no user name in account info reply");
                    }
                }
            }
            catch (Exception e)
            {
                SimpleThreadPool.Log("Exception during Dropbox oauth: " + e);
            }
            AuthReqDone = true;
        }
    }
    
    /// <summary>
    /// Receives the redirect URL from the local OAuthServer and parses the text after "/?", so
    /// "/?code=abc" gives "code=abc". The code is exchanged for a token, and a second request
    /// fetches the user. Each failure sets userMsg and AuthReqDone and then returns.
    /// </summary>
    private void MakerbotOAuthCallback(string url)
    {
        this.HideWebView();
        AuthHttp = new Http();
        AuthReqDone = false;
        int queryIndex = url.IndexOf("/?");
        if (queryIndex == -1)
        {
            this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_MALFORMED"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), url);
            this.AuthHttp.statusCode = -1;
            this.AuthReqDone = true;
            return;
        }
        string paramString = url.Substring(queryIndex + 2);
        Dictionary<string, string> parameters = NetUtils.ParseURLParameters(paramString);
        if (!parameters.ContainsKey("code")) {
            SimpleThreadPool.Log("Makerbot auth reply had no code" + AuthHttp.Status(" (", ").", "."));
            AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_CODE"));
            AuthHttp.statusCode = -1;
            AuthReqDone = true;
            return;
        }
        try {
            Dictionary<string, object> reply = NetUtils.RESTRequest(AuthHttp.SSLConnect(Makerbot.TOKEN_HOST, 443, Makerbot.TIMEOUT), "POST " + Makerbot.TOKEN_PATH + "?code=" + parameters["code"] + "&client_id=" + Makerbot.CLIENT_ID + "&client_secret=" + NetUtils.Muddle(Makerbot.CLIENT_SECRET, false) + " HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Makerbot.TOKEN_HOST + "\r\n" + "\r\n", MAX_RESPONSE);
            SimpleThreadPool.Log("Got MB token reply? " + (reply != null) + ", status: " + this.AuthHttp.statusCode);
            if (reply != null && this.AuthHttp.statusCode == 200) {
                if (!reply.ContainsKey("access_token")) {
                    SimpleThreadPool.Log("Makerbot token reply had no access_token" + this.AuthHttp.Status(" (", ").", "."));
                    this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_TOKEN"));
                    this.AuthHttp.statusCode = -1;
                    this.AuthReqDone = true;
                    return;
                }
                object accessToken = reply["access_token"];
                object tokenString = accessToken;
                if (!(accessToken is string)) tokenString = RuntimeServices.Coerce(tokenString, typeof(string));
                this.makerbotToken = NetUtils.Muddle((string)tokenString, true);
                this.AuthHttp.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_RECEIVING");
                // This request sends the raw token from the reply, not the stored form.
                reply = NetUtils.RESTRequest(this.AuthHttp.SSLConnect(Makerbot.API_HOST, 443, Makerbot.TIMEOUT), "GET /users/me?access_token=" + accessToken + " HTTP/1.1\r\n" + "Host: " + Makerbot.API_HOST + "\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Connection: close\r\n" + "\r\n", MAX_RESPONSE);
                if (reply != null && this.AuthHttp.statusCode == 200) {
                    if (!reply.ContainsKey("name")) {
                        SimpleThreadPool.Log("Makerbot info did not contain a name" + this.AuthHttp.Status(" (", ").", "."));
                        this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_NAME"));
                        this.AuthHttp.statusCode = -1;
                        this.AuthReqDone = true;
                        return;
                    }
                    object name = reply["name"];
                    if (!(name is string)) name = RuntimeServices.Coerce(name, typeof(string));
                    this.makerbotUsername = (string)name;
                    if (!reply.ContainsKey("first_name") && !reply.ContainsKey("last_name")) {
                        this.makerbotFullname = this.MakerbotUsername;
                    } else {
                        // Joins first and last names with a space, so a reply with only first_name
                        // gives "First ".
                        this.makerbotFullname = SettingsPane.GetDef(reply, "first_name", string.Empty) + " " + SettingsPane.GetDef(reply, "last_name", string.Empty);
                    }
                } else {
                    SimpleThreadPool.Log("Makerbot user info request failed" + this.AuthHttp.Status(" (", ").", "."));
                    this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, this.AuthHttp.Status(" (", ").", "."));
                    this.AuthReqDone = true;
                    return;
                }
            } else {
                SimpleThreadPool.Log("Makerbot code for token exchange failed" + this.AuthHttp.Status(" (", ").", "."));
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, this.AuthHttp.Status(" (", ").", "."));
                this.AuthReqDone = true;
                return;
            }
        } catch (Exception e) {
            SimpleThreadPool.Log("Exception during Makerbot oauth: " + e);
        }
        this.AuthReqDone = true;
    }
    
    /// <summary>
    /// Same flow as the Makerbot handler, plus handling of an "error" parameter. The code exchange
    /// needs both an access token and a refresh token. A missing one, or any other exception,
    /// becomes an AuthHttp exception with a connection-failure message.
    /// </summary>
    private void GoogleOAuthCallback(string url)
    {
        this.HideWebView();
        AuthHttp = new Http();
        AuthReqDone = false;
        int queryIndex = url.IndexOf("/?");
        if (queryIndex == -1) {
            this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_MALFORMED"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"), url);
            this.AuthHttp.statusCode = -1;
            this.AuthReqDone = true;
            return;
        }
        string paramString = url.Substring(queryIndex + 2);
        SimpleThreadPool.Log("Google param string received");
        Dictionary<string, string> parameters = NetUtils.ParseURLParameters(paramString);
        if (parameters.ContainsKey("error")) {
            if (parameters["error"] == "access_denied") {
                SimpleThreadPool.Log("Access denied");
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CHOOSE_CONNECT"), SettingsPane.APPNAME, TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
            } else {
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, parameters["error"]);
            }
            this.AuthHttp.statusCode = -1;
            this.AuthReqDone = true;
            return;
        }
        if (!parameters.ContainsKey("code")) {
            this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_CODE"));
            this.AuthHttp.statusCode = -1;
            this.AuthReqDone = true;
            return;
        }
        // The redirect URI carries the port of the running local server, matching the one put into
        // the sign-in URL, as the OAuth2 code exchange requires.
        string redirectUri = GoogleDrive.REDIRECT_URI + ":" + this.oauthServer.ListeningPort();
        try {
            string body = "code=" + parameters["code"] + "&client_id=" + GoogleDrive.CLIENT_ID + "&client_secret=" + NetUtils.Muddle(GoogleDrive.CLIENT_SECRET, false) + "&redirect_uri=" + redirectUri + "&grant_type=authorization_code";
            Dictionary<string, object> reply = NetUtils.RESTRequest(AuthHttp.SSLConnect(GoogleDrive.TOKEN_HOST, 443, GoogleDrive.TIMEOUT), "POST " + GoogleDrive.TOKEN_PATH + " HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + GoogleDrive.TOKEN_HOST + "\r\n" + "Content-Type: application/x-www-form-urlencoded\r\n" + "\r\n", body, MAX_RESPONSE);
            SimpleThreadPool.Log("Got GD token reply? " + (reply != null) + ", status: " + this.AuthHttp.statusCode);
            string accessToken, refreshToken;
            if (reply != null && this.AuthHttp.statusCode == 200) {
                if (!reply.ContainsKey("access_token") || !reply.ContainsKey("refresh_token")) throw new Exception("Authentication reply is missing 'access_token' or 'refresh_token' parameter");
                object accessValue = reply["access_token"];
                if (!(accessValue is string)) accessValue = RuntimeServices.Coerce(accessValue, typeof(string));
                accessToken = NetUtils.Muddle((string)accessValue, true);
                object refreshValue = reply["refresh_token"];
                if (!(refreshValue is string)) refreshValue = RuntimeServices.Coerce(refreshValue, typeof(string));
                refreshToken = NetUtils.Muddle((string)refreshValue, true);
            } else {
                SimpleThreadPool.Log("Google code for token exchange failed" + this.AuthHttp.Status(" (", ").", "."));
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, this.AuthHttp.Status(" (", ").", "."));
                this.AuthReqDone = true;
                return;
            }
            this.googleToken = accessToken;
            this.googleRefreshToken = refreshToken;
            this.googleUsername = "(Anonymous User)";
            // Connects to the API host only when AuthHttp has no open connection.
            if (this.AuthHttp.connection == null) this.AuthHttp.SSLConnect(GoogleDrive.API_HOST, 443, GoogleDrive.TIMEOUT);
            reply = NetUtils.RESTRequest(this.AuthHttp, "GET " + GoogleDrive.API_PATH + "/about HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + GoogleDrive.API_HOST + "\r\n" + "Authorization: Bearer " + NetUtils.Muddle(this.googleToken, false) + "\r\n" + "\r\n", GoogleDrive.MAX_RESPONSE);
            SimpleThreadPool.Log("Got GD about reply? " + (reply != null) + ", status: " + this.AuthHttp.statusCode);
            if (reply != null && this.AuthHttp.statusCode == 200 && reply.ContainsKey("user")) {
                Dictionary<string, object> user = reply["user"] as Dictionary<string, object>;
                if (user.ContainsKey("displayName")) {
                    object displayName = user["displayName"];
                    if (!(displayName is string)) displayName = RuntimeServices.Coerce(displayName, typeof(string));
                    this.googleUsername = (string)displayName;
                }
            }
        } catch (Exception e) {
            this.AuthHttp.exception = e;
            this.AuthHttp.statusCode = -1;
            this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_CONNECT"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"));
            SimpleThreadPool.Log("Exception during Google Drive connection: " + e);
        }
        this.AuthReqDone = true;
    }
    
    /// <summary>
    /// A "tokenkey" parameter means the 123D flow, a "code" parameter means the Spark flow, and
    /// neither is an error. Spark exchanges the code for access and refresh tokens. 123D exchanges
    /// the token key for a session, which is what CurrentAuthToken later returns for this output.
    /// Both then look up a screen name, 123D falling back to "name".
    /// </summary>
    private void AutodeskOAuthHandler(string paramString)
    {
        this.HideWebView();
        AuthHttp = new Http();
        AuthReqDone = false;
        Dictionary<string, string> parameters = NetUtils.ParseURLParameters(paramString);
        bool useSpark;
        if (parameters.ContainsKey("tokenkey")) {
            useSpark = false;
        } else {
            if (!parameters.ContainsKey("code")) {
                this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123"), TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS_NO_CODE"));
                this.AuthHttp.statusCode = -1;
                this.AuthReqDone = true;
                return;
            }
            useSpark = true;
        }
        if (useSpark) {
            try {
                Dictionary<string, object> reply = NetUtils.RESTRequest(this.AuthHttp.SSLConnect(Autodesk.SPARK_API_HOST, 443, Autodesk.TIMEOUT), "POST " + Autodesk.SPARK_API_PATH + "/oauth/accesstoken HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Autodesk.SPARK_API_HOST + "\r\n" + "Authorization: Basic " + NetUtils.Muddle(Autodesk.SPARK_BASIC_KEY, false) + "\r\n" + "Content-Type: application/x-www-form-urlencoded\r\n" + "\r\n", "code=" + parameters["code"] + "&response_type=code" + "&redirect_uri=" + Autodesk.REDIRECT_URI + "&grant_type=authorization_code", MAX_RESPONSE);
                SimpleThreadPool.Log("Got AD reply? " + (reply != null) + ", status: " + this.AuthHttp.Status(" (", ").", "."));
                string accessToken, refreshToken;
                if (reply != null && this.AuthHttp.statusCode == 200) {
                    if (!reply.ContainsKey("access_token") || !reply.ContainsKey("refresh_token")) throw new Exception("Autodesk authentication reply is missing 'access_token' or 'refresh_token' parameter");
                    object accessValue = reply["access_token"];
                    if (!(accessValue is string)) accessValue = RuntimeServices.Coerce(accessValue, typeof(string));
                    accessToken = NetUtils.Muddle((string)accessValue, true);
                    object refreshValue = reply["refresh_token"];
                    if (!(refreshValue is string)) refreshValue = RuntimeServices.Coerce(refreshValue, typeof(string));
                    refreshToken = NetUtils.Muddle((string)refreshValue, true);
                } else {
                    this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, this.AuthHttp.Status(" (", ").", "."));
                    if (reply.ContainsKey("fault")) {
                        Dictionary<string, object> fault = reply["fault"] as Dictionary<string, object>;
                        if (fault.ContainsKey("faultstring")) this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, fault["faultstring"]);
                    }
                    this.AuthReqDone = true;
                    return;
                }
                this.autodeskSparkToken = accessToken;
                this.autodeskSparkRefreshToken = refreshToken;
                this.autodeskSparkUsername = "Anonymous User";
                SimpleThreadPool.Log("Spark refresh token received");
                reply = NetUtils.RESTRequest(this.AuthHttp, "GET " + Autodesk.SPARK_API_PATH + "/members HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Autodesk.SPARK_API_HOST + "\r\n" + "Authorization: Bearer " + NetUtils.Muddle(this.autodeskSparkToken, false) + "\r\n" + "Content-Type: application/x-www-form-urlencoded\r\n" + "\r\n", MAX_RESPONSE);
                SimpleThreadPool.Log("Got AD member reply? " + (reply != null) + ", status: " + this.AuthHttp.statusCode);
                if (reply != null && this.AuthHttp.statusCode == 200 && reply.ContainsKey("member")) {
                    Dictionary<string, object> member = reply["member"] as Dictionary<string, object>;
                    if (member.ContainsKey("screen_name")) {
                        object screenName = member["screen_name"];
                        if (!(screenName is string)) screenName = RuntimeServices.Coerce(screenName, typeof(string));
                        this.autodeskSparkUsername = (string)screenName;
                    }
                }
            } catch (Exception e) {
                SimpleThreadPool.Log("Exception during Autodesk Spark oauth: " + e);
            }
        } else {
            try {
                Dictionary<string, object> reply = NetUtils.RESTRequest(this.AuthHttp.SSLConnect(Autodesk.A123D_API_HOST, 443, Autodesk.TIMEOUT), "GET " + Autodesk.A123D_API_PATH + "/login/authenticatetoken?afc=" + Autodesk.A123D_AFC_CODE + "&login_secret=" + NetUtils.Muddle(Autodesk.A123D_LOGIN_SECRET, false) + "&token_key=" + parameters["tokenkey"] + " HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Autodesk.A123D_API_HOST + "\r\n" + "Content-Type: application/x-www-form-urlencoded\r\n" + "\r\n", MAX_RESPONSE);
                SimpleThreadPool.Log("Got A123D reply? " + (reply != null) + ", status: " + this.AuthHttp.Status(" (", ").", "."));
                string session;
                if (reply != null && this.AuthHttp.statusCode == 200) {
                    if (!reply.ContainsKey("session")) throw new Exception("Autodesk 123D auth reply is missing 'session' parameter");
                    object sessionValue = reply["session"];
                    if (!(sessionValue is string)) sessionValue = RuntimeServices.Coerce(sessionValue, typeof(string));
                    session = NetUtils.Muddle((string)sessionValue, true);
                } else {
                    this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, this.AuthHttp.Status(" (", ").", "."));
                    if (reply.ContainsKey("message")) this.AuthHttp.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_AUTH_FAIL_STATUS"), string.Empty, reply["message"]);
                    this.AuthReqDone = true;
                    return;
                }
                this.autodesk123DSession = session;
                SimpleThreadPool.Log("123D session received");
                this.autodesk123DUsername = "Anonymous User";
                this.AuthHttp.SSLConnect(Autodesk.A123D_API_HOST, 443, Autodesk.TIMEOUT);
                reply = NetUtils.RESTRequest(this.AuthHttp, "GET " + Autodesk.A123D_API_PATH + "/members HTTP/1.1\r\n" + "User-Agent: " + APPAGENT + "\r\n" + "Host: " + Autodesk.A123D_API_HOST + "\r\n" + "X-AFC: " + Autodesk.A123D_AFC_CODE + "\r\n" + "X-Session: " + NetUtils.Muddle(this.autodesk123DSession, false) + "\r\n" + "Content-Type: application/x-www-form-urlencoded\r\n" + "\r\n", MAX_RESPONSE);
                SimpleThreadPool.Log("Got AD member reply? " + (reply != null) + ", status: " + this.AuthHttp.statusCode);
                if (reply != null && this.AuthHttp.statusCode == 200 && reply.ContainsKey("member")) {
                    Dictionary<string, object> member = reply["member"] as Dictionary<string, object>;
                    if (member.ContainsKey("screen_name")) {
                        object screenName = member["screen_name"];
                        if (!(screenName is string)) screenName = RuntimeServices.Coerce(screenName, typeof(string));
                        this.autodesk123DUsername = (string)screenName;
                    } else if (member.ContainsKey("name")) {
                        object name = member["name"];
                        if (!(name is string)) name = RuntimeServices.Coerce(name, typeof(string));
                        this.autodesk123DUsername = (string)name;
                    }
                }
            } catch (Exception e) {
                SimpleThreadPool.Log("Exception during Autodesk 123D oauth: " + e);
            }
        }
        this.AuthReqDone = true;
    }
    
    /// <summary>
    /// Finds the OAuthServer component on first use, stops any running server and starts a new one
    /// with the callback. On failure it forgets the component and returns -1; on success it returns
    /// the listening port.
    /// </summary>
    private int StartOAuthServer(Boo.Lang.ICallable callback)
    {
        if (this.oauthServer == null)
        {
            this.oauthServer = this.GetComponent<OAuthServer>();
            if (this.oauthServer == null)
            {
                Debug.Log("No OAuthServer Component on SettingsPane, cannot perform authentication");
                return -1;
            }
        }
        int port;
        this.oauthServer.StopServer(true);
        if (!this.oauthServer.StartServer((object)callback, 1))
        {
            this.oauthServer = null;
            port = -1;
        }
        else
        {
            port = this.oauthServer.ListeningPort();
        }
        return port;
    }
    /// <summary>
    /// Works out a rect from paneOpenRect scaled to the screen, with a 0.17 margin and fixed
    /// offsets for four exact resolutions. Google Drive uses an inline web view sized to full width
    /// and twice the screen height, which Touch then guards. Other services open the system
    /// browser, so webViewVisible stays false.
    /// </summary>
    private void ShowWebView(string url)
    {
        float margin = 0.17f;
        int widthOffset = 0;
        int heightOffset = 0;
        if (Screen.width == 960 && Screen.height == 640) {
            widthOffset = -240;
            heightOffset = -400;
        } else if (Screen.width == 1334 && Screen.height == 750) {
            widthOffset = -350;
            heightOffset = -500;
        } else if (Screen.width == 1024 && Screen.height == 768) {
            widthOffset = 0;
            heightOffset = -300;
        } else if (Screen.width == 2048 && Screen.height == 1536) {
            widthOffset = -20;
            heightOffset = -550;
        }
        Rect openRect = this.paneOpenRect;
        Rect viewRect = new Rect(openRect.x * (1 - margin) * (Screen.width + widthOffset), openRect.y * (1 - margin) * (Screen.height + heightOffset), openRect.width * (1 + margin) * Screen.width, openRect.height * (1 + margin) * Screen.height);
        this.webViewRect = viewRect;
        if (this.fieldOutput.selected == SettingsPane.OUTPUT_GOOGLEDRIVE) {
            this.webViewRect = new Rect(0f, 0f, Screen.width, Screen.height * 2f);
            EtceteraAndroid.inlineWebViewShow(url, 0, 0, Screen.width, (int)(Screen.height * 2f));
            this.webViewVisible = true;
        } else {
            Application.OpenURL(url);
        }
    }
    /// <summary>
    /// Static, so the save is deferred to the next Update through saveOnNextUpdate.
    /// </summary>
    public static void SetBirthday(int day, int month, int year)
    {
        SettingsPane.birthDay = day;
        SettingsPane.birthMonth = month;
        SettingsPane.birthYear = year;
        SettingsPane.saveOnNextUpdate = true;
    }
    
    /// <summary>
    /// True only when a birth year is set and now is strictly later than midnight of the thirteenth
    /// birthday, so it turns true during that day. An unset birthday counts as not over thirteen.
    /// </summary>
    public static bool UserIsOverThirteen()
    {
        bool result;
        if (SettingsPane.BirthdayHasBeenSet())
        {
            DateTime birthday = new DateTime(SettingsPane.birthYear, SettingsPane.birthMonth, SettingsPane.birthDay);
            result = DateTime.Now.CompareTo(birthday.AddYears(13)) > 0;
        }
        else
        {
            result = false;
        }
        return result;
    }
    public virtual bool IsUserOverThirteen
    {
        get
        {
            return UserIsOverThirteen();
        }
    }
    
    public static bool BirthdayHasBeenSet()
    {
        return SettingsPane.birthYear > 0;
    }
    
    /// <summary>
    /// Settings are saved whenever the app pauses or quits.
    /// </summary>
    public virtual void OnApplicationPause()
    {
        this.SaveSettings();
    }
    
    public virtual void OnApplicationQuit()
    {
        this.SaveSettings();
    }
    
    /// <summary>
    /// Only requests the hide; Update performs it.
    /// </summary>
    public virtual void HideWebView()
    {
        this.pleaseHideWebView = true;
    }
    
    private void DoHideWebView()
    {
        EtceteraAndroid.inlineWebViewClose();
        this.webViewVisible = false;
    }
    
    public virtual string[] MakerNames
    {
        get
        {
            return this.makerNames;
        }
    }
    
    public virtual Dictionary<string, Dictionary<string, object>[]> MakerPrinters
    {
        get
        {
            return this.makerPrinters;
        }
    }
    
    public override void Main ()
    {
    }
    
    /// <summary>
    /// State of one menu. rect is the list box from the last DropDown draw and is kept after the
    /// menu closes. HitTest is true only while the menu is open and the point is inside that rect.
    /// </summary>
    [Serializable]
    public class DropState
    {
        public int selected;
        public bool open;
        public Rect rect;
        public DropState()
        {
            this.rect = new Rect(0f, 0f, 0f, 0f);
        }

        public virtual bool HitTest (Vector2 pt)
        {
            bool hit = this.open;
            if (hit)
            {
                hit = this.rect.Contains(pt);
            }
            return hit;
        }
    }

    /// <summary>
    /// Wraps an Action&lt;string&gt; so it can go where an ICallable is expected. Call passes the
    /// first argument cast to string and returns null.
    /// </summary>
    internal class StringCallback : Boo.Lang.ICallable
    {
        private readonly Action<string> handler;

        public StringCallback(Action<string> handler)
        {
            this.handler = handler;
        }

        public object Call(object[] args)
        {
            this.handler((string)args[0]);
            return null;
        }
    }
}
