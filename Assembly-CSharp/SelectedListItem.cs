/*
 * Collects drawer items into one growing list and exposes them only while the item is selected,
 * unless the caller asks to ignore selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class SelectedListItem : IconItem {

	public SelectedListItem(String path):base(path, null, String.Empty) {}
	                           
	public virtual void AddItems(DrawerItem[] items) { 
        if(subItems == null || subItems.Length == 0) 
			subItems = items;
		else {
			// Existing items come first, then the new ones, so 3 existing plus 2 added gives 5.
			DrawerItem[] newSubItems = new DrawerItem[subItems.Length + items.Length];
			subItems.CopyTo(newSubItems, 0);
			items.CopyTo(newSubItems, subItems.Length);
			subItems = newSubItems;
		}
	}

	public virtual DrawerItem[] GetSubItems(Boolean ignoreSelection) {
		return (ignoreSelection || selected == true) ? subItems : null;
	}

	public override DrawerItem[] GetSubItems() {
		return GetSubItems(false);
	}
}
