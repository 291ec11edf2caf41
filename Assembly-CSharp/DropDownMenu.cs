/*
 * Builds one button per string under layoutParent, shows and hides itself as the menu, and writes
 * the chosen item into the field's Text while keeping its index. Init can be called again: it
 * destroys the old buttons first and leaves the menu hidden until OpenDropDown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

using UnityEngine.EventSystems;
using UnityEngine.Events;

[Serializable]
public class DropDownMenu : MonoBehaviour {

    public GameObject field;

    public GameObject menuButtonPrefab;

    public GameObject layoutParent;

    String[] menuItems;

    /// <summary>
    /// -1 means nothing has been chosen, and GetSelected then returns an empty string.
    /// </summary>
    int selectedIndex = -1;

    // Use this for initialization
    public virtual void Init(String[] menuItems)
    {
        // Clean up first since the menu can be opened more than once
        Button[] buttons = GetComponentsInChildren<Button>(true);
        for(int i = 0; i < buttons.Length; ++i)
            Destroy(buttons[i].gameObject);

        this.menuItems = menuItems;

        for (int i = 0; i < menuItems.Length; i++)
        {

            GameObject newButton = Instantiate(menuButtonPrefab) as GameObject;
            newButton.GetComponentInChildren<Text>().text = menuItems[i];

            // Copied inside each iteration so every listener keeps its own index instead of
            // sharing the loop variable.
            int itemIndex = i;
            newButton.GetComponent<Button>().onClick.AddListener(delegate(){SetField(itemIndex);});

            newButton.transform.SetParent(layoutParent.transform, false);

        }

        gameObject.SetActive(false);

    }

    public virtual void OpenDropDown()
    {

        gameObject.SetActive(true);

    }

    public virtual void CloseDropDown()
    {

        gameObject.SetActive(false);

    }

    public virtual void SetField(int index)
    {


        // An out-of-range index leaves the selection unchanged but still closes the menu.
        if(index >= 0 && index < menuItems.Length)
        {
            field.GetComponentInChildren<Text>().text = menuItems[index];
            selectedIndex = index;
        }
        CloseDropDown();
    }

    public virtual String GetSelected()
    {

        if(menuItems != null && menuItems.Length>0 && selectedIndex >= 0 && selectedIndex < menuItems.Length){

            return menuItems[selectedIndex];

        }

        return string.Empty;
    }

    public virtual int GetSelectedIndex()
    {
        return selectedIndex;
    }
}
