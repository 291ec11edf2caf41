/*
 * Builds the part drawer tree from metadata. MetaFilter turns each value of its key into a child,
 * each carrying a filter delegate made from the key and value. The child is a KitItem when
 * InventoryPermissions does not permit that value as a kit, and a PartFilter otherwise. A
 * PartFilter lists parts by reading the JSON resource PartFilters/<key>/<name>/partlist and
 * wrapping each permitted part ID in a PartItem. KitItem adds a purchase step: opening an
 * unpermitted kit under the key "kit" opens the buy pane. Its purchase callback then reselects
 * either the kit or the level's last selected item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class MetaFilter : IconItem {
	
	public String key;
	public String[] values;
	
	public MetaFilter(String key, String[] values) {
		this.key 		= key;
		this.values 	= values;
		path			= "Drawers/Icons/MetaFilter/";
		textureName 	= path+key+unsel;
	}
	
	public override DrawerItem[] GetSubItems() {
		Boolean hasPermissionTrue = true;
		if(subItems != null)
			return subItems;
		
		// Children are built once and cached, so later calls do not re-check kit permissions.
		subItems = new DrawerItem[values.Length];
		
		for(int i = 0; i < values.Length; i++){
			
			var value = values[i];
			
			DrawerItem item = null;
			var hasPermission = InventoryPermissions.IsKitPermitted(value); 
			if(hasPermission != hasPermissionTrue) 
				 item = new KitItem(value, key, new PartIndexFilterDelegate(Sharp.Utils.MakeDrawerItemFilter(key, value)));
			else 
				item = new PartFilter(value, key, new PartIndexFilterDelegate(Sharp.Utils.MakeDrawerItemFilter(key, value)));
			
			subItems[i] = item;
		}
		return subItems;
	}
	
	public override void Select() { 
		UpdateIcon(path+key+sel);
		selected = true;
	}
	
	public override void Unselect() { 
		UpdateIcon(path+key+unsel); 
		selected = false;
	}
}

[Serializable()]
public class PartFilter : IconItem {
	
	public String name;
	public String key;
	public PartIndexFilterDelegate filter;
	
	public PartFilter(String n, String k, PartIndexFilterDelegate f){
		name = n;
		key 		= k;
		filter 		= f;
		path			= "Drawers/Icons/PartFilter/";
		textureName 	= path+name+unsel;
	}
	
	public override DrawerItem[] GetSubItems() {
		// The list is rebuilt on every call, unlike MetaFilter's cached list, and the resource
		// must hold a "Parts" array of strings.
		var dict = MiniJSON.Json.Deserialize((Resources.Load("PartFilters/" + key + "/" + name + "/partlist", typeof(TextAsset)) as TextAsset).text) as Dictionary<String, System.Object>;
		var plist = dict["Parts"] as List<System.Object>;
		
		
		var pitems = new List<PartItem>();
		foreach(var p in plist) {
			// Under the "kit" key every listed part is kept, whatever its own permission.
			if(InventoryPermissions.IsPartPermitted((string)p) || key == "kit") {
				pitems.Add(new PartItem((string)p)); 
			}
		}
		subItems = pitems.ToArray(); 
		return subItems;
	}
	
	public override void Select() { 
		UpdateIcon(path+name+sel);
		selected = true;
	}
	
	public override void Unselect() { 
		UpdateIcon(path+name+unsel); 
		selected = false;
	}
	
	public override String GetIdentifier() { return name; }
}

[Serializable()]
public class KitItem : PartFilter {
	private string kitId;
	public KitItem(String n, String k, PartIndexFilterDelegate f) : base(n, k, f)  {
		name = n;
		key 		= k;
		filter 		= f;
		kitId = name;
		path			= "Drawers/Icons/PartFilter/";
		textureName 	= path+name+unsel;
	}
	
	public override DrawerItem[] GetSubItems() {
		if(key == "kit" && 
			!InventoryPermissions.IsKitPermitted(name)) {
			StateControl.OpenBuyPane(kitId, PurchaseCallback);
		}
		// The base list is returned even while the buy pane is open.
		return base.GetSubItems();
	}

	public virtual void PurchaseCallback(String kitId, Boolean success) {
		if(success) {
			level.root.SelectItem(this);
			StateControl.selectorController.UnlockKit(kitId);
		}
		else 
			level.root.SelectItem(level.lastSelectedItem);
	}
	
	public override String GetIdentifier() { return kitId; }
}
