/*
 * Drives the print view for the active bot. It lays the bot's parts out on build plates and
 * animates copies of them flying onto plates carried by a ferris wheel. It estimates print time
 * and weight, or a price, and hands the plates to the chosen output. Update runs every frame: it
 * reconciles the requested open flag with openState, applies mode switches requested by Touch,
 * reruns Layout when the hashed layout inputs change, and advances every curve. Per-part state
 * lives in parallel arrays that share one index with the bot's part list and with the filtered
 * structure records. Local mode packs pieces with LayoutPieces and CreateGeomArchive and then
 * serves or uploads them, while remote mode lets parts be recolored and sends one archive through
 * a Hubs3D popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Boo.Lang.Runtime;
using Hubs3D;
using Sharp;
using UnityEngine;

#pragma warning disable 168
#pragma warning disable 219


/// <summary>
/// The per-part arrays botParts, parts, anims, placements, partsColorIndex, partsColorIndexRemote,
/// printWeight, printTime, dispComplexity, baseAreas and baseVolumes share one index. Entry i
/// belongs to StateControl.activeBotControl.parts[i] and to the i-th non-floating structure record.
/// Code that reorders or filters one of these lists must do the same to all of them, or parts,
/// plates and estimates get mixed up.
/// </summary>
[System.Serializable]
public class RealizerPane : Controller, IRealizerPane
{
    /// <summary>
    /// This is the requested open state; openState is the actual one. Update compares the two every
    /// frame and calls Open or Close, so other code can open or close the view just by setting this
    /// flag.
    /// </summary>
    public bool open;
    /// <summary>
    /// Plate size in the units that LayoutPieces packs in. UpdatePlateDimensions overwrites it with
    /// the printer size times 10 whenever the settings report a different printer size, so the 100
    /// by 100 default only holds until then.
    /// </summary>
    public Vector2 plateDimensions = new Vector2(100, 100);
    /// <summary>
    /// An index into PART_SIZES and its two parallel factor tables, not a scale itself; index 2
    /// means scale 1.0. PaneHit and TogglePanesMode keep it at 1 or above in remote mode.
    /// </summary>
    public int partSize = 1;
    public bool splitByColor;
    public FerrisWheel ferrisWheel;
    public Vector3 ferrisMakePos;
    public float partScale = 1;
    public float plateHeightMargin = 10;
    public float plateHeightFactor = 0.5f;
    public Material partMaterial;
    public Material plateMaterial;
    public Color failPlateColor = Color.red;
    public float plateAnimLen = 0.5f;
    public float flyDistance = 2.0f;
    /// <summary>
    /// Target bot positions for local and remote mode. MoveBot and RestoreFerrisWheel push z back
    /// on screens wider than 4:3 before animating the bot there.
    /// </summary>
    private Vector3 botPosLocal = new Vector3(2, 3, 0);
    private Vector3 botPosRemote = new Vector3(0, 3, 0);
    public float fadeTime = 0.4f;
    public float botAlpha = 0.3f;
    public SettingsPane settings;
    public bool enableInput = true;
    public GameObject skyboxCamera;
    public Texture makeButtonGrayed;
    public Texture makeButtonRemoteGrayed;
    public PrintColorSet colorSet;
    public DrawerRoot printColorDrawer;
    public ModDrawerRoot modDrawerRoot;
    public ButtonPane modeTab;
    public GUIText modeTabPrintText;
    public GUIText modeTabOrderText;
    public ButtonPane localModeButton;
    public ButtonPane remoteModeButton;
    public GameObject hubs3Dprefab;
    [SerializeField]
    private GameObject hubs3Dgo;
    /// <summary>
    /// Current mode: true lays parts out on local build plates, false orders remotely with per-part
    /// colors. Update is the only place that changes it during use, by copying targetState.
    /// </summary>
    public bool isLocal;
    /// <summary>
    /// The mode requested by Touch. Update sees that it differs from isLocal on the next frame and
    /// performs the whole switch there.
    /// </summary>
    private bool targetState;
    private Hubs3D.Hubs3D hubs3D;
    [SerializeField]
    private GameObject printModeHelp;
    private bool showedPrintHelp;
    [SerializeField]
    private GameObject remoteModeHelp;
    private bool showedRemoteHelp;
    public double startupCost;
    public double dollarsPerCubicCentimeter;
    /// <summary>
    /// Number of bot parts captured by the last full Open. Per-part arrays are allocated with this
    /// length.
    /// </summary>
    private int numPieces;
    /// <summary>
    /// Cache from a material name, with the instance suffix removed, to its index in
    /// modDrawerRoot.paintMaterials. Only successful lookups are stored, so a name that is not
    /// found is searched for again on every call.
    /// </summary>
    private Dictionary<string, int> _matToIdx = new Dictionary<string, int>();
    /// <summary>
    /// Set by SuspendFerrisWheel and cleared by RestoreFerrisWheel. While it is true,
    /// GetBuildPlateLayout does not add its empty placeholder plate and does not gray the make
    /// button.
    /// </summary>
    private bool suspended;
    /// <summary>
    /// Hash of the values that affect the layout. Update rehashes them every frame and calls Layout
    /// when the value differs from the previous frame's; the Bump calls elsewhere change it so that
    /// the next frame relays the plates as well.
    /// </summary>
    private Hasher stateHash;
    /// <summary>
    /// Actual open state. It trails the open flag by at most one Update, and LeaveMakeMode clears
    /// it to force Open down its full rebuild path.
    /// </summary>
    private bool openState;
    /// <summary>
    /// The first child of the ferris wheel. SetupFerrisPlates clones it for every extra car and
    /// takes plateSize from its mesh bounds.
    /// </summary>
    private GameObject protoPlate;
    private Curve ferrisPosCurve;
    private float plateSize = 1;
    /// <summary>
    /// Average of the plate's x and y size relative to 100, set by SetupFerrisPlates.
    /// TweakFerrisWheel grows and moves the wheel from it, and it also widens the gap between
    /// stacked plates.
    /// </summary>
    private float plateScaleAvg = 1;
    /// <summary>
    /// Number of plates holding pieces too big to fit any plate. These plates come last in layout,
    /// and because cars carry plates in reverse layout order they occupy the first cars, which
    /// SetupFerrisPlates colors with failPlateColor.
    /// </summary>
    private int numFailPlates;
    private Color goodPlateColor;
    private Vector3 lastPrinterSize;
    /// <summary>
    /// Port the web server was last started on. EnterDownloadMode stops the server first when the
    /// settings ask for a different port.
    /// </summary>
    private int lastServerPort = -1;
    private Transform bot;
    private Curve botPosCurve;
    private SphericalInterpol botRotCurve;
    /// <summary>
    /// The bot pose from before the print view moved it. Close, SuspendFerrisWheel and TakeSnapshot
    /// put the bot back to this pose.
    /// </summary>
    private Vector3 botOrgPos;
    private Quaternion botOrgRot;
    /// <summary>
    /// Plate copies of the bot parts. CopyPart creates them only in local mode; in remote mode the
    /// entries stay null, and Update and GetGameObjectAtPos check for that.
    /// </summary>
    private Transform[] parts;
    private int[] partsColorIndex;
    /// <summary>
    /// Palette index painted onto each part by tapping in remote mode, or -1 while unpainted.
    /// Update reapplies these colors each time the view switches back to remote mode.
    /// </summary>
    private int[] partsColorIndexRemote;
    /// <summary>
    /// Layout record for each part: whether it is omitted, which plate and offset it received,
    /// whether it is rotated, and its bounds in print units.
    /// </summary>
    private PiecePlace[] placements;
    private PartAnim[] anims;
    private Transform[] botParts;
    private string[] materials;
    private GeomFileEntry[] geoms;
    private float[] printWeight;
    private float[] printTime;
    private float[] dispComplexity;
    private float[] baseAreas;
    private float[] baseVolumes;
    /// <summary>
    /// Current plates, each an array of placements, with plates that hold failed pieces after the
    /// fitted ones. Plate p is carried by car layout.Count - p - 1, so the last plate sits on car
    /// 0.
    /// </summary>
    private List<PiecePlace[]> layout;
    /// <summary>
    /// Set by Layout and cleared once an upload mode has built its uploader, so a changed layout
    /// makes the next make run build a new uploader.
    /// </summary>
    private bool layoutChanged;
    private float totalTime;
    private float totalWeight;
    private float totalArea;
    private float totalVolume;
    private float totalMaterial;
    /// <summary>
    /// True from EnterMakeMode until LeaveMakeMode, while files are served, uploaded or sent to the
    /// popup. Picking, settings and split-by-color are blocked while it is set.
    /// </summary>
    private bool makeMode;
    private int makeOutputType;
    /// <summary>
    /// Set when the view closes during a make run. LeaveMakeMode then either reopens the view or
    /// leaves the realizer, instead of only restoring the layout.
    /// </summary>
    private bool closedInMake;
    private int raycastIgnore;
    /// <summary>
    /// Time of the last Close. Update destroys the plate copies and restores materials
    /// MAX_EXIT_DELAY seconds after this time and then sets it back to 0.
    /// </summary>
    private float timeLastClosed;
    /// <summary>
    /// Time at which a cancel was first seen in progress, or 0 when none is. PaneUpdate restarts a
    /// local make run when a cancel has taken longer than CANCEL_TIMEOUT.
    /// </summary>
    private float timeCancelBegan;
    private SlidePane layoutPane;
    private SlidePane downloadPane;
    private SlidePane uploadPane;
    private SlidePane layoutPaneRemote;
    private GUITexture makeButton;
    private Rect makeButtonRect;
    private Texture makeButtonImage;
    private Texture makeButtonRemoteImage;
    private GUITexture cancelDownloadButton;
    private GUITexture cancelUploadButton;
    private GUIText timeField;
    private GUIText weightField;
    private Rect cancelButtonRect;
    /// <summary>
    /// The make and cancel button rects are read once, on the first full Open, while the buttons
    /// still sit at their authored places; moveButtonCurve later animates between the two rects.
    /// </summary>
    private bool buttonRectsValid;
    private RectInterpol moveButtonCurve;
    /// <summary>
    /// A pool with one worker that runs SendBuildPlates off the main thread. The worker sets
    /// uploadDone, and PaneUpdate polls it on the main thread.
    /// </summary>
    private SimplePool uploadThreads = new SimplePool(1);
    private Uploader uploader;
    private Http http;
    private bool uploadDone;
    private bool savingDone;
    private bool savingLocally;
    private string savingToPath = string.Empty;
    /// <summary>
    /// Auth token that the current uploader was built with. If the settings hold a different token,
    /// the next make run builds a new uploader.
    /// </summary>
    private string latestToken = string.Empty;
    private string googleToken;
    private string googleRootFolderID;
    private string autodeskSparkToken;
    /// <summary>
    /// The wheel's authored height, depth and position, captured once in Start. TweakFerrisWheel
    /// always derives from these originals, so its adjustments never build up frame after frame.
    /// </summary>
    private float ferrisOrgHeight;
    private float ferrisOrgDepth;
    private Vector3 ferrisOrgPos;
    private Vector3 ferrisTweakPos;
    private List<ArchiveEntry[]> plates;
    /// <summary>
    /// In remote mode, when true, taps paint parts with the active palette color instead of
    /// toggling them in and out.
    /// </summary>
    private bool _disablePartRemoval;
    /// <summary>
    /// Whether remote-mode parts have been snapped to the palette. Update maps them once no bot
    /// fader is moving, and RestoreAllMaterials clears the flag so the mapping runs again.
    /// </summary>
    private bool colorsMapped;
    /// <summary>
    /// Tile size given to every DisplacementMap that ReadStructureData creates.
    /// </summary>
    public static int PRINT_TILEDIM = 32;
    /// <summary>
    /// Factor from model units to the print units used for bounds, plates, areas and volumes.
    /// ComputeBounds multiplies bounds by it.
    /// </summary>
    public static float PRINT_SIZE_RATIO = 50.0f;
    /// <summary>
    /// Clearance in print units that ComputeBounds adds on each side of a piece's bounds.
    /// </summary>
    public static float PRINT_MARGIN = 1.5f;
    public static int MAX_PRINT_VERTS = 120000;
    public static int MAX_PRINT_TRIS = 200000;
    public static float PRINT_MAXEL = 0.5f;
    public static float MAXEL_GROWTH = 0.7f;
    /// <summary>
    /// Vertical offset given to every piece placed on a plate by SetupPieceFlight.
    /// </summary>
    public static float PART_Y_ADJUST = -0.08f;
    /// <summary>
    /// Seconds that a local cancel may take before PaneUpdate gives up on it and starts the make
    /// run again.
    /// </summary>
    public static float CANCEL_TIMEOUT = 15.0f;
    public static string COLOR_MATERIALS_PATH = "Materials/PrintPaint/Default";
    /// <summary>
    /// Prefix of paint material names. The color-name helpers and GetPlateFilenames cut this many
    /// characters from the front of a material name.
    /// </summary>
    public static string COLOR_MATERIALS_PREFIX = "PrintPaint_Default_";
    /// <summary>
    /// Selectable part scales, indexed by partSize. PART_SIZE_TIMEFACTORS and
    /// PART_SIZE_WEIGHTFACTORS must keep the same length and order. For example, partSize 4 means
    /// scale 1.5, print time multiplied by 2.25 and weight multiplied by 2.6.
    /// </summary>
    private static float[] PART_SIZES = new float[] { 0.5f,
                                                      0.75f,
                                                      1.0f,
                                                      1.25f,
                                                      1.5f,
                                                      1.75f,
                                                      2.0f,
                                                      2.25f,
                                                      2.5f,
                                                      2.75f,
                                                      3.0f };
    /// <summary>
    /// Print time multiplier for each entry of PART_SIZES, applied in ComputeTimeWeightEstimates.
    /// </summary>
    private static float[] PART_SIZE_TIMEFACTORS = new float[] { 0.25f,
                                                                0.55f,
                                               1.0f,
                                               1.6f,
                                               2.25f,
                                               3.2f,
                                               4.1f,
                                               5.4f,
                                               6.7f,
                                               8.0f,
                                               9.3f };
    /// <summary>
    /// Weight multiplier for each entry of PART_SIZES, applied in ComputeTimeWeightEstimates.
    /// </summary>
    private static float[] PART_SIZE_WEIGHTFACTORS = new float[] { 0.15f,
                                                                  0.45f,
                                               1.0f,
                                               1.8f,
                                               2.6f,
                                               3.8f,
                                               5.1f,
                                               6.9f,
                                               8.7f,
                                               10.5f,
                                               12.3f };
    /// <summary>
    /// Seconds after Close before Update destroys the plate copies and restores part materials.
    /// </summary>
    private static float MAX_EXIT_DELAY = 1f;

    /// <summary>
    /// Exponents that scale totalMaterial with part size. Index 0 and 1 (scales 0.5 and 0.75) use
    /// the small-size exponent: 0.5^2.7 is about 0.154, while 2.0^2.3 is about 4.92.
    /// </summary>
    private static float MATERIAL_EXPONENT = 2.3f;
    private static float MATERIAL_EXPONENT_SMALL = 2.7f;

    public virtual bool DisablePartRemoval
    {
        get { return _disablePartRemoval; }
        set { _disablePartRemoval = value; }
    }

    /// <summary>
    /// Counts placements that are not omitted. For example, 10 parts with 3 toggled off gives 7. It
    /// enables the remote make button and is passed to the logging calls.
    /// </summary>
    public virtual int NumPlaced
    {
        get
        {
            int num;
            num = 0;
            for (int i = 0; i < placements.Length; i++)
                if (!placements[i].omit) num++;
            return num;
        }
    }

    /// <summary>
    /// Summed volume of the included parts at the current scale, as computed by UpdateTotalVolume.
    /// </summary>
    public virtual float TotalVolume
    {
        get { return totalVolume; }
    }

    /// <summary>
    /// Default price inputs for ComputePriceEstimate.
    /// </summary>
    public RealizerPane()
    {
        startupCost = 5.0;
        dollarsPerCubicCentimeter = 0.5;
    }

    /// <summary>
    /// Finds a part's paint material in modDrawerRoot.paintMaterials. It always cuts the length of
    /// " (Instance)" (11 characters) off the end, whether or not that suffix is present, so shorter
    /// names make Substring throw. For example, "Red (Instance)" becomes "Red". It returns -1 when
    /// no paint material has that name.
    /// </summary>
    int GetMaterialIndexForMaterial(string materialName)
    {
        var key = materialName.Substring(0, materialName.Length - (" (Instance)").Length);
        int retVal;
        if (_matToIdx.ContainsKey(key))
            retVal = (int)_matToIdx[key];
        else
        {
            // On a cache miss it searches linearly; the first material with a matching name wins
            // and is cached.
            for (
                        int i = 0;
                        i < modDrawerRoot.paintMaterials.Length;
                        i++
            )
                if (modDrawerRoot.paintMaterials[i].name == key)
                {
                    _matToIdx.Add(key, i);
                    retVal = i;
                    return retVal;
                }
            retVal = -1;
        }
        return retVal;
    }

    /// <summary>
    /// Fills the per-part arrays for each of the numPieces bot parts: transforms, paint index,
    /// print time and weight, complexity, and a starting animation. With makeClones true each part
    /// gets a plate copy from CopyPart; otherwise parts[i] stays null, which marks remote mode for
    /// Update and for picking.
    /// </summary>
    void InitPartCollections(List<PartControl> botPartsList, bool makeClones)
    {
        int i;
        PartControl botPart;
        Transform botTransform;
        GameObject meshChild;
        GameObject buildPlateClone;
        buildPlateClone = null;
        for (
                    i = 0;
                    i < numPieces;
                    i++
        )
        {
            botPart = botPartsList[i];
            botTransform = ((Component)botPart).transform;
            botParts[i] = botTransform;
            // Parts not parented directly to the bot are skipped with a log, because their pose
            // below is measured in the bot's local space.
            if ((UnityEngine.Object)botTransform.parent != (UnityEngine.Object)((Component)this.bot).transform)
            {
                Debug.Log(("Realizer Open() failed: bot part " + ((UnityEngine.Object)botPart).name) + " not a child of top-level bot");
                continue;
            }
            meshChild = MeshUtils.GetMeshFilterChild(((Component)botPart).gameObject);
            if ((UnityEngine.Object)meshChild == (UnityEngine.Object)null)
            {
                Debug.Log(("Realizer Open() failed: neither bot part " + ((UnityEngine.Object)botPart).name) + " nor its descendants have a MeshFilter");
                continue;
            }
            partsColorIndex[i] = this.GetMaterialIndexForMaterial(((UnityEngine.Object)botPart.mesh.material).name);
            if (makeClones)
            {
                buildPlateClone = this.CopyPart(((Component)botPart).gameObject);
                parts[i] = buildPlateClone.transform;
                botPart.buildPlateClone = buildPlateClone.transform.gameObject;
            }
            else
            {
                parts[i] = null;
                botPart.buildPlateClone = null;
            }
            Displacer displacer;
            displacer = meshChild.GetComponent<Displacer>();
            float hours, mins;
            if (displacer)
            {
                printWeight[i] = displacer.weight;
                // Displacer time is read as hours.minutes. For example, 2.30 gives hours 2 and
                // mins 30, so printTime is 2*3600 + 30*60 = 9000 seconds.
                hours = Mathf.Floor(displacer.time);
                mins = (displacer.time - hours) * 100f;
                printTime[i] = hours * 3600 + mins * 60;
            }
            dispComplexity[i] = this.DisplacementComplexity(displacer);
            Vector3 position;
            // The pose is stored in bot-local space, so the fly curve follows the bot while the
            // bot moves or rotates.
            position = bot.InverseTransformPoint(meshChild.transform.position);
            Quaternion rotation;
            rotation = Quaternion.Inverse(bot.rotation) * meshChild.transform.rotation;
            PartAnim anim;
            anim = new PartAnim();
            // The first curve runs from the part's bot-local pose to the same pose, with zero
            // duration and delay, so the copy sits on its bot part until SetupPieceFlight gives it
            // a real flight.
            anim.flyCurve = new FlyBetweenCurve(bot, position, bot, position, meshChild.transform.position, rotation, rotation, 0, 0);
            anim.flyCurve.timeWarp = Interpol.SineSlowStartEnd;
            anim.partScaler = new LinearInterpol(RealizerPane.PART_SIZES[partSize]);
            // The copy starts invisible and the bot part fully visible; SetupPieceFlight later
            // fades the two in opposite directions.
            anim.partFader = new AlphaFader(buildPlateClone, partMaterial, new LinearInterpol(0), null);
            anim.botFader = new AlphaFader(((Component)botPart).gameObject, partMaterial, new LinearInterpol(1), null);
            // Tap replays this pulse when the player toggles a part by touching the bot itself.
            anim.botScaler = new Pulser(1f, 1.2f, 0.2f, 0, 0);
            // Both ends start at the bot. SetupPieceFlight compares toCoords with the new target
            // to pick the flight style and timing.
            anim.toCoords = (anim.fromCoords = bot);
            anims[i] = anim;
        }
    }
    /// <summary>
    /// Animates the bot to its mode position and to an upright rotation over 1.2 times
    /// plateAnimLen. Wide screens push z back: at 16:9 the ratio is (16/9)/(4/3) = 1.333, so z
    /// drops by 0.333*3 = 1.0.
    /// </summary>
    void MoveBot(bool local)
    {
        Vector3 botPos;
        float screenRatio;
        botPos = !local ? botPosRemote : botPosLocal;
        screenRatio = Mathf.Max(1, 1f * Util.screen.width / Util.screen.height / (4f / 3f));
        botPos.z = botPos.z - (screenRatio - 1) * 3;
        botPosCurve = new LinearInterpol(bot.position, botPos, plateAnimLen * 1.2f);
        botRotCurve = new SphericalInterpol(bot.rotation, Quaternion.identity, plateAnimLen * 1.2f);
        botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
        botRotCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    /// <summary>
    /// Has two paths. If a local make run is still active (the view was closed during it), it only
    /// fades the copies and bot back and reopens the panes. Otherwise it rebuilds everything for
    /// the active bot. Layout is not called here: the Bump and SetPartSize calls change stateHash,
    /// so the next Update lays the plates out.
    /// </summary>
    public virtual void Open()
    {
        RealizerPane cm = this;
        if (!(bool)(this.openState))
        {
            Mixpanel.LogEnterPrintView();
            StateControl.activeBotControl.UnHighlightAll(true);

            // STATUSCODES_ONLY becomes true when the layout pane's physical scaling is 1.5 or
            // more.
            NetUtils.STATUSCODES_ONLY = !(layoutPane.GetPhysicalScaling() < 1.5f);

            if (makeMode && isLocal)
            {
                int i;
                for (
                            i = 0;
                            i < RuntimeServices.GetArrayLength(anims);
                            i++
                )
                {
                    anims[i].botFader.alphaCurve.Set(0, fadeTime);
                    // Omitted parts stay hidden when the view comes back during a run.
                    anims[i].partFader.alphaCurve.Set(!(bool)((placements[i].omit)) ? 1 : 0, fadeTime);
                }
                ((Component)ferrisWheel).gameObject.SetActive(true);
                layoutPane.open = true;
                if (makeOutputType == SettingsPane.OUTPUT_LOCALWEB)
                    downloadPane.open = true;
                else
                    uploadPane.open = true;
                openState = (this.open = true);
            }
            else
            {
                // The plate size must be current before the old copies are cleared and before the
                // layout that follows.
                if (isLocal) this.UpdatePlateDimensions();
                // Destroys copies left from an earlier session before InitPartCollections makes
                // new ones.
                this.ResetParts();

                if (!StateControl.activeBot)
                {
                    Debug.Log("No active bot, not opening");
                    return;
                }

                BotControl bot;
                bot = (BotControl)StateControl.activeBot.GetComponent(typeof(BotControl));
                // An empty bot clears the open flag again, so Update does not retry Open on every
                // frame.
                if (bot.parts.Count == 0)
                {
					this.open = false;
                    return;
                }

                ferrisPosCurve.Set(ferrisTweakPos, fadeTime);
                List<PartControl> botPartsList;
                List<Dictionary<string, System.Object>> botStructs;
                List<Dictionary<string, System.Object>> filteredBotStructs;
                botPartsList = bot.parts;
                botStructs = StructureLoader.GetStructureData(bot.modelID);
                filteredBotStructs = this.FilterOutFloating((List<Dictionary<string, System.Object>>)botStructs);
                // Parts and structure records are matched by index, so a count mismatch stops
                // before any per-part array is replaced.
                if (botPartsList.Count != filteredBotStructs.Count)
                {
                    Debug.Log("Pieces and botStructs array have different lengths");
                    return;
                }
                this.bot = bot.transform;
                // If a bot animation is still running, its end pose is taken as the original.
                // Reopening during the closing animation therefore does not record a pose in
                // mid-flight.
                botOrgPos = !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.botPosCurve, null) ? this.botPosCurve.VVector3(float.PositiveInfinity) : this.bot.position;
                botOrgRot = !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.botRotCurve, null) ? this.botRotCurve.VQuaternion(float.PositiveInfinity) : this.bot.rotation;
                this.MoveBot(isLocal);

                // ReadStructureData resizes placements, geoms and materials to the filtered count,
                // which the check above made equal to numPieces.
                this.ReadStructureData(filteredBotStructs);
                numPieces = botPartsList.Count;
                botParts = new UnityEngine.Transform[numPieces];
                parts = new UnityEngine.Transform[numPieces];
                anims = new PartAnim[numPieces];
                partsColorIndex = new int[numPieces];
                partsColorIndexRemote = new int[numPieces];
                // -1 marks a part that has not been painted in remote mode.
                for (int i = 0; i < numPieces; i++)
                    partsColorIndexRemote[i] = -1;
                printWeight = new Single[numPieces];
                printTime = new Single[numPieces];
                dispComplexity = new Single[numPieces];
                this.InitPartCollections(botPartsList, isLocal);

                // Needs botParts from InitPartCollections; UpdateTotalVolume then needs the base
                // areas and volumes and the placements.
                this.ComputeBaseAreasAndVolumes();
                this.UpdateTotalVolume();
                if (!isLocal)
                {
                    this.MapPartColors();
                    this.ComputePriceEstimate();
                }

                // The rects are read only once, before moveButtonCurve has ever moved the buttons.
                if (!(bool)(this.buttonRectsValid))
                {
                    this.makeButtonRect = this.makeButton.pixelInset;
                    this.cancelButtonRect = this.cancelDownloadButton.pixelInset;
                    this.buttonRectsValid = true;
                }

                openState = (this.open = true);

                layoutPane.open = true;
                layoutPaneRemote.open = true;

                layoutPane.gameObject.SetActive(isLocal);
                layoutPaneRemote.gameObject.SetActive(!isLocal);
                if (isLocal)
                {
                    timeField = Sharp.Utils.GetComponentByName<GUIText>(layoutPane, "TimeText");
                    weightField = Sharp.Utils.GetComponentByName<GUIText>(layoutPane, "WeightText");
                }
                else
                {
                    timeField = Sharp.Utils.GetComponentByName<GUIText>(layoutPaneRemote, "TimeText");
                    weightField = Sharp.Utils.GetComponentByName<GUIText>(layoutPaneRemote, "WeightText");
                    printColorDrawer.gameObject.SetActive(true);
                    printColorDrawer.FadeIn();
                }
                this.makeButton.gameObject.SetActive(true);
                this.modeTab.gameObject.SetActive(true);
                this.localModeButton.gameObject.SetActive(true);
                this.remoteModeButton.gameObject.SetActive(true);

                // Marks the layout inputs as changed, so Update calls Layout on the next frame.
                this.stateHash.Bump();
                this.SetPartSize(partSize);
                this.PropagateNewSize();
                // Sends the current scale to the object tagged DimensionsTool.
                GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("UpdateScale", RealizerPane.PART_SIZES[partSize]);

                Inventory.global.Timeout(5, 0);

                // The print help shows only the first time; the flag is also stored in settings,
                // and Start reads it back from there.
                if (!this.showedPrintHelp)
                {
                    this.printModeHelp.SetActive(true);
                    this.showedPrintHelp = true;
                    this.settings.showedPrintHelp = true;
                }
            }
        }
    }
    /// <summary>
    /// In remote mode with a Hubs3D popup present, it only ends the make run and returns. Otherwise
    /// the bot animates back to botOrgPos, the panes close, queued paint is applied, and the copies
    /// are either scheduled for destruction or, when closing during a run, left for LeaveMakeMode.
    /// </summary>
    public virtual void Close()
    {

        if (!isLocal && hubs3D != null)
        {
            this.LeaveMakeMode(true, false);
            return;
        }

        // Remote mode includes every part again and puts back the original materials, undoing
        // transparency and palette colors before the view closes.
        if (!isLocal)
        {
            this.ToggleAllOrNoParts(false);
            this.RestoreAllMaterials();
        }

        if ((bool)(this.openState))
        {
            // Update uses this time to clean up MAX_EXIT_DELAY seconds later.
            timeLastClosed = Time.time;
            if ((bool)(this.makeMode))
            {
                if ((bool)(isLocal))
                {
                    int i;
                    for (
                                i = 0;
                                i < RuntimeServices.GetArrayLength(anims);
                                i++
                    )
                    {
                        anims[i].botFader.alphaCurve.Set(1, fadeTime);
                        anims[i].partFader.alphaCurve.Set(0, fadeTime);
                    }
                }

                // LeaveMakeMode reads this flag to reopen the view or leave the realizer when the
                // run ends.
                closedInMake = true;
                ((Component)ferrisWheel).gameObject.SetActive(false);
            }
            else
            {
                if ((bool)(isLocal))
                {
                    // Passing null flies every part back to the bot and removes all plates; the
                    // copies are destroyed after 1.5 times plateAnimLen, once their flight has
                    // ended.
                    this.SetupPieceFlight(null);
                    this.SetupFerrisPlates(null);
                    this.DestroyParts(plateAnimLen * 1.5f);
                }

                if (uploader != null)
                {
                    uploader.Close();
                    uploader = null;
                    http = null;
                }
            }

            if (this.bot != null)
            {
                // Reverses MoveBot, returning the bot to its original pose over plateAnimLen.
                botPosCurve = new LinearInterpol(bot.position, botOrgPos, plateAnimLen);
                botRotCurve = new SphericalInterpol(bot.rotation, botOrgRot, plateAnimLen);
                botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
                botRotCurve.timeWarp = Interpol.SineSlowStartEnd;
                
				// StateControl.transition stays true until Update sees both bot curves finish.
				StateControl.transition = true;
            }
            openState = (this.open = false);
            if (isLocal)
                layoutPane.open = (downloadPane.open = (uploadPane.open = false));
            else
                layoutPaneRemote.open = (downloadPane.open = (uploadPane.open = false));

			if (this.hubs3D != null)
				this.hubs3D.ClosePopup ();

            // Paint chosen while the view was open is applied to the bot parts now.
            PartControl bc;
            for (int i = 0; i < StateControl.activeBotControl.parts.Count; i++)
            {
                bc = StateControl.activeBotControl.parts[i];

                if(bc.queuedMaterial != null)
                    bc.PaintQueuedMeshRecursively(true);
            }

            this.modeTab.gameObject.SetActive(false);
            this.localModeButton.gameObject.SetActive(false);
            this.remoteModeButton.gameObject.SetActive(false);

            this.layoutPane.open = this.layoutPaneRemote.open = this.downloadPane.open = this.uploadPane.open = false;
            // The mode tab and buttons are hidden, but their open flags are set, so they show
            // fully the next time they are activated.
            this.modeTab.open = true;
            this.localModeButton.open = true;
            this.remoteModeButton.open = true;


            GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("Close");

        }
    }
    public virtual bool ClosedInMake()
    {
        return closedInMake;
    }
    /// <summary>
    /// Sums area, volume and material of the included parts at the current scale: area grows with
    /// the square of PART_SIZES, volume with the cube, and material with MATERIAL_EXPONENT. For
    /// example, baseVolume 4 at partSize 6 (scale 2.0) adds 4*8 = 32 to volume and 4*2^2.3, about
    /// 19.7, to material. It returns early until the first Open creates parts.
    /// </summary>
    void UpdateTotalVolume()
    {
        if ((Boo.Lang.Runtime.RuntimeServices.EqualityOperator(parts, null)))
        {
			return;
        }
		
		float factor;
        factor = RealizerPane.PART_SIZES[partSize];

        totalArea = 0;
        totalVolume = 0;
        totalMaterial = 0;

		float matExp;
		matExp = 0;
		// Index 0 and 1 (scales 0.5 and 0.75) use the larger exponent.
		if(this.partSize < 2)
			matExp = Mathf.Pow(factor, RealizerPane.MATERIAL_EXPONENT_SMALL);
		else
			matExp = Mathf.Pow(factor, RealizerPane.MATERIAL_EXPONENT);

        for (int i = 0; i < parts.Length; i++)
        {
            if (!((bool)(placements[i].omit)))
            {
                totalArea += (baseAreas[i] * factor * factor);
                totalVolume += (baseVolumes[i] * factor * factor * factor);
                totalMaterial += (baseVolumes[i] * matExp);
            }
        }
    }
    /// <summary>
    /// Copies the current scale into every geometry entry.
    /// </summary>
    void PropagateNewSize()
    {
        for (int i = 0; i < geoms.Length; i++)
            geoms[i].size = RealizerPane.PART_SIZES[partSize];
    }
    /// <summary>
    /// Recomputes the plates, moves the wheel's cars and the part flights to match, and refreshes
    /// the totals: time and weight in local mode, price in remote mode. It needs the ferris wheel
    /// and proto plate that Start sets up.
    /// </summary>
    void Layout()
    {
        if (!(bool)(this.ferrisWheel) || !(bool)(this.protoPlate))
        {
            Debug.Log("Setup incomplete (need Ferris Wheel and Proto Plate");
            return;
        }
        layout = this.GetBuildPlateLayout();
        this.SetupFerrisPlates(layout);
        this.SetupPieceFlight(layout);
        this.UpdateTotalVolume();
        if (isLocal) this.ComputeTimeWeightEstimates();
        if (!isLocal) this.ComputePriceEstimate();
        Debug.Log(("Total area cm2: " + totalArea) + ", total volume cm3: " + totalVolume);
        // Makes the next make run build a new uploader.
        layoutChanged = true;
        for (int i = 0; i < geoms.Length; i++)
            geoms[i].size = RealizerPane.PART_SIZES[partSize];
    }
    /// <summary>
    /// Finds a named child pane, routes its element hits to PaneHit and its post-update to
    /// PaneUpdate, and activates it. All four panes share these two handlers.
    /// </summary>
    SlidePane GetPane(string name)
    {
        SlidePane pane;
        pane = Sharp.Utils.GetComponentByName<SlidePane>(this, name);
        pane.hitHandler = this.PaneHit;
        pane.postUpdateFunc = PaneUpdate;
        pane.gameObject.SetActive(true);
        return pane;
    }
    /// <summary>
    /// One-time setup: picking mask, touch registration, wheel defaults, proto plate, panes, button
    /// textures and initial estimates. A missing ferris wheel, proto plate or settings pane logs
    /// and returns at once, leaving the later fields unset.
    /// </summary>
    public virtual void Start()
    {
        this.stateHash = new Hasher();
        // Masks every layer except Grid. The & 31 keeps the shift between 0 and 31, so if the
        // layer does not exist (-1) bit 31 is cleared instead.
        this.raycastIgnore = ~(int)(1 << (LayerMask.NameToLayer("Grid") & 31));
        TouchControl.instance.AddAfter(typeof(GUIController), this);
        if (!(bool)(ferrisWheel)) { Debug.Log("No  Ferris wheel set!"); return; }
        this.ferrisOrgPos = this.ferrisWheel.transform.position;
        this.ferrisOrgHeight = this.ferrisWheel.height;
        this.ferrisOrgDepth = this.ferrisWheel.depth;
        this.ferrisPosCurve = new LinearInterpol(this.ferrisOrgPos);
        
		IEnumerator	childEnumerator;
		Transform child;
        // GetComponentsInChildren includes the wheel's own transform, so that one is skipped and
        // the first real child becomes the proto plate.
        childEnumerator = (this.ferrisWheel.GetComponentsInChildren<Transform>(true)).GetEnumerator();
        while (childEnumerator.MoveNext())
        {
            child = childEnumerator.Current as Transform;
            if ((Boo.Lang.Runtime.RuntimeServices.EqualityOperator(child.gameObject, this.ferrisWheel.gameObject)))
                continue;
            this.protoPlate = child.gameObject;
            break;
        }


        if ((!(bool)(this.protoPlate)))
        {
            Debug.Log("Ferris wheel has no child to serve as car/plate prototype");
            return;
        }

        this.layoutPane = this.GetPane("LayoutPane");
        this.downloadPane = this.GetPane("DownloadPane");
        this.uploadPane = this.GetPane("UploadPane");
        this.layoutPaneRemote = this.GetPane("LayoutPaneRemote");
        
		if (!((bool)(this.settings)))
        {
            Debug.Log("No Settings Pane set!");
            return;
        }
        this.settings.gameObject.SetActive(true);
        this.makeButton = Sharp.Utils.GetComponentByName<GUITexture>(this.layoutPane, "MakeButton");
        this.makeButtonImage = this.makeButton.texture;
        this.cancelDownloadButton = Sharp.Utils.GetComponentByName<GUITexture>(this.downloadPane, "CancelButton");
        this.cancelUploadButton = Sharp.Utils.GetComponentByName<GUITexture>(this.uploadPane, "CancelButton");
        this.timeField = Sharp.Utils.GetComponentByName<GUIText>(this.layoutPane, "TimeText");
        this.weightField = Sharp.Utils.GetComponentByName<GUIText>(this.layoutPane, "WeightText");
        GUITexture remoteMakeButton;
        remoteMakeButton = Sharp.Utils.GetComponentByName<GUITexture>(this.layoutPaneRemote, "MakeButton");
        this.makeButtonRemoteImage = remoteMakeButton.texture;
        // Plates fall back to cyan when no plate material is set.
        this.goodPlateColor = this.plateMaterial ? this.plateMaterial.color : Color.cyan;
        
		if ((bool)(this.open))
            this.Open();
        this.SetPartSize(partSize);
        this.UpdateTotalVolume();
        this.ComputePriceEstimate();
        this.SetSplitByColor(this.splitByColor);
        // Starts aligned with isLocal, so Update does not see a pending mode switch.
        this.targetState = isLocal;
        this.showedPrintHelp = this.settings.showedPrintHelp;
        this.showedRemoteHelp = this.settings.showedRemoteHelp;
    }
    /// <summary>
    /// Shows the pane that matches isLocal and reapplies the size. Remote mode moves a size index
    /// of 0 up to 1, because index 1 is its smallest size.
    /// </summary>
    void TogglePanesMode()
    {
        RealizerPane cm = this;
        layoutPaneRemote.gameObject.SetActive(!isLocal);
        layoutPane.gameObject.SetActive(isLocal);

        if (!isLocal && partSize == 0)
            partSize = 1;

        this.SetPartSize(partSize);
        GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("UpdateScale", RealizerPane.PART_SIZES[partSize]);

        if (!isLocal)
        {
            this.UpdateTotalVolume();
            this.ComputePriceEstimate();
        }
    }
    /// <summary>
    /// Per-frame driver. Order: show the mode buttons, reconcile open with openState, apply a
    /// requested mode switch, keep remote transparency and colors, serve a mesh request, run the
    /// delayed cleanup while closed, relayout on hash change, move the wheel, bot and copies, then
    /// check for the end of a Hubs3D run.
    /// </summary>
    public virtual void Update()
    {
        RealizerPane ds = this;
        // The mode buttons reappear once settings close, unless a make run is active.
        if (!this.settings.open && !makeMode && open)
        {
            this.modeTab.gameObject.SetActive(true);
            this.localModeButton.gameObject.SetActive(true);
            this.remoteModeButton.gameObject.SetActive(true);
        }

        if (this.open && !this.openState)
        {
            if (isLocal && printColorDrawer.gameObject.activeSelf)
                printColorDrawer.gameObject.SetActive(false);

            this.Open();
        }
        else
            if (!this.open && this.openState)
            Close();

		// A mode switch requested by Touch. The sound matches the new mode, every part is included
		// again, and the bot moves to the new mode position.
		if (this.targetState != isLocal)
        {
            if(this.targetState)
                StateControl.guiAudio.Play("realizer_all_off");
            else
                StateControl.guiAudio.Play("realizer_all_on");

            isLocal = this.targetState;
            this.ToggleAllOrNoParts(false);
            this.MoveBot(isLocal);

            if (isLocal)
            {
                this.RestoreAllMaterials();
                // Local mode rebuilds the plate copies and lays them out right away instead of
                // waiting for the hash check.
                this.InitPartCollections(StateControl.activeBotControl.parts, true);
                makeButton = Sharp.Utils.GetComponentByName<GUITexture>(layoutPane, "MakeButton");
                timeField = Sharp.Utils.GetComponentByName<GUIText>(layoutPane, "TimeText");
                weightField = Sharp.Utils.GetComponentByName<GUIText>(layoutPane, "WeightText");
				this.Layout ();
                this.UpdatePlateDimensions();
                printColorDrawer.gameObject.SetActive(false);
            }
            else
            {
                // Remote mode flies the copies back, removes the plates and destroys the copies
                // once the animation ends.
                this.SetupPieceFlight(null);
                this.SetupFerrisPlates(null);
                this.DestroyParts(plateAnimLen * 1.5f);

                makeButton = Sharp.Utils.GetComponentByName<GUITexture>(layoutPaneRemote, "MakeButton");
                timeField = Sharp.Utils.GetComponentByName<GUIText>(layoutPaneRemote, "TimeText");
                weightField = Sharp.Utils.GetComponentByName<GUIText>(layoutPaneRemote, "WeightText");
                printColorDrawer.gameObject.SetActive(true);
                printColorDrawer.FadeIn();
                if (!this.showedRemoteHelp)
                {
                    this.remoteModeHelp.SetActive(true);
                    this.showedRemoteHelp = true;
                    this.settings.showedRemoteHelp = true;
                }

                // Reapplies the colors painted during an earlier remote visit.
                for(int i = 0; i < numPieces; i++)
                    if(partsColorIndexRemote[i] >= 0)
                        StateControl.activeBotControl.parts[i].SetMaterial(colorSet.GetMaterial(partsColorIndexRemote[i]));
            }

            this.TogglePanesMode();
        }

        // Remote mode has no copies, so omitted parts are shown transparent on the bot itself.
        if (this.open && !isLocal)
        {
            bool botFadersStable;
            botFadersStable = true;
            for (int i = 0; i < RuntimeServices.GetArrayLength(botParts); i++)
                if (botParts[i] != null && ((PartControl)((Component)botParts[i]).GetComponent(typeof(PartControl)) != null))
            {
                PartControl botpartControl;
                botpartControl = (PartControl)((Component)botParts[i]).GetComponent(typeof(PartControl));
                if ((placements[i].omit && !botpartControl.IsTransparent()))
                    botpartControl.MakeTransparent(1);
                if ((!(bool)(placements[i].omit) && botpartControl.IsTransparent()))
                    botpartControl.RestoreMaterial();
                // Once a part's bot fader is stable, any plate copy it still has is hidden.
                if ((!anims[i].botFader.IsStable()))
                    botFadersStable = false;
                else
                    if ((Boo.Lang.Runtime.RuntimeServices.EqualityOperator(parts[i], null)))
                    continue;
                else
                    parts[i].gameObject.SetActive(false);
            }

            // Palette mapping waits until no bot fader is moving, so colors are read from settled
            // materials.
            if(colorsMapped == false)
            { 
                if(botFadersStable)
                    this.MapPartColors();
            }

            // The remote make button is grayed while no volume is included. It only swaps between
            // the two remote textures, so it leaves other textures alone.
            if(totalVolume == 0 && makeButton.texture == makeButtonRemoteImage)
                makeButton.texture = makeButtonRemoteGrayed;
            if(totalVolume != 0 && makeButton.texture == makeButtonRemoteGrayed)
                makeButton.texture = makeButtonRemoteImage;
        }

        // Serves at most one pending mesh request per frame, even while the view is closed.
        this.HandleGeomFileEntries();
        float time;
        time = Time.time;
        if (!(bool)(this.open) && !this.makeMode)
        {
            // While closed, with no cleanup pending, the rest of the frame is skipped.
            if ((timeLastClosed == 0)) return;
            if ((time - timeLastClosed > RealizerPane.MAX_EXIT_DELAY))
            {
                this.ResetParts();
                timeLastClosed = 0;
                this.RestoreAllMaterials();
                return;
            }
        }

        this.UpdatePlateDimensions();
        int oldHash;
        oldHash = (int)(this.stateHash.hashCode);
        // Hashes the layout inputs. When the result differs from last frame's value (or a Bump
        // changed it) and the view is open in local mode, Layout runs again. For example, pressing
        // Plus changes partSize, and the next frame relays the plates.
        if (this.stateHash.Reset().Hash(partSize).Hash(splitByColor).Hash(plateHeightMargin).Hash(plateHeightFactor).Hash(plateDimensions).hashCode != oldHash && openState && isLocal)
            this.Layout();
        this.TweakFerrisWheel();
        this.ferrisWheel.transform.position = this.ferrisPosCurve.VVector3(time);
        this.ferrisWheel.Update();
        bool transitionFinished;
        transitionFinished = false;
        if (botPosCurve != null)
        {
            this.bot.position = this.botPosCurve.VVector3();
            // Each curve is dropped once its position reaches 1. The transition counts as finished
            // on the frame the second of the two curves finishes.
            if (!(this.botPosCurve.Position(time) < 1))
            {
                this.botPosCurve = null;
                if (RuntimeServices.EqualityOperator(this.botRotCurve, null))
                    transitionFinished = true;
            }
        }
        if (botRotCurve != null)
        {
            this.bot.rotation = this.botRotCurve.VQuaternion();
            if (!(this.botRotCurve.Position(time) < 1))
            {
                botRotCurve = null;
                if (RuntimeServices.EqualityOperator(botPosCurve, null))
                    transitionFinished = true;
            }
        }
        if (transitionFinished)
            StateControl.transition = false;

        if (parts != null)
        {
            GameObject[] cars;
            float[] curHeights;
            curHeights = null;
            // Car heights are normalized from 0 at the wheel bottom to 1 at the wheel's full
            // height.
            if (isLocal)
            {
                cars = ferrisWheel.GetCars();
                curHeights = new float[cars.Length];
                for (int i = 0; i < cars.Length; i++)
                    curHeights[i] = (float)((float)((this.ferrisWheel.GetCarPosition(cars[i], time).y) - this.ferrisWheel.Bottom) / this.ferrisWheel.height);
            }
            for (int i = 0; i < parts.Length; i++)
            {
                Transform part;
                Curve flyCurve;
                AlphaFader partFader;
                PiecePlace placement;
                part = parts[i];
                if (part != null)
                {
                    // A copy whose flight back to the bot has finished leaves the ferris wheel
                    // layer for layer 0.
                    if (anims[i].toCoords.GetInstanceID() == bot.GetInstanceID() && !(anims[i].flyCurve.Position(time) < 1))
                    {
                        Util.SetLayerRecursively((parts[i]).gameObject, 0);
                    }
                    flyCurve = anims[i].flyCurve;
                    part.position = flyCurve.VVector3(time);
                    part.rotation = anims[i].flyCurve.VQuaternion(time);
                    // Scale is written only when it changes.
                    if ((part.localScale != anims[i].partScaler.VVector3(time)))
                        part.localScale = anims[i].partScaler.VVector3(time);

                    partFader = anims[i].partFader;
                    partFader.UpdateValues();
                    placement = this.placements[i];
                    // Copies on plates fade with the wheel's turn: extra is 0 below height 0.175,
                    // ramps up to 1 at 0.2, stays 1 up to 0.9 and ramps back to 0 at 1.0. For
                    // example, height 0.1875 gives 0.5 and height 0.95 gives 0.5.
                    if (openState && !placement.omit && placement.plateIndex >= 0)
                    {
                        float oscPos;
                        float extra;
                        // Cars run in reverse layout order, hence the index. Remote mode uses a
                        // fixed 0.5, which lies in the range where extra is 1.
                        if (this.isLocal)
                            oscPos = curHeights[this.layout.Count - placement.plateIndex - 1];
                        else
                            oscPos = 0.5f;

                        extra = 1.0f;
                        if (oscPos >= 0.2f)
                            if (oscPos <= 0.9f)
                                extra = 1.0f;
                            else
                                extra = Mathf.Max(0, 1 - (oscPos - 0.9f) / 0.1f);
                        else
                            extra = Mathf.Max(0, (oscPos - 0.175f) / 0.025f);
                        partFader.alpha *= extra;
                        // As extra nears 1 the copy's color blends fully toward goodPlateColor.
                        partFader.color = (1 - extra) * partFader.color + extra * goodPlateColor;
                    }
                    partFader.UpdateMaterials();
                }

                Transform botPart;
                botPart = botParts[i];
                if ((Boo.Lang.Runtime.RuntimeServices.EqualityOperator(botPart, null)))
                    continue;
                if ((botPart.localScale != anims[i].botScaler.VVector3(time)))
                    botPart.localScale = anims[i].botScaler.VVector3(time);
                // In remote mode, omitted parts are handled by the transparency code above, so
                // their bot fader is not updated.
                if (isLocal || !placements[i].omit)
                    anims[i].botFader.Update();
            }
        }

        // The dimensions tool is reinitialized once the bot has settled in an open view.
        if (transitionFinished && open)
            GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("Init");

		// The popup object is gone while a remote run is active, so the run ends with the painted
		// colors kept and the layout panes are reopened.
		if (this.open && !this.isLocal && this.makeMode && this.hubs3Dgo == null)
		{
			this.LeaveMakeMode(false, true);
			this.layoutPane.open = this.layoutPaneRemote.open = true;
		}
    }

	public virtual void OnApplicationPause(bool pausing) {
	}

    /// <summary>
    /// Grows and moves the wheel for plates larger than 100 by 100, using plateScaleAvg. For
    /// example, an average of 1.5 shrinks depth by 5 (at least 2), grows height by 2 (at most 11),
    /// lowers y by 0.75 (at least -2.5) and moves z by -2.75 (at least 4). The position curve is
    /// retargeted only when the target changes, plus ferrisMakePos during make mode.
    /// </summary>
    void TweakFerrisWheel()
    {
        float heightDelta; //how much to expand or shrink the wheel vertically
        float centerDelta; //how much to push it down/up
        float depthDelta; //how much to push it away/near the user
		float plateScaleDepth;
		plateScaleDepth = (-1f + plateScaleAvg) * 10f;
		this.ferrisWheel.depth = Mathf.Max(2, this.ferrisOrgDepth - plateScaleDepth);
		heightDelta = (plateScaleAvg - 1) * 4;
		this.ferrisWheel.height = Mathf.Min(11, this.ferrisOrgHeight + heightDelta);
        centerDelta = (plateScaleAvg - 1) * 1.5f;
        float y;
        y = Mathf.Max(-2.5f, this.ferrisOrgPos.y - centerDelta);
        depthDelta = (plateScaleAvg - 1) * 5.5f;

        float z;
        z = Mathf.Max(4, this.ferrisOrgPos.z - depthDelta);
        Vector3 currFerrisTweakPos;
        currFerrisTweakPos = ferrisTweakPos;
        this.ferrisTweakPos = new Vector3(this.ferrisOrgPos.x, y, z);
        if (this.ferrisTweakPos != currFerrisTweakPos)
            if (makeMode)
                this.ferrisPosCurve.Set(ferrisTweakPos + ferrisMakePos);
            else
                this.ferrisPosCurve.Set(ferrisTweakPos);
    }

    /// <summary>
    /// Post-update hook that GetPane registers on all four panes. It animates the button rects,
    /// reports upload progress and results, and shows the local save status.
    /// </summary>
    void PaneUpdate(SlidePane pane)
    {
        if ((bool)(moveButtonCurve != null))
        {
            Rect r;
            r = moveButtonCurve.VRect();
            this.makeButton.pixelInset = r;
            this.cancelDownloadButton.pixelInset = r;
            this.cancelUploadButton.pixelInset = r;
            // The button curve is dropped once it completes.
            if (!(this.moveButtonCurve.Position(Time.time) < 1))
                this.moveButtonCurve = null;
        }

        // Upload reporting runs while the upload pane is open or an Http object still exists.
        if((this.uploadPane.open || ((null!=http))))
        {
            if(http!=null)
            {
                String bottomMsg;
                bottomMsg = null;
                // A finished upload is handled once: the uploader is closed and cleared at the end
                // of this branch, so later frames skip it.
                if(uploader!=null && uploadDone)
                {
                    int status;
                    status = http.statusCode;
                    Debug.Log("Upload done, status: "+status);
                    // An authorization failure disconnects the account in settings and reopens
                    // settings with the expired message for the current output.
                    if(status==401 || status==403)
                    {   // Auth failed
                        this.settings.Disconnect();
                        if(this.settings.OutputType==SettingsPane.OUTPUT_MAKERBOT)
                            this.settings.Show(SettingsPane.OUTPUT_MAKERBOT,
                                                    string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_EXPIRED"), SettingsPane.APPNAME, Makerbot.LIBNAME, status));
                        else
                            this.settings.Show(this.settings.OutputType, string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_EXPIRED"), SettingsPane.APPNAME, SettingsPane.OUTPUT_DESCS[this.settings.OutputType], http.Status(" (", ")", string.Empty)));
                    }
                    else if(status > 400 && status < 499)
                        this.settings.Show(this.settings.OutputType, string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_ERROR"), SettingsPane.OUTPUT_DESCS[this.settings.OutputType] + http.Status(" (", ")", string.Empty)));
                    else if(status == -1 || status == 200 || status == 201)
                    {
                        // Success (-1, 200 or 201) keeps the tokens for the next upload: the Drive
                        // token and root folder, or the Spark token and its refresh token.
                        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(uploader as GoogleDriveUploader, null))
                        {
                            GoogleDriveUploader gdUploader;
                            gdUploader = uploader as GoogleDriveUploader;
                            googleToken = gdUploader.Token;
                            googleRootFolderID = gdUploader.RootFolderID;
                        }
                        else if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(uploader as AutodeskUploader, null))
                        {
                            AutodeskUploader autoUploader;
                            autoUploader = (AutodeskUploader)uploader;
                            if(autoUploader.IsSpark)
                            {
                                autodeskSparkToken = autoUploader.AuthToken;
                                settings.SetAutodeskSparkRefreshToken(autoUploader.RefreshToken);
                            }
                        }
                    }

                    bottomMsg = http.userMsg;
                    // A goal of -1 hides the percentage from then on.
                    http.requestBytesGoal = -1;
                    uploader.Close();
                    uploader = null;
                }
                else if(uploader!=null && uploader.IsCanceling())
                {
                    bottomMsg = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELING")+this.MovingDots();
                    // The first frame of a cancel records its start time.
                    if(timeCancelBegan==0)
                        timeCancelBegan = Time.time;
                    else
										if(this.isLocal && (Time.time - timeCancelBegan > RealizerPane.CANCEL_TIMEOUT))
                    {
                        // A local cancel still running after CANCEL_TIMEOUT stops the worker and
                        // starts the make run again.
                        Debug.Log("Giving up on prior cancellation, starting a new one");
                        timeCancelBegan = 0;
                        this.LeaveMakeMode();
                        uploadThreads.StopThreads(false);
                        uploader = null;
                        this.EnterMakeMode();
                    }
                }
                else if(!string.IsNullOrEmpty(http.userMsg))
                    if(http.doDots)
                        bottomMsg = http.userMsg+this.MovingDots();
                    else
                        bottomMsg = http.userMsg;
                if(!string.IsNullOrEmpty(bottomMsg))
                {
                    GUIText textField;
                    textField = Sharp.Utils.GetComponentByName<GUIText>(this.uploadPane, "Text");
                    textField.text = bottomMsg;
                }
                GUIText percentField;
                percentField = Sharp.Utils.GetComponentByName<GUIText>(this.uploadPane, "ProgPercent");
                if(http.requestBytesGoal > 0)
                {
                    int percent;
                    // For example, 512 bytes sent of a 2048-byte goal shows 25%.
                    percent = (int)(100 * (((float)http.requestBytes)*1/((float)http.requestBytesGoal)));
                    percentField.text = percent + "%";
                    percentField.enabled = (true);
                }
                else
                    percentField.enabled = (false);
            }
        }

        // A local save shows its saving or saved message with the path and hides the percentage.
        if(((bool)(this.uploadPane.open) && (bool)(this.savingLocally)))
        {
            GUIText percentField;
            percentField = Sharp.Utils.GetComponentByName<GUIText>(this.uploadPane, "ProgPercent");
            percentField.enabled = (false);
            GUIText textField;
            textField = Sharp.Utils.GetComponentByName<GUIText>(this.uploadPane, "Text");
            if(this.savingDone)
                textField.text =(TKPLocalizationManager.Instance.GetTranslationForKey  ("REALIZER_UPLOAD_SAVED")+(" "+this.savingToPath));
            else if(!(bool)(this.savingDone))
                textField.text =(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_SAVING")+(" "+this.savingToPath));
        }
    }

    /// <summary>
    /// Appends 0 to 3 dots, chosen from the whole seconds of Time.time mod 4, so the dots grow and
    /// reset once per second. It returns an empty string once the upload is done.
    /// </summary>
    String MovingDots()
    {
        String retVal;
        if(uploadDone)
            retVal = "";
        else
        {
            int seconds, numDots;
            seconds = (int)Mathf.Floor(Time.time);
            numDots = (seconds%4);
            switch(numDots)
            {
                case 0:
                    retVal = "";
                    break;
                case 1:
                    retVal = ".";
                    break;
                case 2:
                    retVal = "..";
                    break;
                default:
                    retVal = "...";
                    break;
            }
        }
        return retVal;
    }

	/// <summary>
	/// Recomputes the plate size only when the printer size changes; for example, a printer size of
	/// 20 by 15 gives plate dimensions of 200 by 150. The new values then change the hash that
	/// Update checks.
	/// </summary>
	void UpdatePlateDimensions()
    {
        if(lastPrinterSize != settings.PrinterSize)
        {
            lastPrinterSize = settings.PrinterSize;
            this.plateDimensions.x = lastPrinterSize.x*10f;
            this.plateDimensions.y = lastPrinterSize.y*10f;
        }
    }
    /// <summary>
    /// Hides the bot parts at once and moves the wheel by ferrisMakePos over the download pane's
    /// expand time.
    /// </summary>
    void EnterMakeModeLocal()
    {
        for (int i = 0; i < RuntimeServices.GetArrayLength(anims); i++)
            anims[i].botFader.alphaCurve.Set(0);
        ferrisPosCurve.Set(ferrisTweakPos + ferrisMakePos, downloadPane.expandTime);
    }

    /// <summary>
    /// Starts a make run. Local outputs other than web download need an auth token; without one,
    /// settings open and nothing else changes. Otherwise it sets the make state, animates the make
    /// button into the cancel button, builds the archives and dispatches by mode and output type.
    /// Without a local IP only a message is shown, but make mode stays on until cancelled.
    /// </summary>
    void EnterMakeMode()
    {
        if(isLocal && settings.OutputType!= SettingsPane.OUTPUT_LOCALWEB && settings.CurrentAuthToken == null)
        {   // We don't have the required auth information
            settings.Show(settings.OutputType, settings.CurrentMessage);
            return;
        }
        makeMode = true;
        closedInMake = false;
        timeCancelBegan = 0;
        this.modeTab.open = false;
        this.localModeButton.open = false;
        this.remoteModeButton.open = false;

        if(isLocal)
            layoutPane.elemsVisible = false;
        else
            layoutPaneRemote.elemsVisible = false;

        moveButtonCurve = new RectInterpol(makeButtonRect, cancelButtonRect, downloadPane.expandTime * 1.2f);
        if(isLocal)
            this.EnterMakeModeLocal();
        List<ArchiveEntry[]> geoms;
        List<Byte[]> manifests;
        geoms = new List<ArchiveEntry[]>();
        manifests = new List<Byte[]>();
        // When splitting by color, material names are left out of the entry names, because each
        // plate's file name already carries its color.
        if(isLocal)
            this.CreateGeomArchive(this.layout, this.plateDimensions, (ArchiveEntry[])this.geoms, geoms, manifests, splitByColor ? null : materials);
        else
            this.CreateGeomArchive(geoms);

        if(settings.OutputType == SettingsPane.OUTPUT_LOCALWEB)
            this.downloadPane.open = true;
        else
            this.uploadPane.open = true;
        GUIText urlText;
        GUIText uploadText;
        urlText = Sharp.Utils.GetComponentByName<GUIText>(this.downloadPane, "URLText");
        uploadText = Sharp.Utils.GetComponentByName<GUIText>(this.uploadPane, "Text");
        string ip;
        // A null address means no network; the message goes to both the download and upload text
        // fields.
        ip = NetUtils.LocalIPAddress();
        if(ip == null)
        {
            Debug.Log("No network connection");
            http = null;
            urlText.text = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_NOCONNECTION");
            uploadText.text = urlText.text;
        }
        else
        {
            urlText.text = (uploadText.text = "");
            GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("Close");
            if(!isLocal)
            {
                StateControl.UpdateThumbnail();
                printColorDrawer.gameObject.SetActive(false);
                this.Enter3DHubsMode(geoms);
            }
            else
            {
				int outputType;
				outputType = settings.OutputType;
				if(outputType == SettingsPane.OUTPUT_LOCALWEB)
					this.EnterDownloadMode(geoms, manifests);
				else if(outputType == SettingsPane.OUTPUT_MAKERBOT)
					this.StartCoroutine(this.EnterMakerbotLibMode(geoms, manifests));
				else if(outputType == SettingsPane.OUTPUT_DROPBOX)
					this.EnterDropboxMode(geoms);
				else if(outputType == SettingsPane.OUTPUT_GOOGLEDRIVE)
					this.EnterGoogleDriveMode(geoms);
				else if(outputType == SettingsPane.OUTPUT_AUTODESK123D)
					this.StartCoroutine(this.EnterAutodeskMode(geoms, settings.OutputType));
            }
            // -1 is SleepTimeout.NeverSleep; LeaveMakeMode restores the system setting.
            Screen.sleepTimeout = -1; // Keep screen awake
        }
    }

    /// <summary>
    /// Serves every plate through this object's WebServer. Each plate gets a .zip and a .thing
    /// file, and the .thing also holds manifest.json. The plates are listed in the page template
    /// through substitution tokens. Without a WebServer component it only logs.
    /// </summary>
    void EnterDownloadMode(List<ArchiveEntry[]> geoms, List<Byte[]> manifests)
    {
        WebServer server;
        server = this.GetComponent<WebServer>();
        if(server)
        {
            Mixpanel.LogUploadStarted(splitByColor, settings.PrinterMaker, settings.PrinterType, settings.OutputTypeDesc, NumPlaced);
            this.downloadPane.open = true;
            makeOutputType = SettingsPane.OUTPUT_LOCALWEB;
            // Drops mesh requests left from an earlier run before new downloads can queue more.
            this.CancelMeshRequests();
            string listHtml;
            listHtml = "<ul>\n";
            for(int i=0; i < geoms.Count; i++)
            {
                string baseFilename;
                Dictionary<string, Byte[]> metaParts;
                ArchiveEntry[] fileEntries;
                baseFilename = this.GetPlateFilename(i);
                metaParts = new Dictionary<string, byte[]>();
                metaParts["manifest.json"] = manifests[i];

                fileEntries = geoms[i];

                // Both files are built from the same entries; only the .thing gets the manifest as
                // an extra part.
                server.SetFile(baseFilename+".zip",new ArchiveDownloadHandler(fileEntries, null));
                server.SetFile(baseFilename+".thing",new ArchiveDownloadHandler(fileEntries, metaParts));
                listHtml += (" <li>"
                         + string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_BUILD_PLATE"), (i+1), fileEntries.Length)
                                 +"<a href=\""+baseFilename+".thing\" class=\"thing\"><i>.thing</i></a> "
                                 +"<a href=\""+baseFilename+".zip\" class=\"zip\"><i>.zip</i></a>"
                         +"</li>\n");
            }
            // With more than 6 plates, two extra empty list items are added to the list.
            if(geoms.Count > 6)
                listHtml += "<li><li>";
			WebServer.FileTransmitter.SetSubstitution("@@@HEADING1@@@", 			"<a href=\"http://"+SettingsPane.APPURL+"\"><h1>"+SettingsPane.APPNAME+"</h1></a>");
			WebServer.FileTransmitter.SetSubstitution("@@@HEADING2@@@", 			TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_H2"));
			WebServer.FileTransmitter.SetSubstitution("@@@INSTRUCTIONS@@@", 		TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_INSTRUCTIONS"));
            WebServer.FileTransmitter.SetSubstitution("@@@FILELIST@@@", 			listHtml + "</ul>\n");
			WebServer.FileTransmitter.SetSubstitution("@@@COPYRIGHT@@@", 			TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_COPYRIGHT"));
			WebServer.FileTransmitter.SetSubstitution("@@@APPNAME@@@", 			SettingsPane.APPNAME);
			WebServer.FileTransmitter.SetSubstitution("@@@APPURL@@@", 				SettingsPane.APPURL);
			WebServer.FileTransmitter.SetSubstitution("@@@TITLE@@@", 				TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_HTML_TITLE"));

            GUIText urlText;
            urlText = Sharp.Utils.GetComponentByName<GUIText>(downloadPane, "URLText");
            String ip;
            ip = NetUtils.LocalIPAddress();
            // A port change stops the running server before it is started on the new port.
            if(this.lastServerPort != settings.fieldPort)
            {
                Debug.Log("Force-stopping Server");
                server.StopServer(false);
            }

            if(!server.StartServer(settings.fieldPort, 4))
            {
                urlText.text = (TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_SERVERSTART_FAIL")+(" "+settings.fieldPort+"."));
                settings.Show(SettingsPane.OUTPUT_LOCALWEB, (urlText.text+TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CANCELING")));
            }
            else
            {
                this.lastServerPort = settings.fieldPort;
                // Port 80 is left out of the URL because it is the HTTP default.
                if(settings.fieldPort != 80)
                    urlText.text = ((TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_DOWNLOAD_AT")+(" http://"+ip)+":")+settings.fieldPort);
                else
                    urlText.text = ((TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_WEB_DOWNLOAD_AT")+(" http://"))+ip);
            }
			// The counter starts from zero for this run; LeaveMakeMode logs it when the run ends.
			GeomFileEntry.numGenerated = 0;
        }
        else
            Debug.Log("*** No WebServer component on Realizer, cannot serve geometry files");
    }
    /// <summary>
    /// Only stores the plates and opens the pane; SavePlatesLocally does the work later.
    /// </summary>
    void EnterSaveLocalFileMode(List<ArchiveEntry[]> geoms, List<Byte[]> manifests)
    {
        this.uploadPane.open = true;
        plates = geoms;
    }
    /// <summary>
    /// Builds an archive for each stored plate. It sets savingLocally and savingDone around the
    /// loop so PaneUpdate shows the saving message and then the saved message, and it empties
    /// plates at the end.
    /// </summary>
    void SavePlatesLocally(string path)
    {
        string[] fileNames;
        int i;
		byte[] archive;

        fileNames = this.GetPlateFilenames();
        savingLocally = true;
        savingToPath = path;
        savingDone = false;

        for(  i = 0; i < plates.Count ; i++ )
        {
			ArchiveStreamer streamer;
			streamer = new ArchiveStreamer(plates[i], null);
			archive = streamer.GetArchive();
        }
        plates.Clear();
        savingDone = true;
    }

    /// <summary>
    /// Coroutine for the MakerbotUploader output. When a new uploader is needed it waits for the
    /// end of the frame, takes a snapshot, and builds the uploader with the manifests and the
    /// image; then it queues the upload on the worker.
    /// </summary>
    IEnumerator EnterMakerbotLibMode(List<ArchiveEntry[]> geoms, List<Byte[]> manifests)
    {
        this.uploadPane.open = true;
        this.makeOutputType = SettingsPane.OUTPUT_MAKERBOT;
        this.uploadDone = false;
        this.http = new Http();
        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.uploader == null, null) || layoutChanged || latestToken != this.settings.CurrentAuthToken)
        {
            // Waits until the frame has finished rendering before TakeSnapshot renders its own
            // image.
            yield return new WaitForEndOfFrame();
            byte[] imageBytes;
            imageBytes = this.TakeSnapshot();

            this.uploader = new MakerbotUploader(this.http, this.GetPlateBaseFilename(), geoms,
                                                this.GetPlateFilenames(), RealizerPane.PART_SIZES[this.partSize],
                                                manifests, this.settings.MakerbotUsername, this.settings.CurrentAuthToken,
                                                imageBytes, this.GetPlateBaseFilename()+".png", "image/png");
            latestToken = settings.CurrentAuthToken;
            GUIText sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
            Mixpanel.LogUploadStarted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, geoms.Count, NumPlaced, weightField.text, timeField.text, sizeLabel.text);
        }
        this.layoutChanged = false;

        // Runs on the worker: sends the plates, closes the Http object, sets uploadDone for
        // PaneUpdate, and logs completion.
        uploadThreads.EnqueueTask(() => {
            this.uploader.SendBuildPlates();
            this.http.Close();
            this.uploadDone = true;
            Mixpanel.LogUploadCompleted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, GeomFileEntry.numGenerated);
        });
    }

    /// <summary>
    /// Flags each entry of the first archive plate whose placement is omitted. It relies on the
    /// remote archive holding one entry per part, in part order.
    /// </summary>
    bool[] GetIgnoredParts(List<ArchiveEntry[]> geoms)
    {
        ArchiveEntry[] fileEntries;
        bool[] retVal;
        fileEntries = geoms[0];
        retVal = new bool[fileEntries.Length];
        for(int i = 0; i < fileEntries.Length; i++)
            if(this.placements[i].omit)
                retVal[i] = true;
        return retVal;
    }

    /// <summary>
    /// Callback from the Hubs3D popup when its upload ends; it closes every pane and clears the
    /// uploader.
    /// </summary>
    void On3DHubsUploadComplete(int partCount)
    {
        GUIText sizeLabel;
        sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
        this.layoutPane.open = this.layoutPaneRemote.open = this.downloadPane.open = this.uploadPane.open = false;
        this.uploader = null;
    }

    /// <summary>
    /// Remote make run. It instantiates the popup prefab; a BaseUploader with no files only carries
    /// the Http status. Prepare opens the popup with the single plate, the ignored parts and the
    /// names. No worker task is queued, because the popup does the upload.
    /// </summary>
    void Enter3DHubsMode(List<ArchiveEntry[]> geoms)
    {
        this.uploadPane.open = true;
        this.uploadDone = false;
        this.http = new Http();
        bool[] ignoredParts;
        ignoredParts = this.GetIgnoredParts(geoms);
        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.uploader == null, null) || layoutChanged)
        {
            this.hubs3Dgo = (GameObject)Instantiate(this.hubs3Dprefab);
            this.hubs3D = hubs3Dgo.GetComponent<Hubs3D.Hubs3D>();
            this.uploader = new BaseUploader(this.http, "",                                                    //uploader needs to know the UL status and result
                                            null, null,                                                       //but really shouldn't help with generating file
                                            0, null, null);
            this.hubs3D.Prepare(this.http, geoms[0], ignoredParts, 								//call this "Prepare" instead of "Upload" as it creates/launches the popup					
                            this.GetPlateFilenames(), (ISettingsPane)this.settings, On3DHubsUploadComplete);
            hubs3Dgo.SetActive(true);
            GUIText sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
            Mixpanel.RemotePrinting.LogRemotePrintUploadStarted("3dhubs", geoms[0].Length, sizeLabel.text, weightField.text);
        }
        this.layoutChanged = false;
    }

    /// <summary>
    /// Upload through DropboxUploader; same flow as the other upload modes, without a snapshot.
    /// </summary>
    void EnterDropboxMode(List<ArchiveEntry[]> geoms)
    {
        this.uploadPane.open = true;
        this.makeOutputType = SettingsPane.OUTPUT_DROPBOX;
        this.uploadDone = false;
        this.http = new Http();
        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.uploader == null, null) || layoutChanged || latestToken != this.settings.CurrentAuthToken)
        {
            this.uploader = new DropboxUploader(this.http, this.GetPlateBaseFilename(), geoms,
                                                this.GetPlateFilenames(), RealizerPane.PART_SIZES[this.partSize], this.settings.CurrentAuthToken);
            latestToken = settings.CurrentAuthToken;
            GUIText sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
            Mixpanel.LogUploadStarted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, geoms.Count, NumPlaced, weightField.text, timeField.text, sizeLabel.text);
        }
        this.layoutChanged = false;

        uploadThreads.EnqueueTask(() => {
            this.uploader.SendBuildPlates();
			this.http.Close();
			this.uploadDone = true;
			Mixpanel.LogUploadCompleted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, GeomFileEntry.numGenerated);
        });
    }

    /// <summary>
    /// Upload through GoogleDriveUploader, reusing the token and root folder captured after an
    /// earlier successful upload.
    /// </summary>
    void EnterGoogleDriveMode(List<ArchiveEntry[]> geoms)
    {
        this.uploadPane.open = true;
        this.makeOutputType = SettingsPane.OUTPUT_GOOGLEDRIVE;
        this.uploadDone = false;
        this.http = new Http();
        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.uploader == null, null) || layoutChanged || latestToken != this.settings.CurrentAuthToken)
        {
            this.uploader = new GoogleDriveUploader(this.http, this.GetPlateBaseFilename(), geoms,
                                                    this.GetPlateFilenames(), RealizerPane.PART_SIZES[this.partSize],
                                                    this.googleToken, this.settings.CurrentAuthToken, this.googleRootFolderID);
			GUIText sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
			Mixpanel.LogUploadStarted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, geoms.Count, NumPlaced, weightField.text, timeField.text, sizeLabel.text);
            latestToken = settings.CurrentAuthToken;
        }
        this.layoutChanged = false;

        uploadThreads.EnqueueTask(() => {
            this.uploader.SendBuildPlates();
            this.http.Close();
            this.uploadDone = true;
            Mixpanel.LogUploadCompleted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, GeomFileEntry.numGenerated);
        });
    }

    /// <summary>
    /// Coroutine for the AutodeskUploader output, with a snapshot image. isSpark starts false and
    /// stays false here, so the token passed is the settings token.
    /// </summary>
    IEnumerator EnterAutodeskMode(List<ArchiveEntry[]> geoms, int output)
    {
        this.uploadPane.open = true;
        this.makeOutputType = output;
        bool isSpark;
        isSpark = false;

        this.uploadDone = false;
        this.http = new Http();
        if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.uploader == null, null) || layoutChanged || latestToken != this.settings.CurrentAuthToken)
        {
            yield return new WaitForEndOfFrame();
            byte[] imageBytes;
            imageBytes = this.TakeSnapshot();
            string token;
            token = !isSpark ? this.settings.CurrentAuthToken : this.autodeskSparkToken;
            this.uploader = new AutodeskUploader(isSpark, this.http, this.GetPlateBaseFilename(), geoms,
                                                this.GetPlateFilenames(),
                                                RealizerPane.PART_SIZES[this.partSize],
                                                token, this.settings.CurrentAuthToken,
                                                imageBytes, this.GetPlateBaseFilename()+".png", "image/png");
            latestToken = settings.CurrentAuthToken;
            GUIText sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
            Mixpanel.LogUploadStarted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, geoms.Count, NumPlaced, weightField.text, timeField.text, sizeLabel.text);
        }
        this.layoutChanged = false;

        uploadThreads.EnqueueTask(() => {
            this.uploader.SendBuildPlates();
            this.http.Close();
            this.uploadDone = true;
            Mixpanel.LogUploadCompleted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, GeomFileEntry.numGenerated);
        });
    }

    /// <summary>
    /// Coroutine that hides the popup, marks it cancelled, stops its coroutines, destroys the
    /// component and clears the references. Half a second later it destroys the game object.
    /// Nothing happens when the object or its component is already gone.
    /// </summary>
    IEnumerator Cleanup3DHubs()
    {
        if (this.hubs3Dgo != null)
        {
            hubs3Dgo.SetActive(false);
            if(this.hubs3D != null)
            {
                this.hubs3D.IsCancelled=true;
                this.hubs3D.StopAllCoroutines();
                Destroy(this.hubs3D);
                this.hubs3D = null;
                this.http = null;
                this.uploader = null;
                yield return new WaitForSeconds(0.5f);
                Destroy(this.hubs3D);
                Destroy(this.hubs3Dgo);
                this.hubs3Dgo = null;
                this.hubs3D = null;
            }
        }
    }

    /// <summary>
    /// Puts back each bot part's own material. When paint materials exist, it then reapplies the
    /// paint index captured in InitPartCollections, or entry 17 for parts whose index was -1. It
    /// clears colorsMapped so remote mode maps the colors again.
    /// </summary>
    void RestoreAllMaterials()
    {
        for (int i = 0; i < StateControl.activeBotControl.parts.Count; i++)
        {
            PartControl botPart = StateControl.activeBotControl.parts[i];
            botPart.RestoreMaterial();

            if (((Array)modDrawerRoot.paintMaterials).Length > 0)
            {
                int matIdx = partsColorIndex[i];
                if(matIdx != -1)
                    botPart.SetMaterial(modDrawerRoot.paintMaterials[matIdx]);
                else
                    botPart.SetMaterial(modDrawerRoot.paintMaterials[17]);
            }
        }
        colorsMapped = false;
    }

    /// <summary>
    /// Snaps each bot part to the nearest palette material. An exact HSV match wins at once. When
    /// both colors have saturation they are compared by hue, and when both have zero saturation by
    /// value. Mixed pairs count as infinitely far, so if no pair is comparable the first palette
    /// entry is used. For example, part hue 0.05 against palette hues 0.0 and 0.6 picks 0.0.
    /// </summary>
    void MapPartColors()
    {
        Material[] materials;
        materials = colorSet.colorMaterials;
        for (int i = 0; i < RuntimeServices.GetArrayLength(botParts); i++)
        {
            PartControl botpartControl;
            Vector3 partHSV;
            int j;
            float nearestDist;
            Vector3 colorHSV;
            float hueDist;
            botpartControl = ((Component)botParts[i]).GetComponent<PartControl>();
            partHSV = Util.RGBToHSV(botpartControl.GetColor());
            j = 0;
            nearestDist = Mathf.Infinity;
            for (int k = 0; k < RuntimeServices.GetArrayLength(materials); k++)
            {
                colorHSV = Util.RGBToHSV(materials[k].color);
                hueDist = Mathf.Infinity;
                if (partHSV == colorHSV)
                    hueDist = -1;
                else
                    if ((partHSV[1]) != 0 && (colorHSV[1]) != 0)
                    hueDist = Mathf.Abs(((float)partHSV[0]) - ((float)colorHSV[0]));
                else
                    if ((partHSV[1]) == 0 && (colorHSV[1]) == 0)
                    hueDist = Mathf.Abs(((float)partHSV[2]) - (float)colorHSV[2]);
                if ((hueDist >= nearestDist))
                    continue;
                j = k;
                nearestDist = hueDist;
                if ((hueDist == -1))
                    break;
            }
            botpartControl.SetMaterial(materials[j], false);
        }
        colorsMapped = true;
    }

    /// <summary>
    /// Plain cancel: not closing, and remote materials are restored.
    /// </summary>
    void LeaveMakeMode()
    {
        this.LeaveMakeMode(false, false);
    }
    /// <summary>
    /// Ends a make run. closing true (used by Close) keeps the color drawer and dimensions tool
    /// closed; preserveMaterials keeps the remote colors. Then, in order: restore the UI, reopen or
    /// exit if the view was closed during the run, restore local fades and the wheel, disable the
    /// web server, restore sleep, drop pending mesh requests and cancel the uploader.
    /// </summary>
    void LeaveMakeMode(bool closing, bool preserveMaterials)
    {
        if (!isLocal)
        {
            this.StartCoroutine(this.Cleanup3DHubs());
            if(!preserveMaterials)
                this.RestoreAllMaterials();
        }

        makeMode = false;
        savingLocally = false;
        if(isLocal)
            layoutPane.elemsVisible = true;
        else
        {
            layoutPaneRemote.elemsVisible = true;
            if (!closing)
                printColorDrawer.gameObject.SetActive(true);
        }

        if (!closing)
            GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("Open");

        downloadPane.open = (uploadPane.open = false);
        moveButtonCurve = new RectInterpol(cancelButtonRect, makeButtonRect, downloadPane.expandTime * 1.2f);
        this.modeTab.open = true;
        this.localModeButton.open = true;
        this.remoteModeButton.open = true;

        // Closed during the run: an empty or missing bot resets and leaves the realizer; otherwise
        // openState is cleared so Open takes its full rebuild path now that makeMode is false.
        if ((bool)(closedInMake))
        {
            if (!StateControl.activeBotControl ||
                (bool)(StateControl.activeBotControl.isEmpty))
            {
                this.ResetParts();
                this.Close();
                StateControl.ExitRealizerMode();
            }
            else
            {
                openState = false;
                this.Open();
            }
            closedInMake = false;
        }
        else
            if (isLocal)
        {
            // Included bot parts go back to the translucent botAlpha, and omitted ones to fully
            // opaque.
            for (int i = 0; i < RuntimeServices.GetArrayLength(anims); i++)
                anims[i].botFader.alphaCurve.Set(!(bool)((placements[i].omit)) ? botAlpha : 1);
            ferrisPosCurve.Set(ferrisTweakPos, downloadPane.expandTime);
        }
        WebServer server;
        server = (WebServer)this.GetComponent(typeof(WebServer));
        if (server.IsServerRunning())
        {
            Debug.Log("Disabling webserver");
            server.disabled = true;
            // Only files served by an ArchiveStreamer handler are removed, and the server is
            // marked disabled.
            server.RemoveAllFilesMatching(delegate(String fn, Transmitter handler) { return RuntimeServices.EqualityOperator(handler.GetType(), typeof(ArchiveStreamer)); });
        }

        // -2 is SleepTimeout.SystemSetting, undoing the NeverSleep set in EnterMakeMode.
        Screen.sleepTimeout = -2;
        this.CancelMeshRequests();
        if (uploader != null)
        {
            // Cancels the uploader and its queued tasks. The canceling message stays visible while
            // PaneUpdate waits for the cancel to finish.
            this.uploader.Cancel();
            this.uploadThreads.CancelTasks();
            if (this.http != null)
                this.http.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_CANCELING_UPLOAD");
        }
			// Web download runs are logged here, since no worker task logs them.
			if (this.makeOutputType == SettingsPane.OUTPUT_LOCALWEB)
				Mixpanel.LogUploadCompleted(this.splitByColor, this.settings.PrinterMaker, this.settings.PrinterType, this.settings.OutputTypeDesc, GeomFileEntry.numGenerated);
			GeomFileEntry.numGenerated = 0;
    }

    /// <summary>
    /// Renders a 1024 by 768 PNG of the bot at its original pose from the editor camera, with the
    /// Grid, Default and Extends layers and the skybox when its camera is active. Alpha materials
    /// are switched off for the shot and then restored, and the bot's current pose is put back
    /// afterwards. With no bot it returns an empty array.
    /// </summary>
    byte[] TakeSnapshot()
    {
        byte[] retVal;
        if(!(bool)(bot))
        {
            Debug.Log("TakeSnapshot but no bot!");
            retVal = new byte[0];
        }
        else
        {
            Vector3 pos;
            Quaternion rot;
            pos = bot.position;
            rot = bot.rotation;
            this.bot.position = this.botOrgPos;
            this.bot.rotation = this.botOrgRot;

            int n;
            n = RuntimeServices.GetArrayLength(this.anims);
            bool[] wasSet;
            // Records whether each alpha material was set, so exactly those are set back after the
            // shot.
            wasSet = new bool[n];
            int i;
            for (
                        i = 0;
                        i < n;
                        i++
                )
                wasSet[i] = this.anims[i].botFader.SetAlphaMat(false);

            Material skyboxMat;
            skyboxMat = null;

            if ((bool)(skyboxCamera && skyboxCamera.activeSelf))
                skyboxMat = skyboxCamera.GetComponent<Skybox>().material;

            Vector3 cPos;
            cPos = StateControl.editorCamera.transform.position;
            Quaternion cRot;
            cRot = StateControl.editorCamera.transform.rotation;
            float zoom;
            zoom = 1;
            float imgWidth;
            imgWidth = 1024;
            float imgHeight;
            imgHeight = 768;
            int camMask;
            camMask = 1 << (LayerMask.NameToLayer("Grid") & 31) | 1 << (LayerMask.NameToLayer("Default") & 31) | 1 << (LayerMask.NameToLayer("Extends") & 31);
            Texture2D snapShot;
            snapShot =
				SnapshotCamera.TakeSnapshot(cPos, cRot, zoom, imgWidth, imgHeight, camMask, skyboxMat);
            byte[] imageBytes;
            imageBytes = snapShot.EncodeToPNG();

            this.bot.position = pos;
            this.bot.rotation = rot;

            for (
                        i = 0;
                        i < n;
                        i++
                )
                anims[i].botFader.SetAlphaMat(wasSet[i]);
            retVal = imageBytes;
        }
        return retVal;
    }
    /// <summary>
    /// Main-thread side of mesh generation. Under pendingGeomsLock it takes the oldest pending
    /// request, then outside the lock it fetches the part data and mesh from Inventory, updates the
    /// displacement map, and sets the request's first wait handle.
    /// </summary>
    void HandleGeomFileEntries()
    {
        WebServer server;
        server = this.GetComponent<WebServer>();
        if(!server)
            return;

        KeyValuePair<GeomFileEntry, ManualResetEvent[]> pending;
        pending = new KeyValuePair<GeomFileEntry, System.Threading.ManualResetEvent[]>();
        bool foundPending;
        foundPending = false;
        GeomFileEntry.pendingGeomsLock.WaitOne();
        if(GeomFileEntry.pendingGeoms.Count>0)
        {
            pending = GeomFileEntry.pendingGeoms[0];
            GeomFileEntry.pendingGeoms.RemoveAt(0);
            foundPending = true;
        }
        GeomFileEntry.pendingGeomsLock.ReleaseMutex();

        if(foundPending)
        {
            GeomFileEntry geomFile;
            ManualResetEvent[] waitHandles;
            geomFile = pending.Key;
            waitHandles = pending.Value;
            PartData data;
            data = Inventory.global.GetPartData(0, geomFile.partID);
            geomFile.mesh = Inventory.global.GetPart(0, geomFile.partID, 0, Inv.PartFlags.Apply);
            if(geomFile.dispMap != null)
            {
                geomFile.dispMap.Update();
                GCHack.Free();
            }
            waitHandles[0].Set();
        }
    }

    /// <summary>
    /// Under the lock, sets the second wait handle, not the first, on every pending request and
    /// empties the queue.
    /// </summary>
    void CancelMeshRequests()
    {
        GeomFileEntry.pendingGeomsLock.WaitOne();
        for(int i = 0; i < GeomFileEntry.pendingGeoms.Count; i++)
            GeomFileEntry.pendingGeoms[i].Value[1].Set();
        GeomFileEntry.pendingGeoms.Clear();
        GeomFileEntry.pendingGeomsLock.ReleaseMutex();
    }


    /// <summary>
    /// Builds names shaped like &lt;APPNAME&gt;_&lt;MMDD&gt;_&lt;HHmm&gt;_03_S-125_Red. The plate
    /// number appears only when there is more than one plate, with two digits up to plate 99 and
    /// three from plate 100. S- gives the scale times 100, and the color appears when splitting by
    /// color. With no layout it warns and returns an empty string.
    /// </summary>
    string GetPlateFilename(int plateIndex)
    {
        string retVal;
        if(Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.layout, null))
        {
            Debug.LogWarning("this.layout == null");
            retVal = string.Empty;
        }
        else
        {
            String numPlates;
            if(layout.Count > 1)
                numPlates = "_"+(plateIndex > 98 ? (plateIndex+1).ToString("D3") : (plateIndex+1).ToString("D2"));
            else
                numPlates = "";
            int scaleInd;
            scaleInd = (int)(float)(RealizerPane.PART_SIZES[this.partSize] * 100);
            String colorStr;
            colorStr = string.Empty;
            if(splitByColor)
            {
                // The color of the plate's first piece names the whole plate, since every plate
                // made while splitting by color holds a single material.
                colorStr = "_"+GetPartColorName(layout[plateIndex][0], materials);
                if(colorStr == "_AcidGreen")
                    colorStr = "_MintGreen";
            }
            retVal = (this.GetPlateBaseFilename()+numPlates+"_S-"+scaleInd)+colorStr;
        }
        return retVal;
    }

    /// <summary>
    /// APPNAME, then local month and day and, after an underscore, hour and minute, each with two
    /// digits.
    /// </summary>
    string GetPlateBaseFilename()
    {
        DateTime today;
		today = System.DateTime.Now;
        string timestamp;
		timestamp = (today.Month.ToString("D2")+today.Day.ToString("D2")+"_"+today.Hour.ToString("D2")+today.Minute.ToString("D2"));
        string retVal;
		retVal = ((SettingsPane.APPNAME+"_")+timestamp);

        return retVal;
    }

    /// <summary>
    /// Local mode gives one name per layout plate. Remote mode gives one name per part: the
    /// material name after COLOR_MATERIALS_PREFIX, up to the first space.
    /// </summary>
    string[] GetPlateFilenames()
    {
        string[] retVal;
        if((bool)(this.isLocal))
        {
            retVal = new String[layout.Count];
            for(int i=0; i < layout.Count; i++)
                retVal[i] = this.GetPlateFilename(i);
        }
        else
        {
            retVal = new String[geoms.Length];
            for(int i=0; i < geoms.Length; i++)
            {
                string name;
                name = StateControl.activeBotControl.parts[i].MaterialName;
                name = name.Substring(COLOR_MATERIALS_PREFIX.Length);
                name = Sharp.Utils.GetFirstFromSplit(name, ' ');
                retVal[i] = name;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Tapping a part toggles it in or out (local mode, or remote mode while removal is allowed)
    /// and returns true. Otherwise, in remote mode, tapping an included part paints it with the
    /// active color and returns false. Taps on the mode buttons, or while closed, disabled or in
    /// settings, are refused.
    /// </summary>
    public override bool Tap(Finger finger, int catchOrder)
    {
        if ((!((bool)(enableInput))
                    || ((bool)(!(bool)(this.open))
                        || ((localModeButton.Hit(finger.position))
                            || ((remoteModeButton.Hit(finger.position))
                                || ((settings.open))))))
            )
        {
            return false;
        }
        // hit[0] is the part index.
        int[] hit;
        hit = GetGameObjectAtPos(finger.position);
        if(hit != null)
        {
            int i;
            i = hit[0];
            if((bool)(isLocal || !(bool)(_disablePartRemoval))) //In local mode, toggle parts on and off if they are actually tapped
            {
                this.placements[i].omit = (!((bool)(this.placements[i].omit)));
                // hit[1] is 1 when the hit was on the bot itself, and only then does the bot part
                // pulse.
                if (hit[1] != 0)
                    this.anims[i].botScaler.Replay();
                // RecalculateThings changes the hash, so Update relays the plates on the next
                // frame.
                this.RecalculateThings();
                if(placements[i].omit)
                    StateControl.guiAudio.Play("realizer_part_off");
                else
                    StateControl.guiAudio.Play("realizer_part_on");
                return true;
            }
            // Remote painting happens only when removal is disabled; the palette index is recorded
            // so the color can be reapplied later.
            if(!isLocal && !(bool)(placements[i].omit)) //In remote mode, paint the part with the selected color
            {
                string materialName;
                materialName = ((UnityEngine.Object)StateControl.activeBotControl.parts[i].mesh.material).name;
                Mixpanel.RemotePrinting.LogColorApplied(materialName, ((UnityEngine.Object)colorSet.GetActiveMaterial()).name);
                StateControl.activeBotControl.parts[i].SetMaterial(colorSet.GetActiveMaterial());
                partsColorIndexRemote[i] = colorSet.GetActiveIndex();
                StateControl.guiAudio.Play("color_tap");
            }
        }
        return false;
    }

    /// <summary>
    /// Claims the touch when the mode button for the other mode is hit, which only requests the
    /// switch. It is refused while help or settings are showing.
    /// </summary>
    public override bool Touch(Finger finger, int catchOrder)
    {
        if(  (  !this.enableInput 
                || !this.open 
                || this.printModeHelp.activeInHierarchy 
                || this.remoteModeHelp.activeInHierarchy 
                || this.settings.open 
             ))
            return false;

        bool ret;
        ret = false;
        if(!isLocal  && localModeButton.Hit(finger.position))
        {
            ret = true;
        }
        else if(isLocal  && remoteModeButton.Hit(finger.position))
        {
            ret = true;
        }
        if(ret)
        {
            // Update carries out the switch on the next frame; the tab texture and the colors of
            // the two tab labels are swapped right away.
            targetState=!isLocal;
            Mixpanel.RemotePrinting.RemotePrintToggled(!this.targetState);
            this.modeTab.ToggleTexture();
            var tmp = this.modeTabPrintText.color;
            this.modeTabPrintText.color = this.modeTabOrderText.color;
            this.modeTabOrderText.color = tmp;
            return true;
        }
        // Otherwise the touch is claimed only when a part lies under it: a bot part or plate copy
        // in local mode, any part control in remote mode.
        return isLocal ? GetGameObjectAtPos(finger.position) != null : Util.GetPartControlAtScreenPoint(finger.position)!=null;
    }

    /// <summary>
    /// Keeps the touch while it may still end as a tap.
    /// </summary>
    public override bool Move(Finger finger, int catchOrder)
    {    
        return finger.PotentialTap();
    }

    public override bool Stationary(Finger finger, int catchOrder)
    {    
        return finger.PotentialTap();
    }

    /// <summary>
    /// Casts two rays: from the main camera against bot parts, then from the wheel camera against
    /// plate copies. Returns {index, 1} or {index, 0}, or null when disabled, closed, in make mode
    /// or when nothing is hit.
    /// </summary>
    public virtual int[] GetGameObjectAtPos(Vector2 position)
    {
        if(!(bool)(enabled) || !(bool)(this.openState) || this.makeMode)
            return null;
        for(int i=0; i < 2;i++)
        {
			Ray ray;
            Camera cam;
            cam = (i==0) ? Camera.main : this.ferrisWheel.ferrisCamera;

            if(!(bool)(cam))
                continue;
            ray = cam.ScreenPointToRay((Vector3)position);
            RaycastHit hit;
            hit = new RaycastHit();
            Collider wheelCollider;
            wheelCollider = ferrisWheel.GetComponent<Collider>();

            bool wheelCollEnabled;
            wheelCollEnabled = wheelCollider.enabled;
            // The wheel's own collider is switched off for the ray so it does not block hits, and
            // restored on both paths.
            wheelCollider.enabled = false;

            if(!(bool)(Physics.Raycast(ray, out hit, 100.0f, raycastIgnore))
               || hit.collider==null
               || hit.collider.gameObject == null 
               || hit.collider.gameObject.transform==null)
            {
                wheelCollider.enabled = wheelCollEnabled;
                continue;
            }
            GameObject hitObj;
            hitObj = hit.collider.gameObject;
            wheelCollider.enabled = wheelCollEnabled;
            if(!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(hitObj, null))
            {
                for (int j=0; j < this.botParts.Length;j++)
                {
                    if(botParts[j]!=null)
                    {
                        if(i==0 && botParts[j].transform==hitObj.transform)
                        {
                            return new int[]{j,1};
                        }
                        // In remote mode parts[j] is null, so a wheel-camera hit skips it there.
                        if(i==1 && parts[j]!=null && parts[j].transform==hitObj.transform)
                        {
                            return new int[]{j,0};
                        }
                    }
                }
            }
        }
        return null;
    }


    /// <summary>
    /// Sets omit on every placement (true omits all) and changes the hash so the plates are relaid.
    /// </summary>
    public virtual void ToggleAllOrNoParts(bool noParts)
    {
        for (int i = 0; i < RuntimeServices.GetArrayLength(placements); i++)
            placements[i].omit = noParts;
        this.stateHash.Bump();
    }

    /// <summary>
    /// After a size or inclusion change, updates the geometry scale, the totals and the price, and
    /// changes the hash so the plates are relaid.
    /// </summary>
    void RecalculateThings()
    {
        this.PropagateNewSize();
        this.UpdateTotalVolume();
        this.ComputePriceEstimate();
        this.stateHash.Bump();
    }

    /// <summary>
    /// Handles pane element names and returns true when an element is consumed. Every element is
    /// ignored while help or settings are showing.
    /// </summary>
    public virtual bool PaneHit(SlidePane pane, string elem)
    {
        if ((bool)(printModeHelp.activeInHierarchy || remoteModeHelp.activeInHierarchy || settings.open))
            return false;

        bool isChanged;
        isChanged = false;
        // Plus stops at the last index, 10.
        if(elem == "Plus" && partSize < RuntimeServices.GetArrayLength(RealizerPane.PART_SIZES)-1)
        {
            this.SetPartSize(partSize+1);
            GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("UpdateScale", RealizerPane.PART_SIZES[partSize]);
            StateControl.guiAudio.Play("realizer_zoom_in");
            isChanged = true;
        }
        if(elem == "Minus")
        {
            // Minus stops at index 0 in local mode and at index 1 in remote mode, so in remote
            // mode at index 1 it does nothing.
            if((bool)(isLocal && !((bool)((partSize==0))))
               || (bool)(!isLocal && !((bool)((partSize==1))))) //smallest piece in remote mode
            {
                this.SetPartSize(partSize-1);
				GameObject.FindGameObjectWithTag("DimensionsTool").SendMessage("UpdateScale", RealizerPane.PART_SIZES[partSize]);
				StateControl.guiAudio.Play("realizer_zoom_out");
				isChanged = true;
            }
        }
        if(isChanged)
        {
            this.RecalculateThings();
            return true;
        }
        if(elem == "AllParts" || elem == "NoParts")
        {
            this.ToggleAllOrNoParts(elem == "NoParts");
			if(elem == "NoParts")
				StateControl.guiAudio.Play("realizer_all_off");
			else
				StateControl.guiAudio.Play("realizer_all_on");
			
			return true;
        }
        if(elem == "SplitByColor" && !makeMode)
        {
            this.SetSplitByColor(!splitByColor);
			if(splitByColor)
				StateControl.guiAudio.Play("realizer_sort_on");
			else
				StateControl.guiAudio.Play("realizer_sort_off");
			return true;
        }
        if(elem == "Settings" && !makeMode)
        {
            settings.Open();
            return true;
        }
        // Local make needs a non-empty first plate; the empty placeholder plate from
        // GetBuildPlateLayout keeps it blocked.
        if(elem == "MakeButton" && isLocal && !makeMode && layout.Count > 0 && Boo.Lang.Runtime.RuntimeServices.GetArrayLength(layout[0]) > 0)
        {
            this.EnterMakeMode();
            StateControl.guiAudio.Play("realizer_download");
            return true;
        }
        if(elem == "MakeButton" && !isLocal && NumPlaced > 0)
        {
            this.EnterMakeMode();
            StateControl.guiAudio.Play("realizer_download");
            return true;
        }
        if(elem == "CancelButton" && makeMode)
        {
            this.LeaveMakeMode(false, true);
            StateControl.guiAudio.Play("realizer_click");
            return true;
        }
        // Help shows the overlay for the current mode but still returns false.
        if(elem == "Help" && !makeMode)
        {
			if(isLocal)
			{
				Mixpanel.RemotePrinting.LogLocalPrintHelpShown();
            	this.printModeHelp.SetActive(true);
			}
			else
			{
				Mixpanel.RemotePrinting.LogRemotePrintHelpShown();
				this.remoteModeHelp.SetActive(true);
			}
        }
        return false;
    }

    /// <summary>
    /// Builds plates from the placements. Without splitting by color it runs LayoutPieces once.
    /// With splitting it runs once per material and offsets plate indices so they stay unique.
    /// Failed plates are appended after all fitted ones and renumbered to follow them. If no plates
    /// result and the wheel is not suspended, one empty placeholder plate is added.
    /// </summary>
    List<PiecePlace[]> GetBuildPlateLayout()
    {
        List<PiecePlace[]> ret;
        List<PiecePlace[]> failedPlates;
        ret = null;
        failedPlates = null;
		if((!(bool)(this.splitByColor)))
        {
			List<List<PiecePlace[]>> result;
			result = RealizerPane.LayoutPieces(this.placements, this.plateDimensions, RealizerPane.PART_SIZES[this.partSize], true);
            ret = result[0];
            failedPlates = result[1];
        }
        else
        {
			// Groups placements by material name, in part order.
			Dictionary<string, System.Collections.Generic.List<PiecePlace>> materialSplitMap;
			materialSplitMap = new Dictionary<string, System.Collections.Generic.List<PiecePlace>>();
			for (
                        int i = 0;
                        i < this.placements.Length;
                        i++
            )
            {
                string matName;
                matName = materials[i];
                if(!materialSplitMap.ContainsKey(matName))
                    materialSplitMap[matName] = new System.Collections.Generic.List<PiecePlace>();
                materialSplitMap[matName].Add(this.placements[i]);
            }
			ret = new List<PiecePlace[]>();
            failedPlates = new List<PiecePlace[]>();

            IEnumerator keyEnumerator;
            keyEnumerator = (materialSplitMap.Keys).GetEnumerator();
            while (keyEnumerator.MoveNext())
            {
                string matName;
                matName = keyEnumerator.Current as string;
                int firstNewPlateIndex;
                // Offsets each group's indices. For example, if red fills plates 0 and 1, blue's
                // plate 0 becomes plate 2.
                firstNewPlateIndex = ret.Count;
                int firstNewFailedIndex;
                firstNewFailedIndex = failedPlates.Count;
				System.Collections.Generic.List<PiecePlace> newTypePieces;
				newTypePieces = (System.Collections.Generic.List<PiecePlace>)materialSplitMap[matName];
				List<List<PiecePlace[]>> layoutResults;
				layoutResults = RealizerPane.LayoutPieces(newTypePieces.ToArray(), this.plateDimensions, RealizerPane.PART_SIZES[this.partSize], true);
                IEnumerator plateEnumerator;
                plateEnumerator = (layoutResults[0]).GetEnumerator();
                while (plateEnumerator.MoveNext())
                {
                    PiecePlace[] plate;
                    plate = plateEnumerator.Current as PiecePlace[];
                    for (
                            int i = 0;
                            i < RuntimeServices.GetArrayLength(plate);
                            i++
                )
                        ((PiecePlace)plate[i]).plateIndex = ((PiecePlace)plate[i]).plateIndex + firstNewPlateIndex;
                }
                plateEnumerator = (layoutResults[1]).GetEnumerator();
                while (plateEnumerator.MoveNext())
                {
                    PiecePlace[] failedPlate;
                    failedPlate = plateEnumerator.Current as PiecePlace[];
                    for (
                            int i = 0;
                            i < RuntimeServices.GetArrayLength(failedPlate);
                            i++
                )
                    {
                        ((PiecePlace)failedPlate[i]).plateIndex = ((PiecePlace)failedPlate[i]).plateIndex + firstNewFailedIndex;
                    }
                }
                ret.AddRange(layoutResults[0]);
                failedPlates.AddRange(layoutResults[1]);
            }
        }

        this.numFailPlates = (int)failedPlates.Count;
        List<PiecePlace[]> retv;
        retv = ret;
        // Failed plates are numbered after the fitted ones; with 3 fitted plates, failed plate 0
        // becomes plate 3.
        IEnumerator failedEnumerator;
        failedEnumerator = (failedPlates).GetEnumerator();
        while (failedEnumerator.MoveNext())
        {
            PiecePlace[] plate;
            plate = failedEnumerator.Current as PiecePlace[];
            for (
                    int i = 0;
                    i < RuntimeServices.GetArrayLength(plate);
                    i++
            )
            {
                ((PiecePlace)plate[i]).plateIndex = ((PiecePlace)plate[i]).plateIndex + ret.Count;
            }
        }
        retv.AddRange(failedPlates);
        // No plates and not suspended: an empty placeholder plate keeps the wheel and indexing
        // valid, and the make button is grayed.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(retv.Count, 0) && !this.suspended)
        {
            retv.Add(new PiecePlace[0]);
            this.makeButton.gameObject.GetComponent<GUITexture>().texture = this.makeButtonGrayed;
        }
        else
            this.makeButton.gameObject.GetComponent<GUITexture>().texture = this.makeButtonImage;
        return retv;
    }
    /// <summary>
    /// Takes every part off the plates: omits all, flies the copies back, removes the plates and
    /// returns the bot to its original pose. suspended keeps GetBuildPlateLayout from adding its
    /// placeholder plate.
    /// </summary>
    public virtual void SuspendFerrisWheel()
    {
        ToggleAllOrNoParts(true);
        this.SetupPieceFlight(null);
        this.SetupFerrisPlates(null);
        if (bot != null)
        {
            botPosCurve = new LinearInterpol(bot.position, botOrgPos, plateAnimLen);
            botRotCurve = new SphericalInterpol(bot.rotation, botOrgRot, plateAnimLen);
            botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
            botRotCurve.timeWarp = Interpol.SineSlowStartEnd;
            StateControl.transition = true;
        }
        suspended = true;
    }
    /// <summary>
    /// Reverses SuspendFerrisWheel: relays and flies the parts, includes every part again, and
    /// moves the bot to its local position. The layout is built before the parts are included
    /// again; ToggleAllOrNoParts then changes the hash, so Update relays with the parts included if
    /// the view is open in local mode.
    /// </summary>
    public virtual void RestoreFerrisWheel()
    {
        layout = this.GetBuildPlateLayout();
        this.SetupFerrisPlates(layout);
        this.SetupPieceFlight(layout);
        ToggleAllOrNoParts(false);
        suspended = false;
        // A bot animation still running supplies its end pose as the original pose.
        botOrgPos = !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(botPosCurve, null) ? botPosCurve.VVector3(Mathf.Infinity) : bot.position;
        botOrgRot = !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(botRotCurve, null) ? botRotCurve.VQuaternion(Mathf.Infinity) : bot.rotation;

        Vector3 botPos;
        float screenRatio;
        botPos = botPosLocal;
        screenRatio = Mathf.Max(1, 1f * Util.screen.width / Util.screen.height / (4f / 3f));
        botPos.z = botPos.z - (screenRatio - 1) * 3;
        botPosCurve = new LinearInterpol(bot.position, botPos, plateAnimLen * 1.2f);
        botRotCurve = new SphericalInterpol(bot.rotation, Quaternion.identity, plateAnimLen * 1.2f);
        botPosCurve.timeWarp = Interpol.SineSlowStartEnd;
        botRotCurve.timeWarp = Interpol.SineSlowStartEnd;
    }

    /// <summary>
    /// Sizes and positions the wheel's cars for a layout; null removes them all. It computes a
    /// height for every plate, reuses existing cars, clones and flies in missing ones, flies
    /// surplus ones out and destroys them, then scales and colors each plate.
    /// </summary>
    void SetupFerrisPlates(List<PiecePlace[]> layout)
    {
        IEnumerator meshEnumerator;
        Mesh protoMesh;
        protoMesh = null;
        meshEnumerator = ((this.protoPlate).GetComponentsInChildren(typeof(MeshFilter), true)).GetEnumerator();
        while (meshEnumerator.MoveNext())
        {
            MeshFilter child = meshEnumerator.Current as MeshFilter;

            GameObject childGO;
            childGO = ((Component)child).gameObject;
            protoMesh = ((MeshFilter)childGO.GetComponent(typeof(MeshFilter))).sharedMesh;
            break;
        }
        Vector2 platenessFactors;
        platenessFactors = new Vector2();
        if (protoMesh)
        {
            Vector3 scale;
			// For example, a 200 by 150 plate gives factors (2, 1.5) and an average of 1.75.
			platenessFactors = this.plateDimensions / 100f;
			this.plateScaleAvg = (platenessFactors.x + platenessFactors.y) * 0.5f;
            scale = protoMesh.bounds.size;
			this.plateSize = Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
			this.plateSize *= this.plateScaleAvg;
        }
        int plateCount;
		plateCount = ((object)layout == null) ? 0 : layout.Count;
        float[] zeroZ;
        zeroZ = new float[plateCount];
        // zeroZ[i] is the stacking height of plate i, and plate 0 sits at 0. Each step is spaced by
        // the tallest piece of the previous plate.
        for (
                    int i = 1;
                    i < plateCount;
                    i++
        )
        {
            PiecePlace[] previousPlate;
            int j;
            float sizeMax;
            previousPlate = layout[i - 1];
            j = 0;
            sizeMax = 0;
            for (
                        ;
                        j < RuntimeServices.GetArrayLength(previousPlate);
                        j++
            )
                sizeMax = Mathf.Max(sizeMax, previousPlate[j].extent.y * RealizerPane.PART_SIZES[this.partSize]);
            float marginSizeBonus;
            // For example, margin 10 and average 1 give a bonus of 10. With the tallest piece on
            // the previous plate at 40, the factor 0.5 gives a step of 20 + 10 = 30.
            marginSizeBonus = 0.5f * plateHeightMargin + 0.5f * (plateHeightMargin * plateScaleAvg);
            zeroZ[i] = zeroZ[i - 1] + (sizeMax * this.plateHeightFactor + marginSizeBonus);
        }
		for(int i=1; i < plateCount; i++)
            zeroZ[i] = zeroZ[i]*this.partScale;
        GameObject[] cars;
        cars = this.ferrisWheel.GetCars();
        int plateIndex;
        plateIndex = 0;
        float now;
        now = Time.time;
        float startTime;
        startTime = now;
        float changeTime;
        changeTime = now;
        float addTime;
        addTime = now + this.plateAnimLen * 0.25f;
        float halfHeight;
        halfHeight = this.ferrisWheel.Bottom + this.ferrisWheel.height * 0.5f;
        int carIndex;
        // Reuses existing cars in order, stopping at the first plate whose height is above half of
        // the wheel.
        for (
                    carIndex = 0;
                    carIndex < RuntimeServices.GetArrayLength(cars) && plateIndex < plateCount && zeroZ[plateIndex] <= halfHeight;
                    carIndex++
        )
            this.ferrisWheel.SetCarPosition(cars[carIndex], (new Vector3(0, zeroZ[plateIndex++], 0)), this.plateAnimLen, startTime, Interpol.SineSlowStartEnd);
        int plateCountMismatch;				//negative means too many plates exist, positive means not enough
        plateCountMismatch = plateCount - RuntimeServices.GetArrayLength(cars);
        if (plateCountMismatch > 0)
        {
            float incDelay;
            GameObject newPlate;
            int plateNum;
            float newPlateTime;
            bool isNew;
            // Staggers new cars evenly over a quarter of plateAnimLen. For example, length 0.5
            // with 4 new cars starts them 0.03125 s apart.
            incDelay = 0.25f * plateAnimLen / ((float)plateCountMismatch);
            for (
                        int i = 0;
                        i < plateCountMismatch;
                        i++
            )
            {
                newPlate = (GameObject)UnityEngine.Object.Instantiate(this.protoPlate);
                plateNum = plateIndex + i;
                newPlate.name = ("Plate" + plateNum);
                newPlate.transform.parent = ferrisWheel.transform;
                newPlate.transform.localPosition = new Vector3(-plateSize * this.flyDistance, zeroZ[plateNum], 0);
                newPlate.transform.localRotation = this.protoPlate.transform.localRotation;
                newPlateTime = addTime + i * incDelay;

                this.ferrisWheel.AddCar(newPlate);
                this.ferrisWheel.SetCarPosition(newPlate, new Vector3(0, zeroZ[plateNum], 0), this.plateAnimLen * 0.6f, newPlateTime, Interpol.SineSlowEnd);

                // A new car gets goodPlateColor when its index is at least numFailPlates,
                // otherwise failPlateColor.
                isNew = cars.Length + i >= this.numFailPlates;
                this.ferrisWheel.SetCarFader(newPlate, new AlphaFader(newPlate, plateMaterial, new LinearInterpol(0, 1, plateAnimLen * 0.5f, newPlateTime + plateAnimLen * 0.15f), isNew ? new LinearInterpol(goodPlateColor) : new LinearInterpol(failPlateColor)));
                newPlate.SetActive(true);
            }
            plateIndex = plateIndex + plateCountMismatch;
        }
        else
            if (plateCountMismatch < 0)
        {
            plateCountMismatch = -plateCountMismatch;
            float extraDelay;
            for (
                        int i = 0;
                        i < plateCountMismatch;
                        i++
            )
            {
                GameObject plateGO;
                float removeTime;
                extraDelay = 0.1f * plateAnimLen / plateCountMismatch;
                // Surplus cars start leaving in reverse order. Each flies off sideways at its
                // current height, fades over 0.3 of plateAnimLen, and is destroyed after 1.5 times
                // plateAnimLen.
                removeTime = changeTime + (plateCountMismatch - i) * extraDelay;
                plateGO = cars[plateIndex + i];
                Vector3 currpos = ferrisWheel.GetCarPosition(plateGO, now);
                this.ferrisWheel.SetCarPosition(plateGO, new Vector3(-plateSize * this.flyDistance, currpos.y, 0), this.plateAnimLen, removeTime, null);
                AlphaFader fader;
                fader = this.ferrisWheel.GetCarFader(plateGO);
                fader.alphaCurve = new LinearInterpol(1, 0, plateAnimLen * 0.3f, removeTime);
                this.ferrisWheel.RemoveCar(plateGO, FerrisWheel.RemoveMethod.Destroy, now + plateAnimLen * 1.5f);
            }
            carIndex = carIndex + plateCountMismatch;
        }
		// Remaining cars receive the remaining heights.
		for (; carIndex < RuntimeServices.GetArrayLength(cars)&&plateIndex<plateCount; carIndex++)
            this.ferrisWheel.SetCarPosition(cars[carIndex], (new Vector3(0, zeroZ[plateIndex++], 0)), plateAnimLen, startTime, Interpol.SineSlowStartEnd);
		GameObject[] updatedCars;
        updatedCars = this.ferrisWheel.GetCars();
        for (int i=0;i<plateCount;i++)
        {
            GameObject carGO;
            AlphaFader fader;
            Color oscColor;
            carGO = MeshUtils.GetMeshFilterChild(updatedCars[i]);
            // The plate mesh is scaled with the x and y factors swapped.
            carGO.transform.localScale = new Vector3(platenessFactors.y, platenessFactors.x, 1);
            fader = this.ferrisWheel.GetCarFader(updatedCars[i]);
            // The first numFailPlates cars, which carry the failed plates, turn failPlateColor.
            oscColor = i >= this.numFailPlates ? this.goodPlateColor : this.failPlateColor;
            fader.colorCurve.Set(oscColor, this.plateAnimLen * 0.4f);
        }
    }

    /// <summary>
    /// Gives every part a new flight. An included part flies to its offset on its car's plate. An
    /// omitted part, or any part when layout is null, flies back to its original pose on the bot.
    /// If layout's plate count does not match the car count it only logs.
    /// </summary>
    bool SetupPieceFlight(List<PiecePlace[]> layout)
    {//animate flying pieces from their current positions to new plate positions
        GameObject[] cars;
		cars = this.ferrisWheel.GetCars();
        float now;
        now = Time.time;
        if (layout != null && RuntimeServices.GetArrayLength(cars) != layout.Count)
        {
            Debug.Log("Number of ferris plates and layout plates mismatch");
            return false;
        }
        Vector3 worldTarget;
        worldTarget = new Vector3();
        for (int i = 0; i < placements.Length; i++)
        {
            PiecePlace p;
            PartAnim anim;
            Transform fromCoords;
            Transform toCoords;
            Vector3 position;
            Vector3 plateTarget;
            Quaternion rotation;
            p = placements[i];
            anim = anims[i];
            GameObject plate;

            toCoords = null;
            fromCoords = anim.toCoords;
            position = new Vector3();
            plateTarget = new Vector3();
            rotation = new Quaternion();

            Vector3 botPiecePos;
            Quaternion botPieceRot;
            botPiecePos = anim.flyCurve.VVector3(Mathf.Infinity);
            botPieceRot = anim.flyCurve.VQuaternion(Mathf.Infinity);

            float moveTime;
            // Random timing spreads the parts out: move time is 0.8 to 1.2 times plateAnimLen, and
            // the delay is 0 to 0.2 seconds.
            moveTime = plateAnimLen * 0.8f + UnityEngine.Random.value * 0.4f * plateAnimLen;
            float delayTime;
            delayTime = now + UnityEngine.Random.value * 0.2f;

            if (layout != null && (!(bool)(p.omit)))
            {
                // Cars carry plates in reverse order.
                plate = cars[layout.Count - p.plateIndex - 1];
                toCoords = plate.transform;

                position = new Vector3(p.offset.x * partScale, RealizerPane.PART_Y_ADJUST, p.offset.y * partScale);
                worldTarget = toCoords.TransformPoint(position);
                // The waypoint starts halfway between the part's current pose and its target.
                plateTarget = botPiecePos * 0.5f + worldTarget * 0.5f;
                rotation = Quaternion.Euler(270, 270, 0);
                if (p.rotated)
                    rotation = Quaternion.Euler(270, 180, 0);

                // Three cases: coming from the bot, the copy joins the wheel layer and the
                // waypoint takes the target's height; coming from another plate, it moves in 0.7
                // of the time with the waypoint set back by 1.25 plates; staying on the same
                // plate, it takes 0.3 of the time.
                if (fromCoords.GetInstanceID() != toCoords.GetInstanceID())
                {
                    if (fromCoords.GetInstanceID() == this.bot.GetInstanceID())
                    {
                        Util.SetLayerRecursively(parts[i].gameObject, this.ferrisWheel.gameObject.layer);
                        plateTarget.y = worldTarget.y;
                    }
                    else
                    {
                        moveTime *= 0.7f;
                        plateTarget.z = plateTarget.z - plateSize * 1.25f;
                    }
                }
                else
                    moveTime *= 0.3f;

                anim.partScaler.Set(RealizerPane.PART_SIZES[this.partSize], moveTime);

                // Leaving the bot: the copy fades in and the bot part fades to botAlpha over half
                // the move.
                if (fromCoords == this.bot)
                {
					anim.partFader.alphaCurve = new LinearInterpol(anim.partFader.alphaCurve.V(delayTime), 1, moveTime * 0.5f);
					anim.botFader.alphaCurve = new LinearInterpol(anim.botFader.alphaCurve.V(delayTime), botAlpha, moveTime * 0.5f);
                }
				// The collider is switched on so the wheel camera can pick the copy.
				parts[i].GetComponent<Collider>().enabled = true;
            }
            else
            {
                // Returning to the bot: the copy scales to 1, fades out in the last 30% of the
                // move, the bot part fades in during the last 10%, and the collider is switched
                // off.
                toCoords = this.bot;
                Transform sourcePiece;
                sourcePiece = botParts[i];
                GameObject sourcePieceMesh;
                sourcePieceMesh = null;
                if ((bool)(sourcePiece))
                    sourcePieceMesh = MeshUtils.GetMeshFilterChild(sourcePiece.gameObject);
                if (sourcePieceMesh != null)
                {
                    position = this.bot.InverseTransformPoint(sourcePieceMesh.transform.position);
                    rotation = Quaternion.Inverse(this.bot.rotation) * sourcePieceMesh.transform.rotation;
                }
                moveTime *= 0.6f;
                anim.partScaler.Set(1, moveTime);
                if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(anim.partFader.alphaCurve, null))
				{
					anim.partFader.alphaCurve = new LinearInterpol(anim.partFader.alphaCurve.V(delayTime), 0, moveTime * 0.3f, delayTime + moveTime * 0.7f);
				}
                else
				{
					anim.partFader.alphaCurve = new LinearInterpol(anim.partFader.alpha, 0, moveTime * 0.3f, delayTime + moveTime * 0.7f);
				}

				if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(anim.botFader.alphaCurve, null))
				{
					anim.botFader.alphaCurve = new LinearInterpol(anim.botFader.alphaCurve.V(delayTime), 1, moveTime * 0.1f, delayTime + moveTime * 0.9f);
				}
				else
				{
                    anim.botFader.alphaCurve = new LinearInterpol(anim.botFader.alpha, 1, moveTime * 0.1f, delayTime + moveTime * 0.9f);
				}
                plateTarget.y = botPiecePos.y;
                plateTarget.z = plateTarget.z -plateSize * 0.5f;
                parts[i].GetComponent<Collider>().enabled = false;
            }
            // A flight is built only when position or rotation changes. An unfinished flight is
            // blended into the new one over half the move.
            if (fromCoords && toCoords && ((botPiecePos - worldTarget).magnitude > 0.0001f || botPieceRot != rotation))
            {
                FlyBetweenCurve baseCurve;
                baseCurve = new FlyBetweenCurve(
                                    fromCoords, fromCoords.InverseTransformPoint(botPiecePos),
                                    toCoords, position,
                                    plateTarget,
                                    Quaternion.Inverse(fromCoords.rotation) * botPieceRot, rotation,
                                    moveTime, delayTime);
                if (!(anim.flyCurve.Position(now) >= 1))
                    anim.flyCurve = new CurveBlender(anim.flyCurve, baseCurve, moveTime * 0.5f, delayTime);
                else
                    anim.flyCurve = baseCurve;
                anim.fromCoords = anim.toCoords;
                anim.toCoords = toCoords;
            }

        }

        return false;
    }

    /// <summary>
    /// Copies only the part's mesh child, puts it on the wheel's layer, and adds a box collider
    /// sized to the mesh bounds so the wheel camera can pick it.
    /// </summary>
    GameObject CopyPart(GameObject part)
    {
        GameObject newPart;
        GameObject child;
        child = MeshUtils.GetMeshFilterChild(part);
		newPart = (GameObject)Instantiate(child);
        
		Util.SetLayerRecursively(newPart, ((Component)this.ferrisWheel).gameObject.layer);
        BoxCollider box;
        box = newPart.AddComponent<BoxCollider>();
        box.size = ((MeshFilter)newPart.GetComponent(typeof(MeshFilter))).sharedMesh.bounds.size;
        return newPart;
    }

    /// <summary>
    /// Resets the local bot faders and destroys the copies at once.
    /// </summary>
    void ResetParts()
    {
        if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(anims, null) && isLocal)
        {
            for (int i = 0; i < RuntimeServices.GetArrayLength(anims); i++)
                anims[i].botFader.Reset();
        }
        this.DestroyParts(0);
    }

    /// <summary>
    /// Also destroys the renderer's material, since in Unity reading Renderer.material gives each
    /// object its own instance.
    /// </summary>
    void DestroyParts(float delay)
    {
        if(parts==null)
            return;
        for (int i = 0; i < RuntimeServices.GetArrayLength(parts); i++)
        {
            Transform part;
            part = parts[i];
            if (!(bool)(part))
                continue;
            if ((bool)(((Component)part).GetComponent<Renderer>()) && (bool)(((Component)part).GetComponent<Renderer>().material)) UnityEngine.Object.Destroy(((Component)part).GetComponent<Renderer>().material, delay);
            UnityEngine.Object.Destroy(((Component)part).gameObject, delay);
        }
    }

    /// <summary>
    /// Stores the size index, changes the hash and shows the scale as a percentage; for example,
    /// index 3 shows "125%". In remote mode it also refreshes the price.
    /// </summary>
    public virtual void SetPartSize(int newSize)
    {
        partSize = newSize;
        this.stateHash.Bump();
        GUIText sizeLabel;
        sizeLabel = null;
        if(isLocal)
            sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();
        else
            sizeLabel = GameObject.Find("SizeText").GetComponent<GUIText>();

        if ((bool)(sizeLabel != null))
            sizeLabel.text = ((RealizerPane.PART_SIZES[newSize] * 100f)+"%");
        else
            Debug.LogError("sizeLabel == null");
        if(!isLocal)
            this.ComputePriceEstimate();
    }


    /// <summary>
    /// Ignored in remote mode. It also starts or stops the SplitByColor button's animation.
    /// </summary>
    public virtual void SetSplitByColor(bool splitByColor)
    {
        if(!isLocal)
            return;

        this.splitByColor = splitByColor;
        AnimGUITexture components;
        components = (AnimGUITexture)GameObject.Find("SplitByColor").GetComponent(typeof(AnimGUITexture));
        if((bool)(components))
            components.play = this.splitByColor;
    }

    /// <summary>
    /// Keeps records with no "floating" key or a false value for it. Order is kept, so indices
    /// still match bot.parts.
    /// </summary>
    List<Dictionary<string, System.Object>> FilterOutFloating(List<Dictionary<string, System.Object>> structs)
    {
        List<Dictionary<string, System.Object>> ret;
        ret = new List<Dictionary<string, System.Object>>();
        for (
                    int i = 0;
                    i < structs.Count;
                    i++
        )
        {
            Dictionary<string, System.Object> bpInfo;
            bpInfo = structs[i] as Dictionary<string, System.Object>;

            if (!(bool)(bpInfo.ContainsKey("floating")) || !(bool)(RuntimeServices.ToBool(bpInfo["floating"]))) ret.Add(bpInfo);
        }
        return ret;
    }
    /// <summary>
    /// Sums time and weight over the included parts with the size and complexity factors, then
    /// applies the printer's time factor. For example, 9000 seconds shows "2:30" (2 hours, 1800 s
    /// left, 30 minutes). Weight is rounded and followed by the localized suffix.
    /// </summary>
    void ComputeTimeWeightEstimates()
    {
        totalTime = 0;
        totalWeight = 0;
        int i;
        for (i = 0; i < parts.Length; i++)
        {
            if (!placements[i].omit)
            {
                totalTime += printTime[i] * PART_SIZE_TIMEFACTORS[partSize] * dispComplexity[i];
                totalWeight += printWeight[i] * PART_SIZE_WEIGHTFACTORS[partSize] * dispComplexity[i];
            }
        }
        totalTime *= settings.PrinterTimeFactor;
        int hours;
        hours = (int)Mathf.Floor(totalTime / 3600);
        int mins;
        mins = (int)(Mathf.Round(totalTime - (float)hours * 3600) / 60);
        timeField.text = (hours + ":" + mins.ToString("D2"));
        int tWeight;
        tWeight = (int)Mathf.Round(totalWeight);
        weightField.text = (tWeight + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_MODEL_WEIGHT"));
    }
    /// <summary>
    /// For example, totalMaterial 10 gives (5 + 10*0.5)*1.1815 = 11.815, which rounds up to "$12".
    /// The price is written into weightField, and zero total volume shows "$0".
    /// </summary>
    void ComputePriceEstimate()
    {
        if (TotalVolume == 0)
        {
            weightField.text = "$0";
            return;
        }
        float tax;
        tax = 1.1815f;
        double estimate;
		estimate = (this.startupCost + this.totalMaterial * this.dollarsPerCubicCentimeter) * tax;
		int roundedPrice;
		roundedPrice = (int)Math.Ceiling(estimate);
        this.weightField.text = ("$" + roundedPrice);
    }
    /// <summary>
    /// Computes each bot part's mesh area and volume in print units, scaled by 0.01 and 0.001,
    /// which Layout's log reports as cm2 and cm3. A part without a mesh child keeps 0.
    /// </summary>
    void ComputeBaseAreasAndVolumes()
    {
        this.baseAreas = new Single[RuntimeServices.GetArrayLength(botParts)];
        this.baseVolumes = new Single[RuntimeServices.GetArrayLength(botParts)];
        for (
                    int i = 0;
                    i < RuntimeServices.GetArrayLength(parts);
                    i++
        )
        {
            GameObject part;
            part = ((Component)botParts[i]).gameObject;
            if(part!=null)
            { 
                GameObject meshChild;
                meshChild = MeshUtils.GetMeshFilterChild(part);
                if(meshChild!=null)
                {
                    Mesh mesh;
                    mesh = ((MeshFilter)meshChild.GetComponent(typeof(MeshFilter))).sharedMesh;
                    float[] meshAreaAndVolume;
                    meshAreaAndVolume = MeshUtils.MeshAreaAndVolume(mesh, RealizerPane.PRINT_SIZE_RATIO);
                    this.baseAreas[i] = meshAreaAndVolume[0] * 0.01f;
                    this.baseVolumes[i] = meshAreaAndVolume[1] * 0.001f;
                }
            }
            else
                Debug.LogWarning("ComputeBaseAreasAndVolumes: GameObject was null");
        }
    }
    /// <summary>
    /// Returns 1.1 when the displacer's map is not empty, otherwise 1.0, and 1.0 for a null
    /// displacer.
    /// </summary>
    float DisplacementComplexity(Displacer displacer)
    {
        float retVal;
        if(displacer == null)
            retVal = 1f;
        else
        {
            DisplacementMap dispMap;
            dispMap = displacer.DispMap;
            retVal = !(bool)(dispMap.IsEmpty()) ? 1.1f : 1.0f;
        }
        return retVal;
    }

    /// <summary>
    /// Widens the bounds by the margin and converts them to print units. For example, min 0.2 and
    /// max 1.0 with margin 0.03 become 8.5 and 51.5, an extent of 43.
    /// </summary>
    PiecePlace ComputeBounds(PiecePlace p)
    {
        float margin;
        margin = RealizerPane.PRINT_MARGIN / RealizerPane.PRINT_SIZE_RATIO;
        p.minBounds.x = (p.minBounds.x - margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.minBounds.y = (p.minBounds.y - margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.minBounds.z = (p.minBounds.z - margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.maxBounds.x = (p.maxBounds.x + margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.maxBounds.y = (p.maxBounds.y + margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.maxBounds.z = (p.maxBounds.z + margin) * RealizerPane.PRINT_SIZE_RATIO;
        p.extent = p.maxBounds - p.minBounds;
        return p;
    }
    /// <summary>
    /// Parses each structure record into geoms, materials and placements; the model's x and y are
    /// swapped into the placement. An exception is logged and stops parsing; the arrays were
    /// already resized, so later entries stay unfilled.
    /// </summary>
    void ReadStructureData(List<Dictionary<string, System.Object>> structs)
    {
        try
        {
            int numParts;
            numParts = structs.Count;
            System.Array.Resize<PiecePlace>(ref placements, numParts);
            System.Array.Resize<GeomFileEntry>(ref geoms, numParts);
            System.Array.Resize<string>(ref materials, numParts);
            for (
                        int i = 0;
                        i < numParts;
                        i++
            )
            {
                Dictionary<string, System.Object> bpInfo;
                bpInfo = structs[i] as Dictionary<string, System.Object>;
                GeomFileEntry geomFile;
                geomFile = new GeomFileEntry(string.Empty, i);
                geoms[i] = geomFile;
                string partName;
                partName = bpInfo["partName"] as string;
                // A non-numeric partName throws, and the catch below logs it.
                if (!int.TryParse(partName, out geomFile.partID))
                    throw new UnityException("partName " + partName + " is not a valid integer");
                Dictionary<string, System.Object> displacerData;
                displacerData = bpInfo["displacerData"] as Dictionary<string, System.Object>;
                DisplacementMap dispMap;
                dispMap = null;
                materials[i] = bpInfo["paintMaterial"] as string;
                System.Collections.Generic.List<System.Object> layers;
                if ((bool)(displacerData.ContainsKey("layers")))
                {
                    System.Object layersObj;
                    layersObj = displacerData["layers"];
                    layers = (System.Collections.Generic.List<System.Object>)layersObj;
                    // A displacement map is created only for a non-empty layer list, and kept only
                    // if it still has layers after SetJSON.
                    if (layers.Count>0)
                        dispMap = new DisplacementMap(1, 1, RealizerPane.PRINT_TILEDIM);
                }
                MinMax bounds;
                bounds= Sharp.Utils.GetBoundsForItemID(geomFile.partID);
				Vector3 min;
                Vector3 max;
                min = bounds.Min;
                max = bounds.Max;
                if ((bool)(dispMap != null))
                {
                    dispMap.SetJSON(displacerData);

                    if (dispMap.layers.Length>0)
                    {
                        Vector3 size;
                        geomFile.dispMap = dispMap;
                        size = max - min;
                        geomFile.dispAmount = Displacer.GetDisplacementAmount(size);
                    }
                }
                PiecePlace place;
                place = new PiecePlace();
                place.index = i;
                place.partID = geomFile.partID;
                place.minBounds.x = min.y;
                place.minBounds.y = min.x;
                place.maxBounds.x = max.y;
                place.maxBounds.y = max.x;
                place = this.ComputeBounds(place);
                placements[i] = place;

            }
        }
        catch (Exception e)
        {
            Debug.Log("Parsing of Structure data failed: " + e);
        }
    }

    /// <summary>
    /// Packs pieces onto plates with MaxRectsBinPack and returns two lists: fitted plates and
    /// one-piece plates for oversized pieces. It changes the pieces in place: sizes, rotation,
    /// plateIndex, offset and fitted.
    /// </summary>
    public static List<List<PiecePlace[]>> LayoutPieces(PiecePlace[] modelPieces, Vector2 plateDims, float scale, bool center)
    {
        Action<PiecePlace, bool> rotate;
        rotate = RealizerPane.PieceRotate;
        int i;
        for(i = 0; i < RuntimeServices.GetArrayLength(modelPieces); i++)
        {
            PiecePlace piece = modelPieces[i];
            if(!(bool)(piece.omit))
            { //skip this piece
                // Sizes are truncated to whole units at the given scale.
                piece.height = (int)((float)piece.extent.y * scale);
                piece.width = (int)((float)piece.extent.x * scale);
            // Any earlier rotation is undone first, then a piece that does not fit unrotated is
            // turned 90 degrees.
            if((bool)(piece.rotated))
            {
                rotate(piece, false);
                piece.rotated = false;
            }
                if((int)piece.height > plateDims.y || (int)piece.width > plateDims.x)
                {
                    rotate(piece, true);
                    piece.rotated = true;
                }
            }
        }
        List<PiecePlace> pList;
        pList = new List<PiecePlace>(modelPieces);
        int numToPlace;
        numToPlace = modelPieces.Length;
        int numPlaced;
        numPlaced = 0;
        List<PiecePlace[]> overList;        //pieces that exceed the plate dimension in every rotation
        overList = new List<PiecePlace[]>();
        for(i = 0; i < pList.Count; i++)
        {
            PiecePlace piece;
            piece = pList[i];
            // Every piece restarts unplaced: omitted pieces stay out of the count, and pieces too
            // large in both turns get their own plate.
            piece.plateIndex = -1;
            piece.fitted = false;
            if((bool)(piece.omit))
            {
                numToPlace--;
            }
            else if((int)piece.height > plateDims.y || (int)piece.width > plateDims.x)
            {                                                   //Piece is too big for the plate no matter what.
                piece.plateIndex = overList.Count;
                piece.offset = new Vector2(-0.5f * (piece.minBounds.x + piece.maxBounds.x), -0.5f * (piece.minBounds.y + piece.maxBounds.y));
                piece.offset = piece.offset*scale;
                PiecePlace[] oneModel;
                oneModel = new PiecePlace[]{piece};
                overList.Add(oneModel);
                numToPlace--;                                    //Don't worry about fitting it
            }
            else
                piece.fitted=true;
        }
        List<MaxRectsBinPack> bins;
        bool rotations;
        rotations = true;
        bins = new List<MaxRectsBinPack>();
        bins.Add(new MaxRectsBinPack ((int)plateDims.x, (int)plateDims.y, rotations));      //Create a bin
        // Greedy loop: each round scores every unplaced piece in every bin with best short side
        // fit and places the one with the lowest (score1, score2). When nothing fits any bin, a
        // new empty bin is added and the round repeats.
        while(numPlaced < numToPlace)
        {
            int bestScoreX;
            int bestScoreY;
            Rect bestRect;
            int bestPieceIndex;
            int bestRectIndex;
            bool forceRotate;
			
            int j;
            bestScoreX = int.MaxValue;
            bestScoreY = int.MaxValue;
            bestRect = new Rect();
            bestPieceIndex = -1;
            bestRectIndex = -1;
            forceRotate = false;
            for(i = 0; i < pList.Count; i++)
            {
                PiecePlace piece;
                piece = pList[i];
                if((bool)(piece.omit) || piece.plateIndex >= 0)
                {
                    continue;
                }
                int w;
                int h;
                w = piece.width;
                h = piece.height;
                for(j = 0; j < bins.Count; j++)
                {
                    int score1;
                    int score2;
                    Rect rect;
                    score1 = 0;
                    score2 = 0;
                    rect = bins[j].ScoreRect(w, h, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit, ref score1, ref score2);
                    if(score1 < bestScoreX || (score1 == bestScoreX && score2 < bestScoreY))
                    {
                        bestScoreX = score1;
                        bestScoreY = score2;
                        bestRect = rect;
                        bestPieceIndex = i;
                        bestRectIndex = j;
                        // A rect whose height equals the piece's width means the bin placed the
                        // piece turned.
                        forceRotate = w == bestRect.height;
                    }
                }
            }
            if(bestPieceIndex >= 0)
            {
                bins[bestRectIndex].PlaceRect(bestRect);
                PiecePlace piece;
                piece = pList[bestPieceIndex];
                if(forceRotate)
                {
                    rotate(piece, true);
                    piece.rotated=!(bool)(piece.rotated);
                }
                piece.plateIndex = bestRectIndex;
                // The offset puts the piece's minimum corner at the rect's corner.
                piece.offset.x = bestRect.x - (piece.minBounds.x * scale);
                piece.offset.y = bestRect.y - (piece.minBounds.y * scale);
                numPlaced++;
            }
            else
                bins.Add(new MaxRectsBinPack ((int)plateDims.x, (int)plateDims.y, rotations));
        }
        List<PiecePlace[]> buildPlates;
        int b;
        buildPlates = new List<PiecePlace[]>(bins.Count);
        for(b = 0; b < bins.Count; b++)
        {
            PiecePlace[] partsArr;
            // Sized for the worst case, then trimmed to the pieces in this bin.
            partsArr = new PiecePlace[numPlaced];
            int partsCount;
            partsCount = 0;
            float maxX;
            float maxY;
            maxX = float.NegativeInfinity;
            maxY = float.NegativeInfinity;
            for(i = 0; i < pList.Count; i++)
            {
                PiecePlace piece;
                piece = pList[i];
                if(piece.fitted)
                {
                    if(piece.plateIndex == b)
                    {
                        maxX = Mathf.Max(maxX, piece.offset.x + scale * piece.maxBounds.x);
                        maxY = Mathf.Max(maxY, piece.offset.y + scale * piece.maxBounds.y);
                        partsArr[partsCount++] = piece;
                    }
                }
            }
            if(partsCount > 0)
            {
                System.Array.Resize<PiecePlace>(ref partsArr, partsCount);
                Vector2 offset;
                // Centers the plate's content. For example, a 100 by 100 plate with maxX 80 and
                // maxY 60 gives offset (-50, -50) + (10, 20) = (-40, -30).
                offset = plateDims * -0.5f;
                if(center)
                    offset += new Vector2((plateDims.x - maxX) * 0.5f, (plateDims.y - maxY) * 0.5f);
                for (
                            i = 0;
                            i < partsCount;
                            i++
                )
                    partsArr[i].offset = partsArr[i].offset+offset;
                buildPlates.Add(partsArr);
            }
        }
        List<List<PiecePlace[]>> ret;
        ret = new List<List<PiecePlace[]>>();
        ret.Add(buildPlates);
        ret.Add(overList);
        return ret;
    }
    /// <summary>
    /// Builds the local archive: one entry array per plate, with names unique across all plates,
    /// plus one manifest per plate. geomEntries are reused, so their names are rewritten on every
    /// call.
    /// </summary>
    public virtual List<ArchiveEntry[]> CreateGeomArchive(List<PiecePlace[]> buildPlates, Vector2 plateDimensions, 
                                                            ArchiveEntry[] geomEntries, List<ArchiveEntry[]> geomArchive, List<Byte[]> manifests,
                                                            string[] materialNames)
    {
        geomArchive.Clear();
        manifests.Clear();
		Dictionary<int, string> partNamesMap;
		partNamesMap = LoadPartNames ();
		Dictionary<string, int> partNameCounts;
		partNameCounts = new Dictionary<string, int>();
		Dictionary<string, ArchiveEntry> partNameFirstOccurrences;
		partNameFirstOccurrences = new Dictionary<string, ArchiveEntry>();
		for (
				int plateNum = 0;
				plateNum < buildPlates.Count;
				plateNum++
			)
		{
			PiecePlace[] buildPlate;
			int n;
			ArchiveEntry[] buildPlateGeomEntries;
			buildPlate = buildPlates[plateNum];
			n = RuntimeServices.GetArrayLength(buildPlate);
			buildPlateGeomEntries = new ArchiveEntry[n];
			for (
					int i = 0;
					i < n;
					i++
				)
			{
				buildPlateGeomEntries[i] = geomEntries[buildPlate[i].index];
				int partID;
				string partName;
				string materialName;
				int count;
                string prefixedName;
				partID = buildPlate[i].partID;
				partName = (partNamesMap!=null) && partNamesMap.ContainsKey(partID) ? partNamesMap[partID] : "object";
				materialName = materialNames == null ? string.Empty : "_"+GetPartColorName(buildPlate[i], materialNames);
				// The first occurrence keeps the bare name; the second renames the first to name_1
				// and takes name_2. So three bricks become brick_1, brick_2, brick_3, with
				// numbering continuing across plates.
				if(!partNameCounts.TryGetValue(partName, out count))
				{
					prefixedName = partName;
					partNameCounts[partName] = 1;
					partNameFirstOccurrences[partName] = buildPlateGeomEntries[i];
				}
				else
				{
					if(count == 1)
					{
						partNameFirstOccurrences[partName].entryName = partNameFirstOccurrences[partName].entryName.Insert(partName.Length, "_1");
						partNameCounts[partName] = count = 2;
					}
					else
						partNameCounts[partName] = count = count + 1;
					prefixedName = partName+"_"+count;
				}
				buildPlateGeomEntries[i].entryName = prefixedName+materialName+".stl";
			}
			geomArchive.Add(buildPlateGeomEntries);
		}
		for (
                    int i = 0;
                    i < buildPlates.Count;
                    i++
            )
            manifests.Add(RealizerPane.CreateThingManifest(buildPlates[i], plateDimensions, geomEntries));
        return geomArchive;
    }
    /// <summary>
    /// Builds the remote archive: one plate holding every part, each named partName_Color.stl, with
    /// "unknown" when the part name is not listed.
    /// </summary>
    public virtual void CreateGeomArchive(List<ArchiveEntry[]> geomArchive)
    {
        int i;
        Dictionary<int, string> partNames;
        ArchiveEntry[] enArr;
        partNames = LoadPartNames();
        enArr = new ArchiveEntry[geoms.Length];
        for (
                    i = 0;
                    i < ((System.Array)geoms).Length;
                    i++
        )
        {
            int partID;
            GeomFileEntry entry;

            String materialName;
            string partName;
            partID = geoms[i].partID;
            entry = geoms[i];

            enArr[i] = (ArchiveEntry) entry;					//reference, not copy
            partName = "unknown";

            if(partNames.ContainsKey(partID)) partName = partNames[partID];
            materialName = ((UnityEngine.Object)StateControl.activeBotControl.parts[i].mesh.material).name;
            enArr[i].entryName = partName+"_"+GetPartColorName(materialName)+".stl";
        }
        geomArchive.Add(enArr);
    }
    /// <summary>
    /// Cuts COLOR_MATERIALS_PREFIX from the front and " (Instance)" from the end; for example, the
    /// prefix followed by "Blue (Instance)" gives "Blue".
    /// </summary>
    public virtual string GetPartColorName(string fullName)
    {
        string result;
        result = fullName.Substring(RealizerPane.COLOR_MATERIALS_PREFIX.Length);
        if(result.EndsWith("(Instance)"))
            result = result.Substring(0, result.Length - (" (Instance)").Length);
        if(result == "_AcidGreen")
            result = "_MintGreen";
        return result;
    }

    /// <summary>
    /// Looks up the placement's material in the structure names and cuts only the prefix.
    /// </summary>
    public static string GetPartColorName(PiecePlace part, string[] matNames)
    {
        String partMatName;
		String colorName;
		partMatName = matNames[part.index];
		colorName = partMatName.Substring(RealizerPane.COLOR_MATERIALS_PREFIX.Length);
        if(colorName == "_AcidGreen")
            colorName = "_MintGreen";
        return colorName;
    }

    /// <summary>
    /// Reads "id,name" lines from the CSV until an empty line or the end. A malformed line is
    /// logged and ends the reading, keeping the lines already read. A missing file gives an empty
    /// map.
    /// </summary>
    public static Dictionary<int, string> LoadPartNames()
    {
        TextAsset csv;
        Dictionary<int, string> ret;
        csv = Resources.Load<TextAsset>("Info/PartNames.csv");
        ret = new System.Collections.Generic.Dictionary<int, string>();
        if(csv == null)
            Debug.Log("Part names file Info/PartNames.csv not found");
        else
        {
            try
            {
                System.IO.StreamReader reader;
                reader = new StreamReader(new MemoryStream(csv.bytes));
                while(true)
                {
                    String line;
                    line = reader.ReadLine();
                    if(string.IsNullOrEmpty(line)) break;
                    String[] sPair;
                    sPair = line.Split(',');
                    ret[int.Parse(sPair[0])] = sPair[1];
                }
            }
            catch(Exception e)
            {
                Debug.Log("Exception reading part names file: " + e);
            }
        }
        return ret;
    }

    /// <summary>
    /// Builds the thing manifest JSON with one instance, object and transform per piece, numbered
    /// from 1, with commas after all but the last entry (for 3 pieces, after 1 and 2). An unrotated
    /// piece gets a 90-degree turn about z, a rotated piece 180 degrees, and its offset as
    /// translation.
    /// </summary>
    static public byte[] CreateThingManifest(PiecePlace[] modelPieces, Vector2 plateDimensions, ArchiveEntry[] entries)
    {
        int modelCount;
        Func<int,string> sep;
        modelCount = RuntimeServices.GetArrayLength(modelPieces);
        sep = delegate(int index) {
            return index < modelCount ? "," : String.Empty;
        };
        string manifest;
        manifest = "{\n"
                            + "    \"attribution\" : { \"author\" : \"Unknown\", \"license\" : \"Unknown\" },\n"
                            + "    \"constructions\" : { \"plastic A\" : {} },\n"
                            + "    \"instances\" : {\n";
        int i;
        for(i=1; i <= modelCount; i++)
            manifest += ("        \"instance"+i+"\" : { \"construction\" : \"plastic A\", \"object\" : \""+entries[modelPieces[i - 1].index].entryName+"\", \"scale\" : \"mm\", \"xform\" : \"transform"+i+"\" }"
                                     +sep(i)
                                     +"\n");
        manifest += ("    },\n"
                +"    \"namespace\" : \"http://spec.makerbot.com/ns/thing.0.1.1.1\",\n"
                + "    \"objects\" : {\n");
        for(i=1; i <= modelCount; i++)
            manifest += ("        \""+entries[modelPieces[i - 1].index].entryName+"\" : {}"
                                     +sep(i)
                                     +"\n");
        manifest += ("    },\n"
                + "    \"transformations\" : {\n");
        for(i=1; i <= modelCount; i++)
        {
            PiecePlace p;
            float tx;
            float ty;
            p = modelPieces[i - 1];
            tx = p.offset.x;
            ty = p.offset.y;
            if(p.rotated)
                manifest += ("        \"transform"+i+"\" : { \"matrix\" : [ [ -1.0, 0.0, 0.0, "+tx+" ], [ 0.0, -1.0, 0.0, "+ty+"],"
                                         +" [ 0.0, 0.0, 1.0, 0.0 ], [ 0.0, 0.0, 0.0, 1.0 ] ] }"
                                         +sep(i)
                                         +"\n");
            else
                manifest += ("        \"transform"+i+"\" : { \"matrix\" : [ [ 0.0, -1.0, 0.0, "+tx+" ], [ 1.0, 0.0, 0.0, "+ty+"],"
                                         +" [ 0.0, 0.0, 1.0, 0.0 ], [ 0.0, 0.0, 0.0, 1.0 ] ] }"
                                         +sep(i)
                                         +"\n");
        }
        manifest += "    }\n"+"}";
        byte[] manifestBytes;
        manifestBytes = System.Text.Encoding.UTF8.GetBytes(manifest);
        return manifestBytes;
    }
    /// <summary>
    /// Turns a piece's bounds 90 degrees: counter maps (x, y) to (-y, x), otherwise to (y, -x);
    /// width and height are swapped. For example, min (0, 0) and max (10, 4) turned counter become
    /// min (-4, 0) and max (0, 10).
    /// </summary>
    private static void PieceRotate(PiecePlace piece, bool counter)
    {
        Vector3 pmin;
        Vector3 pmax;
        int width;
        if(counter)
        {
            pmin = new Vector3(-piece.maxBounds.y, piece.minBounds.x, piece.minBounds.z);
            pmax = new Vector3(-piece.minBounds.y, piece.maxBounds.x, piece.maxBounds.z);
        }
        else
        {
            pmin = new Vector3(piece.minBounds.y, -piece.maxBounds.x, piece.minBounds.z);
            pmax = new Vector3(piece.maxBounds.y, -piece.minBounds.x, piece.maxBounds.z);
        }
        piece.minBounds = pmin;
        piece.maxBounds = pmax;
        piece.extent = piece.maxBounds - piece.minBounds;
        width = piece.width;
        piece.width = piece.height;
        piece.height = width;
    }

    public virtual void Main() {}
}
