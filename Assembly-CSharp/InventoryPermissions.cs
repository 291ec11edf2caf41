/*
 * Keeps one global list of permitted item ids, built by merging kit lists loaded from
 * Resources/Kits/KitLists. Permission checks add the prefix kit_, part_ or blueprint_ to an id and
 * search that list. The static constructor loads the "default" kit before any member is used.
 * AddKit loads each kit name at most once, appends its KitList entries, and then calls every
 * registered listener with the kit name. A listener added later is not called for kits that are
 * already loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public static class InventoryPermissions
{
    public static string[] permittedItems = new string[0];
    public static List<string> addedKits = new List<string>();
    public static readonly List<Action<string>> permissionListeners = new List<Action<string>>();

    static InventoryPermissions()
    {
        AddKit("default");
    }

    /// <summary>
    /// Linear search with ordinal string equality; a null array permits nothing.
    /// </summary>
    public static bool IsPermitted(string id)
    {
        if (permittedItems == null)
        {
            return false;
        }
        for (int i = 0; i < permittedItems.Length; i++)
        {
            if (permittedItems[i] == id)
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsKitPermitted(string name)
    {
        return IsPermitted("kit_" + name);
    }

    public static bool IsPartPermitted(string partId)
    {
        return IsPermitted("part_" + partId);
    }

    public static bool IsBlueprintPermitted(string name)
    {
        return IsPermitted("blueprint_" + name);
    }

    /// <summary>
    /// Also returns true for a name whose resource was missing, because AddKit records the name
    /// before loading it.
    /// </summary>
    public static bool HasBeenAdded(string kitName)
    {
        return addedKits.IndexOf(kitName) != -1;
    }

    public static void AddKit(string kitName)
    {
        if (addedKits.IndexOf(kitName) == -1)
        {
            addedKits.Add(kitName);
        }
        else
        {
            return;
        }

        TextAsset json = Resources.Load<TextAsset>("Kits/KitLists/" + kitName);

        if (json == null)
        {
            Debug.Log("Invalid kit name: " + kitName);
            return;
        }

        Dictionary<string, object> jsonParsed = Json.Deserialize(json.text) as Dictionary<string, object>;
        // The resource must be a JSON object with a "KitList" array.
        List<object> kitList = jsonParsed["KitList"] as List<object>;

        // Grows the list by copying it into a new array sized to the old length plus the kit's
        // entries; a non-string entry leaves a null slot that matches no prefixed id.
        string[] newItems = new string[permittedItems.Length + kitList.Count];

        Array.Copy(permittedItems, newItems, permittedItems.Length);

        for (int i = permittedItems.Length; i < newItems.Length; i++)
        {
            string item = kitList[i - permittedItems.Length] as string;
            if (item != null)
            {
                newItems[i] = item;
            }
            else
            {
                Debug.Log("Illegal item at kitList index " + i);
            }
        }

        permittedItems = newItems;

        foreach (Action<string> listener in permissionListeners)
        {
            listener(kitName);
        }
    }

    public static void AddPermissionListener(Action<string> listener)
    {
        permissionListeners.Add(listener);
    }
}
