/*
 * Acts as the scene's central state holder and mode switcher. Awake copies inspector-assigned
 * cameras, materials, prefabs and sibling components into static fields, so other code can reach
 * them through the class without holding a reference. Start fills the creation and blueprint lists
 * and their thumbnails, then calls ExitEditor so the app opens on the selector. The static methods
 * move `mode` between startup, selector, editor, pre-detail, detail, construction and realizer,
 * and load, save, undo and redo the active creation through StructureLoader while keeping the
 * thumbnails in step. Each frame, Update animates the active bot into and out of detail view,
 * hides grid walls that face the camera, fades the flash, throttles cache cleanup and follows the
 * external pause flag.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StateControl : MonoBehaviour {
    
    /// <summary>
    /// SUBDIVLEV_DETAIL is written to a displacer's subdivLevel when ActivateDisplacer enables it.
    /// </summary>
    [System.NonSerialized] public static int SUBDIVLEV_DETAIL = 4;
    [System.NonSerialized] public static int SUBDIVLEV_PRINT = 4;
    /// <summary>
    /// Position where SetActiveStructure places the loaded bot, the grid cube and the floating
    /// holder.
    /// </summary>
    [System.NonSerialized] public static Vector3 origin = new Vector3(0, 2.3F, 4);
    [System.NonSerialized] public static float partSelectorTetherLength = 3.5F;
    /// <summary>
    /// Each static with a matching "...Set" instance field gets its value from that field in Awake.
    /// Until Awake has run on this component, the static is null.
    /// </summary>
    [System.NonSerialized] public static Camera editorCamera;
    public Camera editorCameraSet;

    [System.NonSerialized] public static Camera partDrawerCamera;
    public Camera partDrawerCameraSet;
    
    [System.NonSerialized] public static Camera thumbnailCamera;
    public Camera thumbnailCameraSet;
    
    [System.NonSerialized] public static Camera skyboxCamera;
    public Camera skyboxCameraSet;

    [System.NonSerialized] public static float editorMoveSpeed = 20;
    [System.NonSerialized] public static float editorMagnetSpeed = 1;
    [System.NonSerialized] public static float editorFloatingPartZ = 0.5F;
    [System.NonSerialized] public static float partSelectorSpin;
    public float partSelectorSpinSet;

    [System.NonSerialized] public static float connectorLineWidth = 0.04F;
    
    [System.NonSerialized] public static GameObject emptyBot;
    public GameObject emptyBotSet;
    
    [System.NonSerialized] public static GameObject emptyJoint;
    public GameObject emptyJointSet;
    
    /// <summary>
    /// activeBot and activeBotControl are replaced as a pair by SetActiveStructure and
    /// ReloadActiveStructure, so both always refer to the same creation.
    /// </summary>
    [System.NonSerialized] public static GameObject activeBot;
    [System.NonSerialized] public static float editorGrabbedPartZ;
    
    [System.NonSerialized] public static List<BotControl> loadedBots;
    [System.NonSerialized] public static List<int> toBlueprint = new List<int>();
    
    [System.NonSerialized] public static Material paintColorMaterial;
    [System.NonSerialized] public static Material printColorMaterial;

    [System.NonSerialized] public static int drawerPosition;
    [System.NonSerialized] public static int drawerPosition2;

    /// <summary>
    /// cameraTargetZ and cameraMaxZ are recomputed by SetMaxZ. cameraMaxZ falls back to
    /// cameraEmptyMaxZ in Awake and when an empty creation is loaded.
    /// </summary>
    [System.NonSerialized] public static float cameraTargetZ = 1;
    [System.NonSerialized] public static float cameraMaxZ = 1;
    [System.NonSerialized] public static float cameraMinZ = -8;
    [System.NonSerialized] public static float pinchSpeed = 600;

    [System.NonSerialized] public static bool texturing;
    [System.NonSerialized] public static bool painting;
    [System.NonSerialized] public static bool posing;
    [System.NonSerialized] public static bool movingCamera;
    
    /// <summary>
    /// Current app mode. Most Enter/Exit methods check it first so that repeated calls do nothing.
    /// </summary>
    [System.NonSerialized] public static Modes mode;
    /// <summary>
    /// Timestamps in Time.time seconds that HandleCaches compares against the current time to space
    /// out its cleanup steps.
    /// </summary>
    [System.NonSerialized] public static float timeLastHandledCaches;
    [System.NonSerialized] public static float timeLastEnterEditor;
    [System.NonSerialized] public static float timeLastExitEditor;
    [System.NonSerialized] public static float timeLastUnload;
    /// <summary>
    /// Not read anywhere in the code shown here.
    /// </summary>
    private float animationCounter = 1;
    
    [System.NonSerialized] public static float cameraEmptyMaxZ = -2;
    [System.NonSerialized] public static float trashBorderSize = 0.08F;
    [System.NonSerialized] public static Vector3 editorCameraOffset = new Vector3(0, 0, -6);

    [System.NonSerialized] public static ThumbnailContainer creationThumbnailContainer;
    [System.NonSerialized] public static ThumbnailContainer blueprintThumbnailContainer;
    [System.NonSerialized] public static SelectorController selectorController;
	[System.NonSerialized] public static Selector creationSelector;
    [System.NonSerialized] public static Selector blueprintSelector;
    [System.NonSerialized] public static BotControl activeBotControl;

    /// <summary>
    /// Flags that Update reads to run the detail-view animations. EnterDetailMode clears
    /// exitingDetailMode and ExitDetailMode clears enteringDetailMode, so at most one of the two is
    /// set at a time.
    /// </summary>
    [System.NonSerialized] public static bool enteringDetailMode;
    [System.NonSerialized] public static bool exitingDetailMode;
    /// <summary>
    /// Set to the displacer found by ActivateDisplacer. ExitDetailMode hands it to exitingDisplacer
    /// and clears it.
    /// </summary>
    [System.NonSerialized] public static Displacer displacer;
    [System.NonSerialized] public static Displacer exitingDisplacer;
    [System.NonSerialized] public static float elapsed;
    [System.NonSerialized] public static float detailCameraPadding = 0.5F;
    [System.NonSerialized] public static PartControl activePart;
    [System.NonSerialized] public static Vector3 activeBotOriginalPosition;
    [System.NonSerialized] public static Quaternion activeBotOriginalRotation;
    [System.NonSerialized] public static Vector3 cubeOriginalPosition;
    [System.NonSerialized] public static Vector3 activePartDetailPosition;
    [System.NonSerialized] public static Quaternion activeBotDetailRotation;
    /// <summary>
    /// Recorded when the entering animation finishes. It is the denominator of the rotation blend
    /// in the exiting animation.
    /// </summary>
    [System.NonSerialized] public static float distToOriginalPos;
    [System.NonSerialized] public static float detailCameraSpeed = 0.3F;
    [System.NonSerialized] public static float detailCameraMaxDist = 3F;
    [System.NonSerialized] public static WebServer webServer;
    
    public Material defaultMaterialSet;
    [System.NonSerialized] public static Material defaultMaterial;
    
    public Material transparentMaterial0Set;
    [System.NonSerialized] public static Material transparentMaterial0;
    
    public Material transparentMaterial1Set;
    [System.NonSerialized] public static Material transparentMaterial1;
    
    public Material blueprintMaterialSet;
    [System.NonSerialized] public static Material blueprintMaterial;
    
    public Material blueprintThumbnailMaterialSet;
    [System.NonSerialized] public static Material blueprintThumbnailMaterial;
    
    public Material lightningMaterialSet;
    [System.NonSerialized] public static Material lightningMaterial;
    
    /// <summary>
    /// detailCameraDist is computed by EnterDetailMode. The two velocities hold SmoothDamp state
    /// and are zeroed when a transition ends, so the next transition starts from rest.
    /// </summary>
    [System.NonSerialized] public static float detailCameraDist;
    [System.NonSerialized] public static Vector3 detailCameraVelocity = new Vector3();
    [System.NonSerialized] public static Vector3 detailCubeVelocity = new Vector3();
    [System.NonSerialized] public static Vector3 preDetailVelocity = new Vector3();
    [System.NonSerialized] public static Vector3 preDetailOffset = new Vector3(0, 0, 4);
    [System.NonSerialized] public static float preDetailSpeed = 0.3F;

    public GUIController guiSet;
    [System.NonSerialized] public static GUIController gui;
    [System.NonSerialized] public static float zoomPadding = 1;
    [System.NonSerialized] public static float minZoom = 3;
    [System.NonSerialized] public static float maxZoom = 9.5F;
    [System.NonSerialized] public static float vZoomFactor = 2.1F;
    [System.NonSerialized] public static float hZoomFactor = 1.8F;
    [System.NonSerialized] public static CameraController cameraController;
    /// <summary>
    /// NewCreation and CopyCreation refuse to add a creation once creationIDs holds this many
    /// entries.
    /// </summary>
    [System.NonSerialized] public static int maxCreations = 80;
    /// <summary>
    /// Refilled from StructureLoader by Start and ReloadStructures.
    /// </summary>
    [System.NonSerialized] public static List<int> creationIDs = new List<int>();
    [System.NonSerialized] public static List<int> blueprintIDs = new List<int>();
    [System.NonSerialized] public static List<string> creationNames = new List<string>();
    [System.NonSerialized] public static List<string> blueprintNames = new List<string>();
    [System.NonSerialized] public static List<string> kitNames = new List<string>();
    [System.NonSerialized] public static int thumbnailSize = 512;
	
    [System.NonSerialized] public static float totalPartDictTime = 0;

    public GameObject gridCubeSet;
    [System.NonSerialized] public static GameObject gridCube;
    public GameObject selectorCubeSet;
    [System.NonSerialized] public static GameObject selectorCube;
    public GameObject gridLightSet;
    [System.NonSerialized] public static GameObject gridLight;
    public GameObject floatingHolderSet;
    [System.NonSerialized] public static GameObject floatingHolder;

    public Texture2D emptyThumbnailSet;
    [System.NonSerialized] public static Texture2D emptyThumbnail;

    public GUIAudio guiAudioSet;
    [System.NonSerialized] public static GUIAudio guiAudio;

    public GameObject gizmoSet;
    [System.NonSerialized] public static GameObject gizmo;
    [System.NonSerialized] public static PartControl gizmoPart;
    /// <summary>
    /// lastCenter is written each frame by Update. lastRootOrientation and lastOrbitNormal are
    /// recorded by ReloadActiveStructure when an undo or redo turns a non-empty creation into an
    /// empty one.
    /// </summary>
    [System.NonSerialized] public static Vector3 lastCenter;
    [System.NonSerialized] public static Quaternion lastRootOrientation;
    [System.NonSerialized] public static Vector3 lastOrbitNormal;
    [System.NonSerialized] public static bool partConnectedToRoot;
    
    /// <summary>
    /// One-shot request: Update calls cameraController.CorrectZoom on the next frame and then
    /// clears the flag.
    /// </summary>
    [System.NonSerialized] public static bool correctZoom;
    [System.NonSerialized] public static MusicPlayer musicPlayer;
    /// <summary>
    /// True while a detail enter or exit animation is running.
    /// </summary>
    [System.NonSerialized] public static bool transition;
    [System.NonSerialized] public static float overlayMaxAlpha = 0.157F;
    public GameObject overlayPrefabSet;
    [System.NonSerialized] public static GameObject overlayPrefab;
    [System.NonSerialized] public static GameObject overlayObject;
    public EnvironmentTransition environmentTransitionSet;
    [System.NonSerialized] public static EnvironmentTransition environmentTransition;
    /// <summary>
    /// Cleared by SetActiveStructure and set again at the next Update, so it stays false only for
    /// the frame in which a creation is loaded.
    /// </summary>
    [System.NonSerialized] public static bool readyToSave;
    
    [System.NonSerialized] public static float flashDuration = 0.3F;

    public Light environmentSunSet;
    [System.NonSerialized] public static Light environmentSun;
    public Light environmentBounceSet;
    [System.NonSerialized] public static Light environmentBounce;

    
    /// <summary>
    /// Mirrors WindowsSnapHandler.paused. PauseApp and UnpauseApp change it only when the screen
    /// width check also passes.
    /// </summary>
    [System.NonSerialized] public static bool paused = false;
    public GameObject fullScreenSplash;
    private GameObject pauseScreen;
    
    [SerializeField] private GameObject canvasGO;
    
    public void Awake() {
    	// The canvas is activated first because the GameObject.Find calls below only locate active
    	// objects.
    	if(canvasGO != null) canvasGO.SetActive(true);
    	
        editorCamera = editorCameraSet;
    	partDrawerCamera = partDrawerCameraSet;
        thumbnailCamera = thumbnailCameraSet;
        skyboxCamera = skyboxCameraSet;
        emptyBot = emptyBotSet;
        emptyJoint = emptyJointSet;
        gridCube = gridCubeSet;
        selectorCube = selectorCubeSet;
        gridLight = gridLightSet;
        floatingHolder = floatingHolderSet;
        emptyThumbnail = emptyThumbnailSet;
        overlayPrefab = overlayPrefabSet;
        environmentTransition = environmentTransitionSet;
        environmentSun = environmentSunSet;
        environmentBounce = environmentBounceSet;

        transparentMaterial0 = transparentMaterial0Set;
        transparentMaterial1 = transparentMaterial1Set;
        defaultMaterial = defaultMaterialSet;
        blueprintMaterial = blueprintMaterialSet;
        blueprintThumbnailMaterial = blueprintThumbnailMaterialSet;
        lightningMaterial = lightningMaterialSet;

        gui = guiSet;
        guiAudio = guiAudioSet;

        gizmo = gizmoSet;
        // No bot is loaded yet, so the camera limit starts at the empty-creation value.
        cameraMaxZ = cameraEmptyMaxZ;
        // These lookups need active scene objects with exactly these names. A missing object makes
        // GetComponent throw a null reference.
        creationThumbnailContainer = (ThumbnailContainer)GameObject.Find("ThumbnailContainerCreation").GetComponent(typeof(ThumbnailContainer));
        blueprintThumbnailContainer = (ThumbnailContainer)GameObject.Find("ThumbnailContainerBlueprint").GetComponent(typeof(ThumbnailContainer));

        webServer = (WebServer)GetComponent(typeof(WebServer));
        creationSelector = (Selector)GameObject.Find("SelectorCreation").GetComponent(typeof(Selector));
        blueprintSelector = (Selector)GameObject.Find("SelectorBlueprint").GetComponent(typeof(Selector));
        selectorController = (SelectorController)GetComponent(typeof(SelectorController));

        musicPlayer = (MusicPlayer)GetComponent(typeof(MusicPlayer));
        cameraController = (CameraController)GetComponent(typeof(CameraController));

        // The app stays in STARTUP until ExitStartupMode switches it to SELECTOR.
        mode = Modes.STARTUP;
    }

    public void Start() {
        // Lists are read before any thumbnail loads, because
        // creationThumbnailContainer.LoadThumbnails takes creationIDs.
        creationIDs = StructureLoader.GetCreationIDs();
        blueprintIDs = StructureLoader.GetBlueprintIDs();
        creationNames = StructureLoader.GetCreationNames();
        blueprintNames = StructureLoader.GetBlueprintNames();
        kitNames = StructureLoader.GetKitNames();
        creationThumbnailContainer.LoadThumbnails(creationIDs, false);
        
        // Blueprints load in the inspector order of blueprintOrder. A permitted id loads under its
        // own name; any other id loads from "Kits/" + id.
        foreach(string id in blueprintOrder)
            if (InventoryPermissions.IsBlueprintPermitted(id))
                blueprintThumbnailContainer.LoadThumbnail(id, true);
        	else {
                // The "Kits/" entry's stored model ID is then overwritten with the bare id, so
                // later lookups by id find this thumbnail.
                int index = blueprintThumbnailContainer.LoadThumbnail("Kits/" + id, true);
                blueprintThumbnailContainer.modelIDs[index] = id;
            }

        // Each selector needs its container assigned before Initialize runs.
        creationSelector.thumbnailContainer = creationThumbnailContainer;
        creationSelector.Initialize();
        blueprintSelector.thumbnailContainer = blueprintThumbnailContainer;
        blueprintSelector.Initialize();
        creationThumbnailContainer.MakeActive();
        blueprintThumbnailContainer.MakeInactive();
        // Hides the editor and shows the selector cube, so the selector is the first view.
        ExitEditor();
    }
    
    public void Update() {
        
        //Move active Bot if it is in detail mode
        if (activeBot && enteringDetailMode) {
            // targetPos is the bot position that puts the active part on activePartDetailPosition.
            // For example, part (0,0,10), bot (0,1,10) and detail position (0,0,5) give a target
            // of (0,1,5).
            Vector3 currentPos = activeBot.transform.position;
            Vector3 targetPos = activePartDetailPosition + (currentPos - activePart.transform.position);
            
            // Only this frame's SmoothDamp step is applied, as a delta through CameraTranslate.
            activeBotControl.CameraTranslate(Vector3.SmoothDamp(currentPos, targetPos, ref detailCameraVelocity, detailCameraSpeed) - activeBot.transform.position);
            float dist2Target = (activePartDetailPosition - activePart.transform.position).magnitude;

            // Enables the displacer without a collider on every frame of the approach.
            ActivateDisplacer(activePart, false);
            
            // Within 0.05 units the approach ends. The collider is built, the part is focused and
            // the velocity is zeroed.
            if (dist2Target <= 0.05F) {
                enteringDetailMode = false;
                transition = false;
                ActivateDisplacer(activePart, true);
                activeBotControl.ResetFocus();
                activeBotControl.FocusPart(activePart);
                detailCameraVelocity = Vector3.zero;
                // Stores how far the bot has moved from where it started. The exit animation uses
                // this as its full distance.
                distToOriginalPos = (activeBot.transform.position - activeBotOriginalPosition).magnitude;
            }
        }

        //Move active Bot back to original position after exiting detail mode
        if (activeBot && exitingDetailMode) {
            Vector3 currentPos = activeBot.transform.position;
            Vector3 targetPos = activeBotOriginalPosition;
            
            // The bot and the grid cube SmoothDamp back to their saved positions. CubeTranslate
            // also moves the grid light and the floating parts.
            activeBot.transform.position = Vector3.SmoothDamp(currentPos, targetPos, ref detailCameraVelocity, detailCameraSpeed);
            CubeTranslate(Vector3.SmoothDamp(gridCube.transform.position, cubeOriginalPosition, ref detailCubeVelocity, detailCameraSpeed) - gridCube.transform.position);
            float dist2Target = (activeBot.transform.position - activeBotOriginalPosition).magnitude;
            // The blend factor is 1 - dist/distToOriginalPos. With distToOriginalPos 3, a distance
            // of 3 gives the detail rotation and 0.3 gives 90% of the way to the original.
            // Quaternion.Slerp clamps the factor to 0..1.
            activeBot.transform.rotation = Quaternion.Slerp(activeBotDetailRotation, activeBotOriginalRotation, 1 - dist2Target / distToOriginalPos);

            // On arrival the transition ends and the velocities and elapsed are reset for the next
            // detail visit.
            if (dist2Target <= 0.05F) {
                exitingDetailMode = false;
                transition = false;
                detailCameraVelocity = Vector3.zero;
                detailCubeVelocity = Vector3.zero;
                elapsed = 0;
            }
        }
        
        if (activeBotControl != null) {

            Vector3 activeCenter;

            // An empty creation has no bounds to centre on, so its transform position is used
            // instead.
            if (!activeBotControl.isEmpty) {
                activeCenter = activeBotControl.GetCenter();
            }
            else
                activeCenter = activeBotControl.transform.position;
            
            Ray camRay = new Ray(editorCamera.transform.position, activeCenter - editorCamera.transform.position);
            float distToCenter = Vector3.Distance(activeCenter, editorCamera.transform.position);
            RaycastHit hit = new RaycastHit();
            
            // Each wall is shown, then hidden if the vector from the cube to the wall and the
            // vector from the wall to the camera point the same way, meaning the wall is on the
            // camera's side. For example, wall offset (0,0,-1) with the camera 5 units further
            // along -z gives a dot product of 5, so that wall is hidden.
            if (gridCube.activeInHierarchy)
                foreach (Transform child in gridCube.transform)
                    if (child.name == "Walls")
                        foreach (Transform child2 in child.transform) {
                            child2.gameObject.SetActive(true);
                            Vector3 toWall = child2.position - gridCube.transform.position;
                            Vector3 toCamera = editorCamera.transform.position - child2.position;
                            if (Vector3.Dot (toWall, toCamera) > 0) 
                                child2.gameObject.SetActive(false);
                        }
            
            lastCenter = activeCenter;
        }
        else if (activeBot)
            gridCube.transform.position = activeBot.transform.position;

        // The grid light tracks the cube everywhere except in the selector.
        if (mode != Modes.SELECTOR)
            gridLight.transform.position = gridCube.transform.position;
        
        if (correctZoom) {
            cameraController.CorrectZoom();
            correctZoom = false;
        }

        // While the curve's position is at most 1, the flash texture is stretched to the current
        // screen size and its alpha is taken from the curve. flashTexture must be assigned
        // whenever Flash has been called.
        if (flashCurve != null && flashCurve.Position() <= 1.0f) {
            if (flashTexture.pixelInset.width != Screen.width)
                flashTexture.pixelInset = new Rect(
                    flashTexture.pixelInset.x,
                    flashTexture.pixelInset.y,
                    Screen.width,
                    flashTexture.pixelInset.height);
            if (flashTexture.pixelInset.height != Screen.height)
                flashTexture.pixelInset = new Rect(
                    flashTexture.pixelInset.x,
                    flashTexture.pixelInset.y,
                    flashTexture.pixelInset.width,
                    Screen.height);

            flashTexture.color = new Color(
                flashTexture.color.r,
                flashTexture.color.g,
                flashTexture.color.b,
                flashCurve.V());
        }      

        readyToSave = true;
        // HandleCaches limits itself to one pass per second, so calling it every frame is cheap.
        HandleCaches();
        
        bool snapPaused = WindowsSnapHandler.paused;
        
        // The pause check runs before Util.screen is updated below. This lets PauseApp compare the
        // new, narrower width against the previous one; if the update ran first, the widths would
        // always match.
        if (snapPaused && !paused) PauseApp();
        if (!snapPaused && paused) UnpauseApp();
        
        if(Screen.width != Util.screen.width || Screen.height != Util.screen.height) {
        	Util.screen.width  = Screen.width;
        	Util.screen.height = Screen.height;
        }
    }

    public void OnApplicationQuit() {
        // Only the editing modes have an open creation to finish.
        if ((mode == Modes.EDITOR || mode == Modes.CONSTRUCTION || mode == Modes.REALIZER)) {
            if (activeBotControl) {
                // An unstarted blueprint construction, or a creation with no parts, floating parts
                // or grabbed parts, is deleted rather than kept. Anything else gets its thumbnail
                // refreshed.
                if (activeBotControl.inConstruction && !activeBotControl.BlueprintWasStarted())
                    DeleteStructure(activeBotControl.modelID);
                else if (activeBotControl.parts.Count == 0 && activeBotControl.floatingParts.Count == 0 && activeBotControl.grabbedParts.Count == 0)
                    DeleteStructure(activeBotControl.modelID);
                else
                    UpdateThumbnail();
            } else if (selectorController.zooming && selectorController.deleteAfterTrans) {
                // With no bot loaded, a selector zoom that was marked to delete its target deletes
                // that structure. The selector stores IDs as strings, so the ID is parsed back to
                // an int.
                DeleteStructure(int.Parse(selectorController.activeSelector.modelIDs[selectorController.activeSelector.zoomIndex]));
            }
        }
    }
    
    public void OnApplicationPause() {
        if (mode == Modes.EDITOR || mode == Modes.CONSTRUCTION || mode == Modes.REALIZER) UpdateThumbnail();
    }
    
    public static void UpdateThumbnail() {
        if (activeBotControl)
            creationThumbnailContainer.UpdateThumbnail(activeBotControl.modelID.ToString(), false);
    }
    
    /// <summary>
    /// Linear search by reference. Returns -1 when the control is not in loadedBots.
    /// </summary>
    public static int GetStructureIndex(BotControl botControl) {
        for (int i = 0; i < loadedBots.Count; i++)
            if (loadedBots[i] == botControl)
                return i;
        return -1;
    }

    /// <summary>
    /// Rebuilds both thumbnail sets from storage after StructureLoader.CleanSave. Unlike Start,
    /// blueprints are loaded from blueprintNames and kitNames rather than from blueprintOrder.
    /// </summary>
    public static void ReloadStructures() {
        StructureLoader.CleanSave();
        creationThumbnailContainer.ClearThumbnails(false);
        blueprintThumbnailContainer.ClearThumbnails(true);
        creationIDs = StructureLoader.GetCreationIDs();
        blueprintIDs = StructureLoader.GetBlueprintIDs();
        creationNames = StructureLoader.GetCreationNames();
        blueprintNames = StructureLoader.GetBlueprintNames();

        kitNames = StructureLoader.GetKitNames();

        creationThumbnailContainer.LoadThumbnails(creationIDs, false);
        blueprintThumbnailContainer.LoadThumbnails(blueprintNames, true);
        blueprintThumbnailContainer.LoadThumbnails(kitNames, true);

        // The first creation becomes active when at least one exists after reload.
        if (creationIDs.Count > 0)
            SetActiveStructure(creationIDs[0]);
    }

    /// <summary>
    /// Counts the creation container's model IDs, not creationIDs.
    /// </summary>
    public static bool CreationListEmpty() {
        return (creationThumbnailContainer.modelIDs.Count == 0);
    }
    
    /// <summary>
    /// Removes the structure from storage and removes its thumbnail.
    /// </summary>
    public static void DeleteStructure(int modelID) {
        StructureLoader.DeleteStructure(modelID);
        creationThumbnailContainer.DeleteThumbnail(modelID.ToString(), false);
    }
    
    public static void SaveActiveStructure() {
        // Saving is skipped while any part is grabbed.
        if (activeBotControl.grabbedParts.Count > 0) return;

        // The structure is saved in the grid cube's unrotated frame. Parts are parented to the
        // control, the control is set to identity, parts are unparented, and floating parts are
        // rotated by the inverse cube rotation about the bot's position.
        Quaternion invRot = Quaternion.Inverse(gridCube.transform.rotation);

        activeBotControl.ParentPartsToControl();
        activeBotControl.transform.rotation = Quaternion.identity;
        activeBotControl.UnParentParts();
        activeBotControl.RotateFloatingAround(activeBotControl.transform.position, invRot);
        
        StructureLoader.SaveStructure(activeBotControl);

        // The same steps in reverse put the parts and floating parts back in the cube's current
        // rotation after the save.
        activeBotControl.RotateFloatingAround(activeBotControl.transform.position, gridCube.transform.rotation);

        activeBotControl.ParentPartsToControl();
        activeBotControl.transform.rotation = gridCube.transform.rotation;
        activeBotControl.UnParentParts();
        // The thumbnail is only marked dirty here; it is not redrawn in this call.
        creationThumbnailContainer.MarkThumbnailDirty(activeBotControl.modelID.ToString());
    }
    
    public static bool CanUndo(bool ignorePosing) {
        // Unless ignorePosing is set, undo is refused while posing or while parts are grabbed,
        // because ReloadActiveStructure would replace the bot under them.
        if (!ignorePosing && (posing || activeBotControl.grabbedParts.Count > 0))
            return false;
        return StructureLoader.CanUndo(activeBotControl.modelID);
    }
    
    public static bool CanUndo() {
        return CanUndo(false);
    }
    
    public static bool Undo() {
        if (!CanUndo()) return false;
        // Displacers are cached before the reload destroys the current bot.
        activeBotControl.CacheAllDisplacers();
        StructureLoader.Undo(activeBotControl.modelID);
        ReloadActiveStructure();
        return true;
    }
    
    public static bool CanRedo(bool ignorePosing) {
        // For an in-construction bot in construction mode, redo is always reported as possible,
        // before the posing and grab checks.
        if (mode == Modes.CONSTRUCTION && activeBotControl.inConstruction) return true;
        if (!ignorePosing && (posing || activeBotControl.grabbedParts.Count > 0))
            return false;
        return StructureLoader.CanRedo(activeBotControl.modelID);
    }
    
    public static bool CanRedo() {
        return CanRedo(false);
    }
    
    public static bool Redo() {
        if (!CanRedo()) return false;
        activeBotControl.CacheAllDisplacers();
        StructureLoader.Redo(activeBotControl.modelID);
        ReloadActiveStructure();
        return true;
    }
    
    public static void ReloadActiveStructure() {
        // A fresh copy is loaded from storage and fitted to the current scene. The old bot is
        // destroyed only afterwards.
        BotControl newBot = StructureLoader.LoadCreation(activeBotControl.modelID);

        Vector3 offset = new Vector3();
        // offset is the new bot's move from its loaded position to the old bot's position. For
        // example, loaded at (0,0,0) with the active bot at (0,2.3,4) gives (0,2.3,4), and the
        // floating parts are shifted by the same amount.
        offset = newBot.transform.position;
        newBot.transform.position = activeBotControl.transform.position;
        offset = newBot.transform.position - offset;
        newBot.TranslateFloating(offset);

        // Floating parts are rotated into the grid cube's rotation about the cube's position, and
        // the holder takes that rotation too.
        floatingHolder.transform.position = gridCube.transform.position;
        floatingHolder.transform.rotation = Quaternion.identity;

        newBot.RotateFloatingAround(floatingHolder.transform.position, gridCube.transform.rotation);
        floatingHolder.transform.rotation = gridCube.transform.rotation;
        
        newBot.transform.rotation = activeBotControl.transform.rotation;

        Quaternion deltaRotation;

        if (!newBot.isEmpty && !activeBotControl.isEmpty) {
            deltaRotation = activeBotControl.rootPart.transform.rotation * Quaternion.Inverse(newBot.rootPart.transform.rotation);
            deltaRotation = gridCube.transform.rotation;
            // Both non-empty: the new root keeps the old root's orbit normal.
            newBot.rootPart.orbitNormal = activeBotControl.rootPart.orbitNormal;
        }
        
        else if (newBot.isEmpty && !activeBotControl.isEmpty) {
            // The new state is empty, so the old root's orientation and orbit normal are recorded.
            lastRootOrientation = activeBotControl.rootPart.transform.rotation;
            deltaRotation = gridCube.transform.rotation;
            lastOrbitNormal = activeBotControl.rootPart.orbitNormal;
        }

        else if (!newBot.isEmpty && activeBotControl.isEmpty) {
            deltaRotation = lastRootOrientation * Quaternion.Inverse(newBot.rootPart.transform.rotation);
            deltaRotation = gridCube.transform.rotation;
            // Going from empty to non-empty: the root orbits around the cube's current up axis.
            newBot.rootPart.orbitNormal = gridCube.transform.up;
        }
        
        // The old bot is destroyed and the static references are switched to the new one.
        Object.Destroy(activeBot);
        activeBot = newBot.gameObject;
        activeBotControl = newBot;

        // The mode follows the reloaded bot: construction mode is entered if it is in construction
        // and left if it is not.
        if(activeBotControl.inConstruction) {
            if(mode != Modes.CONSTRUCTION)
                EnterConstructionMode();
            activeBotControl.StartConstruction();
            SetMaxZ();
        } else if(mode == Modes.CONSTRUCTION)
            ExitConstructionMode();

        Resources.UnloadUnusedAssets();
        activeBot = activeBotControl.gameObject;
    }
    
    public static void SetActiveStructure(int modelID, bool startConstruction) {
        int index = creationIDs.IndexOf(modelID);
        // An ID not in creationIDs is logged and nothing else changes.
        if (index == -1) {
            Debug.Log("Invalid modelID " + modelID + ".");
            return;
        }

        // Detail and construction modes are exited first, while the old bot still exists for their
        // cleanup.
        if (mode == Modes.DETAIL) ExitDetailMode();
        if (mode == Modes.CONSTRUCTION) ExitConstructionMode();
        if(activeBot != null) Object.Destroy(activeBot);
        activeBotControl = StructureLoader.LoadCreation(modelID);
        activeBot = activeBotControl.gameObject;

        // SetMaxZ uses extents measured from the bot's centre, so calling it before the move to
        // origin gives the same result.
        if (!activeBotControl.isEmpty) {
            SetMaxZ();
        } else
            cameraMaxZ = cameraEmptyMaxZ;

        Vector3 offset = new Vector3();
        offset = activeBot.transform.position;
        // The bot is moved to origin and its floating parts are shifted by the same offset, as in
        // ReloadActiveStructure.
        activeBot.transform.position = origin;
        offset = activeBot.transform.position - offset;
        activeBotControl.TranslateFloating(offset);

        Util.SetLayerRecursively(activeBot, LayerMask.NameToLayer("Default"));
        
        // Stores the creation's index in creationIDs, not its model ID.
        FileControl.lastStructure = index;
        
        // The cube and the floating holder are reset to origin with no rotation.
        gridCube.transform.rotation = Quaternion.identity;
        gridCube.transform.position = origin;
        floatingHolder.transform.rotation = Quaternion.identity;
        floatingHolder.transform.position = origin;

        if (!activeBotControl.isEmpty) {
            Quaternion q = Quaternion.FromToRotation(activeBotControl.rootPart.transform.up, Vector3.up);
            float angle;
            Vector3 axis;
            q.ToAngleAxis(out angle, out axis);
            // The root's orbit normal is reset to world up.
            activeBotControl.rootPart.orbitNormal = Vector3.up;
        }

        // startConstruction forces inConstruction, so a freshly started blueprint enters
        // construction mode. The GUI reference comes from the blueprint thumbnail for the bot's
        // blueprintID.
        if(startConstruction || activeBotControl.inConstruction) {
            activeBotControl.inConstruction = true;
            EnterConstructionMode();
            activeBotControl.StartConstruction();
            SetMaxZ();
            gui.SetReference(blueprintThumbnailContainer.GetReference(activeBotControl.blueprintID));
        }

        creationThumbnailContainer.SetActiveStructure(modelID.ToString());
        // Blocks saving until the next Update has run after this load.
        readyToSave = false;
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Hides the cube, the bot and its floating parts, closes the editor GUI and shows the selector
    /// cube.
    /// </summary>
    public static void HideEditor() {
        gridCube.SetActive(false);
        if (activeBot) {
            activeBot.SetActive(false);
            activeBotControl.HideFloating();
        }

        gui.ExitEditor();
        selectorCube.SetActive(true);
    }
    
    public static void HideEditorGUI() {
        gui.CloseDrawers();
    }
    
    /// <summary>
    /// With showBot false, only the editor GUI is entered; the cube and holder stay as they are.
    /// </summary>
    public static void ShowEditor(bool showBot) {
        gui.EnterEditor();
        if (showBot) {
            gridCube.SetActive(true);
            floatingHolder.SetActive(true);
            selectorCube.SetActive(false);
        }
    }
    
    public static void ShowEditor() {
        ShowEditor(true);
    }
    
    public static void EnterSelector(bool deleteActive) {
        TouchControl.instance.EndAll();
        // The mode switches to SELECTOR before the environment, GUI and selector calls run.
        mode = Modes.SELECTOR;
        environmentTransition.SwitchEnvironments("Close", 0);
        HideEditorGUI();
        selectorController.ExitEditor(deleteActive);
    }
    
    public static void EndEnvironmentAnimations() {
        environmentTransition.EndAnimations();
    }

    public static void EnterSelector() {
        EnterSelector(false);
    }

    public static void SetActiveStructure(int modelID) {
        SetActiveStructure(modelID, false);
    }

    /// <summary>
    /// The new construction's ID and thumbnail are inserted at the same index, so the list and the
    /// container stay in the same order.
    /// </summary>
    public static void StartBlueprintConstruction(int modelID, int index) {
        int newModelID = StructureLoader.NewBlueprintConstruction(modelID, index);
        creationIDs.Insert(index, newModelID);
        creationThumbnailContainer.NewThumbnail(newModelID.ToString(), index);
    }

    public static bool NewCreation(bool enterEditor, int index) {
        // Returns false without creating anything at the maxCreations limit.
        if(creationIDs.Count >= maxCreations) return false;

        int newModelID = StructureLoader.NewCreation(index);
        creationIDs.Insert(index, newModelID);
        creationThumbnailContainer.NewThumbnail(newModelID.ToString(), index);
        // When enterEditor is true, the selector controller opens the new creation by its ID.
        if(enterEditor)
            selectorController.EnterCubeWithID(newModelID);
        
        return true;
    }
    
    /// <summary>
    /// The copy is inserted just after index, with its thumbnail copied from modelID. Returns -1 at
    /// the maxCreations limit and 0 otherwise.
    /// </summary>
    public static int CopyCreation(string modelID, int index) {
        if(creationIDs.Count >= maxCreations) return -1;

        Debug.Log("CopyCreation " + modelID + " " + index);

        int newModelID = StructureLoader.CopyCreation(index);
        creationIDs.Insert(index + 1, newModelID);
        creationThumbnailContainer.CopyThumbnail(newModelID.ToString(), index + 1, modelID);

        return 0;
    }

    /// <summary>
    /// Takes the first Displacer in the part's hierarchy and stores it in the static displacer
    /// before any checks. A zero partID, zero tiles or a missing MeshFilter ends the call early,
    /// leaving that value stored.
    /// </summary>
    public static void ActivateDisplacer(PartControl part, bool buildCollider) {
        Component[] displacers = part.GetComponentsInChildren(typeof(Displacer));
        if (displacers.Length > 0) {
            if (displacers.Length > 1)
                Debug.Log("Part hierarchy " + part.name + " has more than one Displacer");
            displacer = displacers[0] as Displacer;

            int partID = displacer.partID;
            if (partID == 0) {
                Debug.Log("Displacer has no partID, Displacer activation aborted");
                return;
            }

            if (displacer.wTiles == 0 || displacer.hTiles == 0)
                return;

            GameObject displacerObject = displacer.gameObject;
            MeshFilter mf = (MeshFilter)displacerObject.GetComponent(typeof(MeshFilter));
            
            if (mf == null) {
                Debug.Log("Displacer has no meshfilter, Displacer activation aborted");
                return;
            }

            // Detail subdivision is applied whether or not a collider is requested.
            displacer.subdivLevel = SUBDIVLEV_DETAIL;
            displacer.enabled = true;
            if(buildCollider) {
                // AddComponent builds the MeshCollider from the current MeshFilter mesh. The
                // inventory's base mesh for this partID is swapped in for that moment, then the
                // displayed mesh is put back. The collider is a trigger.
                if ((MeshCollider)displacerObject.GetComponent(typeof(MeshCollider)) == null) {
                    Mesh mesh = mf.sharedMesh;
                    float t1 = Time.realtimeSinceStartup;
                    GameObject pglob = Inventory.global.GetPartObject(0, partID);
                    GameObject pMFC = MeshUtils.GetMeshFilterChild(pglob);
                    MeshFilter pmf = (MeshFilter)pMFC.GetComponent(typeof(MeshFilter));
                    mf.sharedMesh = pmf.sharedMesh;
                    displacerObject.AddComponent(typeof(MeshCollider));
                    mf.sharedMesh = mesh;
                    MeshCollider mc = (MeshCollider)displacerObject.GetComponent(typeof(MeshCollider));
                    mc.isTrigger = true;

                } else
                    displacerObject.GetComponent<Collider>().enabled = true;
            }
            TexPaint.PrepareDisplacerLayers(displacer);
            // ExitDetailMode resets this layer to Default and destroys the MeshCollider.
            displacerObject.layer = LayerMask.NameToLayer("Displacer");
        }
    }

	public static void EnterEditor(int modelID) {
    	// The mode is set to EDITOR before SetActiveStructure runs, so that method's detail and
    	// construction exits do not apply.
    	mode = Modes.EDITOR;
        ShowEditor();
        SetActiveStructure(modelID);
        correctZoom = true;
        timeLastEnterEditor = Time.time;
    }

    public static void ExitEditor() {
        HideEditor();
        Displacer.SetImmediateDestroy(false);
        if (activeBotControl != null)
            activeBotControl.UnHoverAll();
        Object.Destroy(activeBot);
        timeLastExitEditor = Time.time;
        // ExitEditor is also called from Start, when activeBot may still be null.
        GCHack.FreeTimes(10);
        TouchControl.instance.EndAll();
        posing = false;
    }

    public static void HandleCaches() {
        float timeNow = Time.time;
        // Runs at most once per second of Time.time.
        if (timeNow - timeLastHandledCaches < 1) return;

        timeLastHandledCaches = timeNow;
        
        // In the selector, displacer caches are cleared once 10 seconds have passed since leaving
        // the editor. Inventory.global.Timeout receives a time 5 seconds in the past.
        if (mode == Modes.SELECTOR) {
            if(timeNow - timeLastExitEditor >= 10) Displacer.ClearCaches();
            Inventory.global.Timeout(5, timeNow - 5);

		} else {
            // In editor modes, unused assets are unloaded at most every 10 seconds.
            if (timeNow - timeLastUnload >= 10) {
                Resources.UnloadUnusedAssets();
                timeLastUnload = timeNow;
            }
            // Five seconds after entering the editor, unused displacer meshes are destroyed once
            // and immediate destroy is switched on. ExitEditor switches it off again.
            if (timeNow - timeLastEnterEditor >= 5 && !Displacer.IsImmediateDestroy()) {
                Displacer.DestroyUnusedMeshes();
                Displacer.SetImmediateDestroy(true);
            }
            // The realizer passes a time 5 seconds in the past; the other editor modes pass 15
            // seconds.
            if (mode == Modes.REALIZER) Inventory.global.Timeout(5, timeNow - 5);
            else Inventory.global.Timeout(5, timeNow - 15);
        }
    }

    public static void EnterPreDetailMode() {
        // Each of these guards makes a repeated enter or exit do nothing.
        if (mode == Modes.PREDETAIL) return;

        mode = Modes.PREDETAIL;
        TouchControl.instance.EndAll();
        gui.EnterPreDetail();
        activeBotControl.HideFloating();
    }
    
    public static void ExitPreDetailMode() {
        if (mode == Modes.EDITOR) return;

        mode = Modes.EDITOR;
        TouchControl.instance.EndAll();
        gui.ExitPreDetail();
        activeBotControl.ShowFloating();
    }

    public static void EnterDetailMode(PartControl part) {
        // Proceeds only from PREDETAIL.
        if (mode != Modes.PREDETAIL || mode == Modes.DETAIL) return;
        
        mode = Modes.DETAIL;
        TouchControl.instance.EndAll();
        activePart = part;

        // calculate distance of camera from detail part
        float ratio = Mathf.Max(1, 1.0f * Screen.width / Screen.height / 1.3333334f);
        Vector3 b = part.GetComponent<Collider>().bounds.extents;
        // The part must have a Collider. For example, extents (0.5,0.5,0.5) give avgDist 2.25.
        float avgDist = (b.x + b.y + b.z) * 1.5f;

        // With a 60 degree field of view: tan 30° ≈ 0.577, multiplied by (2.25/1.333 + 0.5) =
        // 2.19, gives about 1.26.
        detailCameraDist = Mathf.Tan(0.5F * Mathf.Deg2Rad * editorCamera.fieldOfView) * (avgDist / ratio + detailCameraPadding);

        // The original pose is saved for the exit animation.
        activeBotOriginalPosition = activeBot.transform.position;
        activeBotOriginalRotation = activeBot.transform.rotation;
        cubeOriginalPosition = gridCube.transform.position;
        // The part's target lies detailCameraDist along world +z from the camera. Update moves the
        // bot toward it.
        activePartDetailPosition = editorCamera.transform.position + new Vector3(0, 0, detailCameraDist);
        enteringDetailMode = true;
        exitingDetailMode = false;
        transition = true;
        gui.EnterDetail(part.PartID);

        guiAudio.Play("transition_detail_in");
    }

    public static void ExitDetailMode() {
        // Does nothing unless in DETAIL and not already leaving.
        if (mode != Modes.DETAIL || exitingDetailMode) return;
        TouchControl.instance.EndAll();
        float t1 = Time.realtimeSinceStartup;
        // The mode returns to PREDETAIL at once, while Update keeps animating the bot back.
        mode = Modes.PREDETAIL;

        // The displacer's detail-only collider and layer are undone, and it is kept in
        // exitingDisplacer.
        if (displacer) {
            GameObject dg = displacer.gameObject;
            dg.layer = LayerMask.NameToLayer("Default");
            MeshCollider dmc = (MeshCollider)dg.GetComponent(typeof(MeshCollider));
            if (dmc) Object.Destroy(dmc);
            exitingDisplacer = displacer;
            displacer = null;
        }

        activePart = null;
        activeBotControl.ResetFocus();
        gui.ExitDetail();
        activeBotDetailRotation = activeBot.transform.rotation;
        exitingDetailMode = true;
        enteringDetailMode = false;
        transition = true;
        
        // Saves with the bot still at its detail pose, in the cube's current rotation.
        SaveActiveStructure();

        guiAudio.Play("transition_detail_out");
    }
    
    public static void EnterConstructionMode() {
        if (mode == Modes.CONSTRUCTION) return;
        TouchControl.instance.EndAll();
        mode = Modes.CONSTRUCTION;
        gui.EnterConstruction();
    }
    
    /// <summary>
    /// When finished is true, the undo history of the active creation is cleared.
    /// </summary>
    public static void ExitConstructionMode(bool finished) {
        if (mode != Modes.CONSTRUCTION) return;
        TouchControl.instance.EndAll();
        mode = Modes.EDITOR;
        gui.ExitConstruction();
        if(finished) StructureLoader.ClearHistory(activeBotControl.modelID);
    }

    public static void ExitConstructionMode() {
        ExitConstructionMode(false);
    }

    public static void EnterRealizerMode() {
        // The GUI decides whether the realizer can open; the current mode is not checked here.
        if (!gui.CanEnterRealizerMode()) return;
        TouchControl.instance.EndAll();
        mode = Modes.REALIZER;
        gui.EnterRealizerMode();
        activeBotControl.HideFloating();
        guiAudio.Play("realizer_all_off");
    }

    public static void ExitRealizerMode() {
        if (mode != Modes.REALIZER) return;
        TouchControl.instance.EndAll();
        mode = Modes.EDITOR;
        gui.ExitRealizerMode();
        activeBotControl.ShowFloating();
        guiAudio.Play("realizer_all_on");
    }
    
    public static void ExitStartupMode() {
        if(mode == Modes.STARTUP) mode = Modes.SELECTOR;
    }
    
    public static void SetMaxZ() {
        if (activeBotControl == null) return;

        if (activeBotControl.isEmpty) {
            cameraTargetZ = editorCamera.transform.position.z + minZoom;
            cameraMaxZ = editorCamera.transform.position.z + maxZoom;
        } else {
            Bounds bounds = activeBotControl.GetBounds();
            Vector3 activeCenter = activeBotControl.GetCenter();

            // Extents are the larger distance from the centre to either side of the bounds on x
            // and on y.
            float xExtent = Mathf.Max(bounds.max.x - activeCenter.x, activeCenter.x - bounds.min.x);
            float yExtent = Mathf.Max(bounds.max.y - activeCenter.y, activeCenter.y - bounds.min.y);

            // For example, yExtent 2 and xExtent 1 give 4.2 and 1.8. The larger value plus padding
            // 1 is 5.2, which lies inside [3, 9.5], so the target is camera z + 5.2.
            float vZoomLvl = vZoomFactor * yExtent;
            float hZoomLvl = hZoomFactor * xExtent;

            // Creations in construction use a fixed target of minZoom × 1.5 = 4.5 past the camera.
            if(activeBotControl.inConstruction)
                cameraTargetZ = editorCamera.transform.position.z + minZoom * 1.5f;
            else
                cameraTargetZ = Mathf.Clamp(
                    editorCamera.transform.position.z + Mathf.Max (vZoomLvl, hZoomLvl) + zoomPadding,
                    editorCamera.transform.position.z + minZoom,
                    editorCamera.transform.position.z + maxZoom);
            cameraMaxZ = editorCamera.transform.position.z + maxZoom;
        }
    }

    /// <summary>
    /// Moves the cube, the grid light and the floating parts together so they keep their relative
    /// positions.
    /// </summary>
    public static void CubeTranslate(Vector3 translation) {
        gridCube.transform.position += translation;
        gridLight.transform.position += translation;
        activeBotControl.TranslateFloating(translation);
    }
    
    public static void OpenPartDrawer() {
        gui.OpenPartDrawer();
    }
    
    public static void OpenModifyDrawer() {
        gui.OpenModifyDrawer();
    }

    public static void ReOpenPartDrawer() {
        gui.ReOpenPartDrawer();
    }
    
    public static void ReOpenModifyDrawer() {
        gui.ReOpenModifyDrawer();
    }
    
    public static bool PartDrawerIsOpen() {
        return gui.PartDrawerIsOpen();
    }

    public static void OpenBuyPane(string kitId) {
        OpenBuyPane(kitId, null);
    }

    public static void OpenBuyPane(string kitId, CompilerGenerated.bl callback) {
        gui.OpenBuyPane(kitId, callback);
    }

    public static void Flash() {
        // Each call restarts the fade that Update applies to flashTexture.
        flashCurve = new LinearInterpol(1.0f, 0, flashDuration);
    }

    public static void SetOverlay(float alpha, float depth, int layer) {
        // The overlay is created once from the prefab and sized to the screen only at creation.
        if (!overlayObject && overlayPrefab) {
            overlayObject = Object.Instantiate(overlayPrefab) as GameObject;
            overlayObject.GetComponent<GUITexture>().pixelInset = new Rect(
                overlayObject.GetComponent<GUITexture>().pixelInset.x,
                overlayObject.GetComponent<GUITexture>().pixelInset.y,
                Screen.width,
                overlayObject.GetComponent<GUITexture>().pixelInset.height);
            overlayObject.GetComponent<GUITexture>().pixelInset = new Rect(
                overlayObject.GetComponent<GUITexture>().pixelInset.x,
                overlayObject.GetComponent<GUITexture>().pixelInset.y,
                overlayObject.GetComponent<GUITexture>().pixelInset.width,
                Screen.height);
        }
        
        if (overlayObject) {
            // The alpha is scaled by overlayMaxAlpha, so alpha 1 gives 0.157. depth becomes the
            // object's z position.
            overlayObject.GetComponent<GUITexture>().color = new Color(
                overlayObject.GetComponent<GUITexture>().color.r,
                overlayObject.GetComponent<GUITexture>().color.g,
                overlayObject.GetComponent<GUITexture>().color.b,
                alpha * overlayMaxAlpha);
            overlayObject.transform.position = new Vector3(
                overlayObject.transform.position.x,
                overlayObject.transform.position.y,
                depth
                );
            overlayObject.layer = layer;
        }
    }
    
    public static void HideOverlay() {
        // The overlay object is kept and made fully transparent, so a later SetOverlay reuses it.
        if (overlayObject) overlayObject.GetComponent<GUITexture>().color = new Color(
            overlayObject.GetComponent<GUITexture>().color.r,
            overlayObject.GetComponent<GUITexture>().color.g,
            overlayObject.GetComponent<GUITexture>().color.b,
            0);
    }
    
    public static Material GetSkyboxMat() {
        // Returns null when no skybox camera is assigned.
        return skyboxCamera ? skyboxCamera.GetComponent<Skybox>().material : null;
    }

    public void PauseApp() {
        if (!paused) {
            // Pauses only if the screen has become narrower than the width recorded in
            // Util.screen. The splash stays in pauseScreen until the pause ends.
            if (Screen.width < Util.screen.width) {
            	paused = true;
                pauseScreen = Object.Instantiate(fullScreenSplash) as GameObject;
            }
        }
    }
    
    public void UnpauseApp() {
        if (paused) {
            // Resumes only once the width matches the recorded width again.
            if (Screen.width == Util.screen.width) {
            	paused = false;
            	Object.Destroy(pauseScreen);
            }
        }
    }
    
    /// <summary>
    /// The order of blueprint thumbnails that Start loads.
    /// </summary>
    [SerializeField] public string[] blueprintOrder;
    
    public GUITexture flashTexture;
    /// <summary>
    /// The static curve drives flashTexture, which belongs to this instance.
    /// </summary>
    [System.NonSerialized] public static LinearInterpol flashCurve;
}
