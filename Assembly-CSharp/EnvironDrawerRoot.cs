/*
 * Builds the environment drawer: a parts menu whose ground, background, sky and kit icons call
 * back into environmentTransition, plus a box icon that closes and reopens the environment. Icons
 * carry string ids, either a group name ending in one digit or a bare digit, which the callbacks
 * parse into indices; changes are logged through Mixpanel and stored with
 * StateControl.SaveActiveStructure. A kit sets foreground, sky and background together from
 * kitBackgrounds and kit_to_sky. When levels are opened, OpenItems reads the current environment
 * state back into the icon selection, so the menu shows what is active.
 */
using System;
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class EnvironDrawerRoot : DrawerRoot
{
    /// <summary>
    /// Shared target of every callback and the source OpenItems reads to restore selections; it
    /// must be assigned before any icon or OpenItems runs.
    /// </summary>
    public EnvironmentTransition environmentTransition;
    /// <summary>
    /// Background value per kit, indexed by kit number 0 to 4 in kitCallBack and by
    /// activeForeground in OpenItems, where it is compared whole against the activeBackground bit
    /// mask; it needs at least five entries.
    /// </summary>
    public int[] kitBackgrounds;

    // item array indices
    private int FOREGROUND = 0;
    private int BACKGROUND = 1;
    private int SKY = 2;
    private int KIT = 3;

    /// <summary>
    /// Kit id to the name logged for kit changes; keys are the same digit strings the kit icons
    /// pass.
    /// </summary>
    [System.NonSerialized]
    private static Hash kit_to_name = new Hash
    {
        {"0", "space"},
        {"1", "underwater"},
        {"2", "ruins"},
        {"3", "ice"},
        {"4", "desert"}
    };

    /// <summary>
    /// Kit id to sky index: kitCallBack switches to it, and OpenItems requires it to equal
    /// activeSky before showing a kit as selected; the values are boxed ints, hence the Equals and
    /// the cast.
    /// </summary>
    [System.NonSerialized]
    private static Hash kit_to_sky = new Hash
	{
        {"0", 2}, // space -> black
		{"1", 0}, // underwater -> green
		{"2", 3}, // ruins -> red
		{"3", 0}, // ice -> green
		{"4", 1}  // desert -> blue
	};

    /// <summary>
    /// Keyed by the full sky icon id such as "skies2", because callBack looks the name up before
    /// stripping the digit.
    /// </summary>
    [System.NonSerialized]
    private static Hash sky_to_name = new Hash
	{
		{"skies0", "green" },
		{"skies1", "blue" },
		{"skies2", "black" },
		{"skies3", "red" }
	};

    /// <summary>
    /// Keyed by the bare digit, since the background callbacks receive only the index string.
    /// </summary>
    [System.NonSerialized]
    private static Hash bg_to_name = new Hash
	{
		{"0", "moon" },
		{"1", "planet" },
		{"2", "stars" },
		{"3", "sun" },
		{"4", "redplanet" }
	};

    /// <summary>
    /// Keyed by the full foreground icon id, as with the sky names.
    /// </summary>
    [System.NonSerialized]
    private static Hash fg_to_name = new Hash
	{
		{"foregrounds0", "none" },
		{"foregrounds1", "ocean" },
		{"foregrounds2", "ruins" },
		{"foregrounds3", "ice" },
		{"foregrounds4", "desert" }
	};

    public override void Start()
    {
        // attach to root gameObject

        base.Start();
        // Index 0 is the parts menu and index 1 the box; OpenItems relies on this when it selects
        // index 0 or the last item.
        firstItems = new DrawerItem[2];

        string parentFilePath = "Drawers/Icons/Environments/";

        SelectedListItem root = new SelectedListItem(parentFilePath + "parts");

        // Order must match FOREGROUND, BACKGROUND, SKY and KIT, since those fields index this
        // array and are compared with selected indices in OpenItems.
        SelectedListItem[] parts = new SelectedListItem[]
		{
			new SelectedListItem(parentFilePath + "Parts/ground"),
			new SelectedListItem(parentFilePath + "Parts/bg"),
			new SelectedListItem(parentFilePath + "Parts/sky"),
			new SelectedListItem(parentFilePath + "kits")
		};

        // Foreground and sky ids are the group name plus one digit, which callBack splits back
        // into group and index.
        parts[FOREGROUND].AddItems(new IconItem[]
                                   {
                                       new IconItem(parentFilePath + "Parts/Grounds/none", delegate(string s) { callBack(s); }, "foregrounds0"),
                                       new IconItem(parentFilePath + "Parts/Grounds/ocean", delegate(string s) { callBack(s); }, "foregrounds1"),
                                       new IconItem(parentFilePath + "Parts/Grounds/ruins", delegate(string s) { callBack(s); }, "foregrounds2"),
                                       new IconItem(parentFilePath + "Parts/Grounds/ice", delegate(string s) { callBack(s); }, "foregrounds3"),
                                       new IconItem(parentFilePath + "Parts/Grounds/desert", delegate(string s) { callBack(s); }, "foregrounds4")
                                   }
        );

        parts[BACKGROUND].AddItems(new IconItem[]
                                   {
                                       new IconItem(parentFilePath + "Parts/Backgrounds/moon", delegate(string s) { activateBackgroundCallback(s); }, "0"),
                                       new IconItem(parentFilePath + "Parts/Backgrounds/planet", delegate(string s) { activateBackgroundCallback(s); }, "1"),
                                       new IconItem(parentFilePath + "Parts/Backgrounds/stars", delegate(string s) { activateBackgroundCallback(s); }, "2"),
                                       new IconItem(parentFilePath + "Parts/Backgrounds/sun", delegate(string s) { activateBackgroundCallback(s); }, "3"),
                                       new IconItem(parentFilePath + "Parts/Backgrounds/redplanet", delegate(string s) { activateBackgroundCallback(s); }, "4")
                                   }
        );

        parts[SKY].AddItems(new IconItem[]
                            {
                                new IconItem(parentFilePath + "Parts/Skyboxes/green", delegate(string s) { callBack(s); }, "skies0"),
                                new IconItem(parentFilePath + "Parts/Skyboxes/blue", delegate(string s) { callBack(s); }, "skies1"),
                                new IconItem(parentFilePath + "Parts/Skyboxes/black", delegate(string s) { callBack(s); }, "skies2"),
                                new IconItem(parentFilePath + "Parts/Skyboxes/red", delegate(string s) { callBack(s); }, "skies3")
                            }
        );

        parts[KIT].AddItems(new IconItem[]
                            {
                                new IconItem(parentFilePath + "Kits/space", delegate(string s) { kitCallBack(s); }, "0"),
                                new IconItem(parentFilePath + "Kits/ocean", delegate(string s) { kitCallBack(s); }, "1"),
                                new IconItem(parentFilePath + "Kits/ruins", delegate(string s) { kitCallBack(s); }, "2"),
                                new IconItem(parentFilePath + "Kits/ice", delegate(string s) { kitCallBack(s); }, "3"),
                                new IconItem(parentFilePath + "Kits/desert", delegate(string s) { kitCallBack(s); }, "4"),
                            }
        );

        // Background icons allow several selected at once; the unselect callback gets i as a
        // string, matching the "0" to "4" id of the select callback, so each icon toggles one
        // background on and off.
        if (parts[BACKGROUND].GetSubItems(true) != null)
        {
            for (int i = 0; i < parts[BACKGROUND].GetSubItems(true).Length; i++)
            {
                IconItem item = (IconItem)parts[BACKGROUND].GetSubItems(true)[i];
                item.multipleSelection = true;
                item.SetUnselectedCallback(delegate(string s) { deactivateBackgroundCallback(s); }, "" + i);
            }
        }

        root.AddItems(parts);

        firstItems[0] = root;

        // Selecting the box closes the environment and unselecting it opens it again.
        IconItem close = new IconItem(parentFilePath + "box", delegate(string s) { closeCallback(s); }, string.Empty);
        close.SetUnselectedCallback(delegate(string s) { openCallback(s); }, string.Empty);

        firstItems[1] = close;
    }

    /// <summary>
    /// Example: id "4" switches to background kitBackgrounds[4], foreground 4 and sky 1. When all
    /// three already match, nothing is logged or saved, so picking the active kit again changes
    /// nothing.
    /// </summary>
    public virtual void kitCallBack(string name)
    {
        int toSwitchTo = int.Parse(name);
        if (environmentTransition.activeBackground != kitBackgrounds[toSwitchTo] ||
            environmentTransition.activeForeground != toSwitchTo ||
            !environmentTransition.activeSky.Equals(kit_to_sky[name]))
        {
            Mixpanel.LogEnvironmentModified("kits", (string)kit_to_name[name]);
            environmentTransition.SetBackground(kitBackgrounds[toSwitchTo], false, false);
            environmentTransition.SwitchEnvironments("foregrounds", toSwitchTo);
            environmentTransition.SwitchEnvironments("skies", (int)kit_to_sky[name]);
            StateControl.SaveActiveStructure();
        }
    }

    public virtual void callBack(string name)
    {
        // Only the last character is the index, so ids carry digits 0 to 9; "skies3" gives clipNum
        // 3 and group "skies". Logging happens only when the index differs from the active one,
        // but the switch and save below run every time.
        int clipNum = int.Parse(name.Substring(name.Length - 1, 1));
        if (name.Contains("foregrounds") && clipNum != environmentTransition.activeForeground)
        {
            Mixpanel.LogEnvironmentModified("foregrounds", (string)fg_to_name[name]);
        }
        else if (name.Contains("skies") && clipNum != environmentTransition.activeSky)
        {
            Mixpanel.LogEnvironmentModified("skies", (string)sky_to_name[name]);
        }
        callBack(name.Substring(0, name.Length - 1), clipNum);
    }

    public virtual void callBack(string name, int index)
    {
        environmentTransition.SwitchEnvironments(name, index);
        StateControl.SaveActiveStructure();
    }

    /// <summary>
    /// Logs and saves only when activateBackground returns true and saving is ready; the log name
    /// is looked up with the unparsed digit string.
    /// </summary>
    public virtual void activateBackgroundCallback(string index)
    {
        if (environmentTransition.activateBackground(int.Parse(index)) && StateControl.readyToSave)
        {
            Mixpanel.LogEnvironmentModified("backgrounds", (string)bg_to_name[index]);
            StateControl.SaveActiveStructure();
        }
    }

    public virtual void deactivateBackgroundCallback(string index)
    {
        // Same gating as activation, logging the background's name for its removal.
        if (environmentTransition.deactivateBackground(int.Parse(index)) && StateControl.readyToSave)
        {
            Mixpanel.LogEnvironmentModified("backgrounds", (string)bg_to_name[index]);
            StateControl.SaveActiveStructure();
        }
    }

    /// <summary>
    /// Runs when the box icon is unselected; saving waits until StateControl.readyToSave is set.
    /// </summary>
    public virtual void openCallback(string arg)
    {
        environmentTransition.SwitchEnvironments("Open", 0);

        if (StateControl.readyToSave)
            StateControl.SaveActiveStructure();
    }

    /// <summary>
    /// Runs when the box icon is selected.
    /// </summary>
    public virtual void closeCallback(string arg)
    {
        environmentTransition.SwitchEnvironments("Close", 0);

        if (StateControl.readyToSave)
            StateControl.SaveActiveStructure();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Syncs selection with environmentTransition at each depth and returns the count from
    /// base.OpenItems unchanged.
    /// </summary>
    public override int OpenItems(DrawerItem[] items)
    {
        // On the first level the top choice follows the environment: open selects the parts menu
        // at index 0, closed selects the last item, the box.
        if (openLevels.Count == 0)
        {
            if (environmentTransition.IsOpen())
            {
                environmentTransition.SwitchEnvironments("Open", 0);
                Select(items, 0);
            }
            else
            {
                Select(items, items.Length - 1);
            }
        }

        int reconstructedStack = base.OpenItems(items);
        // With two levels open, fewer than two of them counted by the base and the parts menu
        // chosen, the kit list is opened directly; the recursive call adds the third level, which
        // the block below then syncs.
        if (openLevels.Count == 2)
        {
            if (openLevels.Count - reconstructedStack < 2 && GetSelectedIndex(openLevels[0]) == 0)
            {
                Select(openLevels[1], KIT);
                OpenItems(openLevels[1][KIT].GetSubItems());
            }
        }

        if (openLevels.Count >= 3)
        {
            if (openLevels.Count - reconstructedStack < 3)
            {
                if (GetSelectedIndex(openLevels[1]) == FOREGROUND)
                {
                    Select(openLevels[2], environmentTransition.activeForeground);
                }
                else if (GetSelectedIndex(openLevels[1]) == BACKGROUND)
                {
                    for (int i = 0; i < openLevels[2].Length; i++)
                    {
                        // activeBackground is a bit mask: for 5, binary 101, the moon and stars
                        // icons are selected and the rest unselected.
                        if ((environmentTransition.activeBackground & (1 << i)) != 0)
                            openLevels[2][i].Select();
                        else openLevels[2][i].Unselect();
                    }
                }
                else if (GetSelectedIndex(openLevels[1]) == SKY)
                {
                    Select(openLevels[2], environmentTransition.activeSky);
                }
                else if (GetSelectedIndex(openLevels[1]) == KIT)
                {
                    // A kit shows as selected only while sky and background still equal that kit's
                    // values for the active foreground; changing any layer alone leaves no kit
                    // selected. The XOR is zero only when both masks are equal.
                    UnselectAll(openLevels[2]);
                    if (environmentTransition.activeSky.Equals(kit_to_sky[string.Empty + environmentTransition.activeForeground])
                           && (kitBackgrounds[environmentTransition.activeForeground] ^ environmentTransition.activeBackground) == 0)
                    {
                        Select(openLevels[2], environmentTransition.activeForeground);
                    }
                }
            }
        }

        return reconstructedStack;
    }

    public override void OpenAll()
    {
        base.OpenAll();
    }

    public override void CloseAll()
    {
        base.CloseAll();
    }
}
