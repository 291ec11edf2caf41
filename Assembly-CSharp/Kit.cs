/*
 * Serializable bundle of displacement map tiers and part mesh groups; the constructor fills every
 * list slot with an empty array instead of null.
 */
using System;
using System.Collections.Generic;
using LiquidEngine.Tools;

[Serializable]
public class Kit {
	public List<DispMap[]> dispMaps;
	public int[] dmNumTiles;

	public List<PartMesh[]> parts;
	public PartData[] partData;
	
	
	public Kit() {
		dmNumTiles = new int[0];
		
		dispMaps = new List<DispMap[]>( SimpleInventory.MAXTILEDIMS );
		for (int i = 0;  i < SimpleInventory.MAXTILEDIMS;  i++)  dispMaps.Add(new DispMap[0]);
		
		parts = new List<PartMesh[]>( 1 + 5 );
		// Adds seven slots, indices 0 through 6.
		for (int i = 0;  i <= 6;  i++)  parts.Add(new PartMesh[0]);
		
		partData = new PartData[0];
	}
}
