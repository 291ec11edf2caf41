/*
 * Builds numbered icon drawers: IndexFilter and SimpleIndexFilter each lazily create `size` child
 * items, numbered 0 to size-1, on the first GetSubItems call, and return that same array on later
 * calls. Icon textures are named from a prefix plus the name or index plus the sel or unsel
 * suffix. For example, a filter named "Colour" under path "P/" gives children whose icons are
 * "P/Colour/0"+suffix, "P/Colour/1"+suffix and so on. IndexFilter pre-selects the child at
 * defaultSelected. SimpleIndexFilter instead hands each child its callback, which the child calls
 * with its path and index after a successful touch.
 */
using System;
using UnityEngine;

[Serializable()]
public class IndexFilter : IconItem {
	
	public String name;
	public int size;
	public int defaultSelected;
	
	public IndexFilter(String path, String name, int size, int defaultSelected) {
		this.path 		= path;
		this.name 		= name;
		this.size 		= size;
		this.defaultSelected = defaultSelected;
		textureName 			= path+name+unsel;
	}
	
	public override DrawerItem[] GetSubItems() {
		if(subItems != null)
			return subItems;
		
		// A size of zero gives an empty array, and a defaultSelected outside 0..size-1 leaves
		// every child unselected.
		subItems = new DrawerItem[size];
		
		for(int i = 0; i < size; i++){
			subItems[i] 			= new IndexItem(path+name+"/", i);
			if(i == defaultSelected)
				subItems[i].Select();
		}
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
}

[Serializable()]
public class IndexItem : IconItem {
	
	public int index;
	
	public IndexItem(String path, int index) {
		this.path 		= path;
		this.index 		= index;
		textureName 			= path + index + unsel;
	}
	
	public override void Select() { 
		UpdateIcon(path+index+sel);
		selected = true;
	}
	
	public override void Unselect() { 
		UpdateIcon(path+index+unsel); 
		selected = false;
	}
}

[Serializable()]
public class SimpleIndexFilter : IconItem {
	public String name;
	public int size;
	public SimpleIndexDelegate callBack;
	public SimpleIndexFilter(String path, String name, int size, SimpleIndexDelegate report) {
		this.path 		= path;
		this.name 		= name;
		this.size 		= size;
		this.callBack = report;
		textureName 			= path+name+unsel;
	}
	
	public override DrawerItem[] GetSubItems() {
		if(subItems != null)
			return subItems;
		
		subItems = new DrawerItem[size];
		
		// Each child gets its own delegate wrapping the same callBack, and its path ends in the
		// filter's name plus "/".
		for(int i = 0; i < size; i++)
			subItems[i] 		= new SimpleIndexItem(path+name+"/", i, new SimpleChildIndexDelegate(callBack));
		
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
}

[Serializable()]
public class SimpleIndexItem : IconItem {
	public int index;
	public SimpleChildIndexDelegate callBack;
	public SimpleIndexItem(String path, int index, SimpleChildIndexDelegate report) {
		this.path 		= path;
		this.index 		= index;
		this.callBack = report;
		textureName 			= path + index + unsel;
	}
	
	public override void Select() { 
		UpdateIcon(path+index+sel);
		selected = true;
	}
	
	public override void Unselect() { 
		UpdateIcon(path+index+unsel); 
		selected = false;
	}
	
	public override bool Touch(Finger finger) {
		var result = base.Touch(finger); 
		
		//if touch is successful call back to parent index object so it knows what item was selected
		if(result == true)
			callBack(path, index);
		
		return result;
	}
}
