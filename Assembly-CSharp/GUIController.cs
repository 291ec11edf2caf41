/*
 * Runs the editor screen's on-screen controls. Each frame, Update keeps the realize button's look
 * and touchability in step with CanEnterRealizerMode, refreshes blueprint highlights in
 * construction mode, lets only one drawer open to max at a time, and routes the Escape key. Touch
 * is a layered hit test: it swallows input during a pending reset or state transition, gives any
 * open modal pane first claim, then tries the detail GUI, undo/redo, snapshot, realize and back
 * buttons in that order. The Enter/Exit methods mirror each other around mode changes by showing
 * or hiding drawers and buttons. ExitPreDetail relies on state recorded by EnterPreDetail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GUIController : Controller, IGUIController
{
    public GameObject bottomCenterButtons;
    public GUITexture partSelector;
    public GUIStyle styling;

    /// <summary>
    /// Finger captured by Touch when it hits detailGUI. Move forwards only this finger, and End
    /// hands it to detailGUI and clears it.
    /// </summary>
    Finger detailGUIFinger;
    Finger constructionGUIFinger;
    Finger printGUIFinger;

    float partSelectorOpenIndent;

    /// <summary>
    /// Recorded by EnterPreDetail before it may force the modify drawer open. ExitPreDetail closes
    /// the drawer again only when this is false, so the earlier drawer state comes back.
    /// </summary>
    bool modifyDrawerWasOpen;

    /// <summary>
    /// While true, Touch returns true at once, so every touch is consumed and no button below
    /// reacts.
    /// </summary>
    bool confirmReset = false;

    public DetailGUI detailGUI;
    public ConstructionGUI constructionGUI;
    public UndoGUI undoButton;
    public UndoGUI redoButton;
    public RealizerPane realizerGUI;
    public SettingsPane settingsGUI;
    public AboutPane aboutGUI;
    public HelpController helpController;
    public ButtonPane backButton;
    public ButtonPane realizeButton;
    public ButtonPane snapshotButton;
    public SnapshotPane snapshotPane;
    public GameSnapshotPane gameSnapshotPane;
    public ButtonPane logoButton;
    public BuyPane buyPane;
    public DrawerRoot partDrawer;
    public DrawerRoot modifyDrawer;
    public DrawerRoot environDrawer;
    public DrawerRoot colorDrawer;
    public Animator animator;

    /// <summary>
    /// Activates the panes and buttons, then marks the snapshot, buy and about panes closed, so
    /// they begin closed while their objects are active.
    /// </summary>
    public virtual void Start()
    {
        snapshotPane.gameObject.SetActive(true);
        buyPane.gameObject.SetActive(true);
        aboutGUI.gameObject.SetActive(true);
        realizeButton.gameObject.SetActive(true);
        undoButton.gameObject.SetActive(true);
        redoButton.gameObject.SetActive(true);
        snapshotButton.gameObject.SetActive(true);
        detailGUI.enterButton.gameObject.SetActive(true);
        snapshotPane.open = false;
        buyPane.open = false;
        aboutGUI.open = false;
    }

    public virtual void Update()
    {
        // Checking altTextureOn before swapping means the texture and touchability change only
        // when entry becomes possible or impossible, not on every frame.
        if (StateControl.mode == Modes.EDITOR)
        {
            realizeButton.open = true;
            bool canEnterRealizerMode = CanEnterRealizerMode();

            if (!realizeButton.altTextureOn && !canEnterRealizerMode)
            {
                realizeButton.SetAltTexture();
                realizeButton.touchable = false;
            }
            else if (realizeButton.altTextureOn)
            {
                if (canEnterRealizerMode)
                {
                    realizeButton.ResetTexture();
                    realizeButton.touchable = true;
                }
            }
        }

        if (StateControl.mode == Modes.REALIZER)
            realizeButton.open = false;

        if (StateControl.mode == Modes.CONSTRUCTION)
            UpdateDrawerBlueprintHighlights();

        // Disabled while the snapshot pane or realizer settings is open, so a tap there cannot go
        // back underneath them.
        backButton.touchable = !(snapshotPane.open || realizerGUI.settings.open);

        // Only one drawer may be opening to max, with priority part, then modify, then
        // environment. Example: part and environment both opening sets the flag from the part
        // drawer, so environDrawer is reset.
        bool needToOpenDrawer = partDrawer.IsOpeningToMax();

        //modify drawer opening
        if (modifyDrawer.IsOpeningToMax())
            if (needToOpenDrawer) modifyDrawer.ResetDrawer();
            else needToOpenDrawer = true;

        //environment drawer opening
        if (environDrawer.IsOpeningToMax())
            if (needToOpenDrawer) environDrawer.ResetDrawer();
            else needToOpenDrawer = true;


        // Nested ifs bind each else to the nearest if. The web view closes first. In selector
        // mode, Escape closes the about pane, deletes help, or quits when no help is active.
        // Elsewhere it closes the snapshot pane, then settings, and otherwise acts like the back
        // button.
        if (Input.GetKeyDown(KeyCode.Escape))
            if (settingsGUI.IsWebViewVisible())
                settingsGUI.HideWebView();
            else if (StateControl.mode == Modes.SELECTOR)
                if (HelpController.helpActive)
                    if (aboutGUI.open)
                        aboutGUI.open = false;
                    else
                        helpController.DeleteHelp();
                else
                    Application.Quit();
            else if (snapshotPane.open)
                snapshotPane.Close();
            else if (settingsGUI.open)
                settingsGUI.Close();
            else
                GoBack();
    }

    /// <summary>
    /// Returns true when this controller claims the touch. Undo/redo hits, and misses on every
    /// button, return false.
    /// </summary>
    public override bool Touch(Finger finger, int catchOrder)
    {
        if (confirmReset)
            return true;

        if (StateControl.transition)
        {
            Debug.Log("transition");
            return true;
        }

        // An assigned gameSnapshotPane takes the place of snapshotPane, both for this modal check
        // and for the snapshot button below. An open pane claims every touch, and a touch it
        // rejects closes it.
        if (gameSnapshotPane)
        {
            if (gameSnapshotPane.open)
            {
                if (!gameSnapshotPane.Touch(finger, catchOrder))
                    gameSnapshotPane.open = false;
                return true;
            }
        }
        else
        {
            if (snapshotPane.open)
            {
                if (!snapshotPane.Touch(finger, catchOrder))
                    snapshotPane.Close();
                else
                    snapshotPane.Hit(finger.position);
                return true;
            }
        }

        // The buy pane is modal in the same way: it claims all touches, and one it rejects closes
        // it.
        if (buyPane.open)
        {
            if (!buyPane.Touch(finger, catchOrder))
                buyPane.Close();
            else
                buyPane.Hit(finger.position);
            return true;
        }

        if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.PREDETAIL
            || StateControl.mode == Modes.DETAIL)
        {
            // The finger is remembered so that later Move and End calls for it reach detailGUI.
            if (detailGUI.Hit(finger))
            {
                detailGUIFinger = finger;
                return true;
            }
        }

        if (StateControl.mode == Modes.EDITOR || StateControl.mode == Modes.CONSTRUCTION)
        {
            // Returning false leaves undo and redo touches unclaimed by this controller.
            if (undoButton.Hit(finger.position) || redoButton.Hit(finger.position))
                return false;
        }

        if (gameSnapshotPane)
        {
            if (!gameSnapshotPane.open && StateControl.mode == Modes.EDITOR && !environDrawer.IsMaxOpen()
                && snapshotButton.Hit(finger.position))
            {
                gameSnapshotPane.open = true;
                return true;
            }
        }
        else
        {
            // The opening check stops a second Open coroutine from starting while one is already
            // running. The snapshot button works only in editor mode and only while the
            // environment drawer is not fully open.
            if (!snapshotPane.open && !snapshotPane.opening && StateControl.mode == Modes.EDITOR && !environDrawer.IsMaxOpen()
                && snapshotButton.Hit(finger.position))
            {
                StartCoroutine(snapshotPane.Open());
                return true;
            }
        }


        // The hit test comes first, but CanEnterRealizerMode still gates entry, even if Update has
        // not yet made the button untouchable.
        if (realizeButton.Hit(finger.position) && CanEnterRealizerMode())
        {
            StateControl.EnterRealizerMode();
            return true;
        }

        if (backButton.Hit(finger.position))
        {
            Mixpanel.LogHomeScreenClick("back button");

            // If GoBack finds no step back for the current mode, the touch falls through
            // unclaimed.
            if (GoBack())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Steps back one mode and returns false only for modes outside the handled cases, such as
    /// SELECTOR. The true argument to EnterSelector is passed when the bot has no parts, floating
    /// parts or grabbed parts, or in construction when no blueprint was started.
    /// </summary>
    public virtual bool GoBack()
    {
        bool goback = true;
        Modes previousMode = StateControl.mode;
        switch (StateControl.mode)
        {
            case Modes.REALIZER:
                StateControl.ExitRealizerMode();
                break;

            case Modes.DETAIL:
                StateControl.ExitDetailMode();
                StateControl.ReOpenModifyDrawer();
                break;

            case Modes.PREDETAIL:
                StateControl.ExitPreDetailMode();
                break;

            case Modes.EDITOR:
                if (StateControl.activeBotControl.parts.Count == 0 && StateControl.activeBotControl.floatingParts.Count == 0 && StateControl.activeBotControl.grabbedParts.Count == 0)
                    StateControl.EnterSelector(true);
                else
                    StateControl.EnterSelector();

                animator.SetBool("enterSelector", true);
                break;
            case Modes.CONSTRUCTION:
                // Highlights are cleared here because Update refreshes them only while in
                // construction mode.
                RemoveDrawerBlueprintHighlights();

                if (!StateControl.activeBotControl.BlueprintWasStarted())
                    StateControl.EnterSelector(true);
                else
                    StateControl.EnterSelector();

                animator.SetBool("enterSelector", true);
                constructionGUI.CloseReference();
                break;

            default:
                goback = false;
                break;
        }

        return goback;
    }

    /// <summary>
    /// Every move is reported as handled, but only the captured detail finger is forwarded.
    /// </summary>
    public override bool Move(Finger finger, int catchOrder)
    {
        if (finger == detailGUIFinger)
            detailGUI.Move(finger);

        return true;
    }

    public override bool Stationary(Finger finger, int catchOrder)
    {
        // A finger held still is treated as a move, so detailGUI keeps getting updates.
        return Move(finger, catchOrder);
    }

    public override bool End(Finger finger, int catchOrder)
    {
        if (finger == detailGUIFinger)
        {
            detailGUI.End(finger);
            detailGUIFinger = null;
        }
        else if (finger == constructionGUIFinger)
        {
            constructionGUI.End(finger);
            constructionGUIFinger = null;
        }

        return true;
    }

    public override bool Cancel(Finger finger, int catchOrder)
    {
        // A cancelled touch runs the same release path as an ended one, so the captured finger is
        // cleared.
        return End(finger, catchOrder);
    }

    public virtual void CloseDrawers()
    {
        partDrawer.CloseAll();
        modifyDrawer.CloseAll();
        environDrawer.CloseAll();
    }

    public virtual void OpenPartDrawer()
    {
        OpenDrawer(partDrawer);
    }

    public virtual void OpenModifyDrawer()
    {
        OpenDrawer(modifyDrawer);
    }

    public virtual void OpenEnvironmentDrawer()
    {
        // new int[1] is {0}, so the environment drawer opens at its first index.
        environDrawer.OpenIndicies(new int[1], false);
    }

    /// <summary>
    /// Does nothing unless drawer.Open is true. Otherwise it opens the drawer fully and resets each
    /// of the other two drawers that is open, leaving at most one of the three open.
    /// </summary>
    public virtual void OpenDrawer(IDrawerRoot drawer)
    {
        if (drawer.Open)
        {
            drawer.MaxOpen();

            if (modifyDrawer.open && drawer != modifyDrawer)
                modifyDrawer.ResetDrawer();

            if (partDrawer.open && drawer != partDrawer)
                partDrawer.ResetDrawer();

            if (environDrawer.open && drawer != environDrawer)
                environDrawer.ResetDrawer();
        }
    }

    public virtual void ReOpenPartDrawer()
    {
        if (partDrawer.open)
            partDrawer.ReOpen();
    }

    public virtual void ReOpenModifyDrawer()
    {
        if (modifyDrawer.open)
            modifyDrawer.ReOpen();
    }

    public virtual bool PartDrawerIsOpen()
    {
        return partDrawer.open;
    }

    /// <summary>
    /// The color drawer is deactivated right after FadeOut. The other drawers stay active, and
    /// EnterEditor activates them again.
    /// </summary>
    public virtual void ExitEditor()
    {
        partDrawer.FadeOut();
        modifyDrawer.FadeOut();
        environDrawer.FadeOut();
        colorDrawer.FadeOut();
        colorDrawer.gameObject.SetActive(false);
        detailGUI.gameObject.SetActive(false);

        backButton.open = false;
        snapshotButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
        realizeButton.open = false;


        constructionGUI.ExitConstruction();
    }

    public virtual void EnterEditor()
    {
        partDrawer.gameObject.SetActive(true);
        partDrawer.FadeIn();
        modifyDrawer.gameObject.SetActive(true);
        modifyDrawer.FadeIn();
        environDrawer.gameObject.SetActive(true);
        environDrawer.FadeIn();
        detailGUI.gameObject.SetActive(true);

        backButton.open = true;
        snapshotButton.open = true;
        undoButton.open = true;
        redoButton.open = true;
        realizeButton.open = true;

        // The part drawer reopens at indices {0, 1} and is opened fully.
        partDrawer.OpenIndicies(new int[] { 0, 1 }, false);
        partDrawer.MaxOpen();
    }

    public virtual void EnterPreDetail()
    {
        if (partDrawer.IsOpen())
            partDrawer.ResetDrawer();

        partDrawer.gameObject.SetActive(false);
        modifyDrawer.gameObject.SetActive(false);
        environDrawer.gameObject.SetActive(false);
        // Recorded only after the drawers are deactivated but before OpenIndicies below, so it
        // reflects the state before pre-detail.
        modifyDrawerWasOpen = modifyDrawer.open;

        snapshotButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
        realizeButton.open = false;

        // The cast requires modifyDrawer to be a ModDrawerRoot. The drawer opens at {1, 1} when
        // closed, or when its selected layer is 0.
        if (!modifyDrawer.open || ((ModDrawerRoot)modifyDrawer).GetSelectedLayer() == 0)
            modifyDrawer.OpenIndicies(new int[] { 1, 1 }, true);

        detailGUI.EnterPreDetail();
    }

    public virtual void ExitPreDetail()
    {
        partDrawer.gameObject.SetActive(true);
        modifyDrawer.gameObject.SetActive(true);
        environDrawer.gameObject.SetActive(true);

        if (!modifyDrawerWasOpen)
            modifyDrawer.CloseAll();

        snapshotButton.open = true;
        undoButton.open = true;
        redoButton.open = true;
        realizeButton.open = true;

        detailGUI.ExitPreDetail();
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the result is editor mode AND (an active, non-empty bot
    /// OR realizerGUI.ClosedInMake()). Example: in editor mode with an empty bot, it returns true
    /// only if ClosedInMake() is true.
    /// </summary>
    public virtual bool CanEnterRealizerMode()
    {
        BotControl activeControl = StateControl.activeBotControl;
        return StateControl.mode == Modes.EDITOR
            && (activeControl && !StateControl.activeBotControl.isEmpty || realizerGUI.ClosedInMake());
    }

    /// <summary>
    /// The realize button is left open here; Update sets it closed each frame in realizer mode.
    /// </summary>
    public virtual void EnterRealizerMode()
    {
        realizerGUI.open = true;

        partDrawer.gameObject.SetActive(false);
        modifyDrawer.gameObject.SetActive(false);
        environDrawer.gameObject.SetActive(false);
        detailGUI.gameObject.SetActive(false);
        snapshotButton.open = false;
        undoButton.open = false;
        redoButton.open = false;
    }

    public virtual void ExitRealizerMode()
    {
        realizerGUI.open = false;

        partDrawer.gameObject.SetActive(true);
        modifyDrawer.gameObject.SetActive(true);
        environDrawer.gameObject.SetActive(true);
        colorDrawer.FadeOut();
        colorDrawer.gameObject.SetActive(false);
        detailGUI.gameObject.SetActive(true);
        snapshotButton.open = true;
        undoButton.open = true;
        redoButton.open = true;
    }

    /// <summary>
    /// The modify drawer is activated and fully opened before detailGUI receives the part ID.
    /// </summary>
    public virtual void EnterDetail(String partID)
    {
        modifyDrawer.gameObject.SetActive(true);
        modifyDrawer.MaxOpen();
        detailGUI.EnterDetail(partID);
    }

    public virtual void EnterDetail()
    {
        // The parameterless overload passes an empty part ID.
        EnterDetail(String.Empty);
    }

    public virtual void ExitDetail()
    {
        modifyDrawer.gameObject.SetActive(false);
        detailGUI.ExitDetail();
    }

    public virtual void EnterConstruction()
    {
        detailGUI.gameObject.SetActive(false);
        modifyDrawer.gameObject.SetActive(false);
        environDrawer.gameObject.SetActive(false);
        snapshotButton.open = false;
        realizeButton.open = false;

        // Opens the part drawer at level 1, at the active bot's blueprintID, before the
        // construction GUI takes over.
        partDrawer.OpenIndicies(new int[] { 1, StateControl.activeBotControl.blueprintID }, false);
        constructionGUI.EnterConstruction();
    }

    public virtual void ExitConstruction()
    {
        detailGUI.gameObject.SetActive(true);
        // The overlay set by SetReference is cleared when construction ends.
        partDrawer.ClearOverlay();
        modifyDrawer.gameObject.SetActive(true);
        environDrawer.gameObject.SetActive(true);
        RemoveDrawerBlueprintHighlights();
        snapshotButton.open = true;
        realizeButton.open = true;

        constructionGUI.ExitConstruction();
    }

    public virtual void SetReference(Texture2D image)
    {
        // The reference image overlays the part drawer at the normalized point (0.5, 0.5).
        partDrawer.SetOverlay(image, new Vector3(0.5f, 0.5f, 0));
    }

    public virtual void OpenBuyPane(String kitId, CompilerGenerated.bl callback)
    {
        buyPane.OpenKit(kitId, callback);
    }

    /// <summary>
    /// Highlights items in the part drawer's third open level whose PartID belongs to an active
    /// blueprint part in the bot's current step, and clears the rest with null. Example: with
    /// currentStep 2, only active blueprint parts whose order is 2 are highlighted. The method
    /// reads index 2, so at least three levels must be open, and each item is cast to PartItem.
    /// </summary>
    public virtual void UpdateDrawerBlueprintHighlights()
    {
        BotControl botControl = (BotControl)StateControl.activeBot.GetComponent(typeof(BotControl));

        // If the active bot has no BotControl, the method logs and returns without touching the
        // highlights.
        if (!botControl)
        {
            Debug.Log("Unexpected, no active bot in UpdateDrawerBlueprintHighlights()");
            return;
        }

        List<DrawerItem[]> partDrawerLvls = partDrawer.OpenLevels;
        var partsLevel = partDrawerLvls[2];
        List<PartControl> botParts = botControl.parts;
        var currentStepActive = new List<string>();
        foreach (PartControl pc in botParts)
            if (pc.gameObject.activeInHierarchy && pc.order == botControl.currentStep
                && pc.blueprint)
                currentStepActive.Add(pc.PartID);

        foreach (PartItem item in partsLevel)
            item.SetHighlight(currentStepActive.Contains(item.PartID) ? "CircularGradient" : null);
    }

    /// <summary>
    /// Clears the highlight on every item in the third open level, the same level
    /// UpdateDrawerBlueprintHighlights sets.
    /// </summary>
    public virtual void RemoveDrawerBlueprintHighlights()
    {
        List<DrawerItem[]> partDrawerLvls = partDrawer.OpenLevels;
        var partsLevel = partDrawerLvls[2];

        foreach (PartItem item in partsLevel)
            item.SetHighlight(null);
    }
}
