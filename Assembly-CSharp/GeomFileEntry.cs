/*
 * Turns a part mesh into binary STL for an archive, either as a coroutine writing into a
 * StringBuilder or as a blocking call returning a byte array. Both paths first add the entry and a
 * pair of events to the shared static pendingGeoms list under pendingGeomsLock. Other code then
 * sets the first event to proceed or the second to cancel. On proceed the mesh is scaled,
 * tessellated and displaced when a map is present, exported, stripped of its large arrays, and
 * counted in numGenerated.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using LiquidEngine.Tools;

[Serializable]
public class GeomFileEntry : ArchiveEntry {
	/// <summary>
	/// Shared across all entries and incremented by both export paths without taking the lock.
	/// </summary>
	[NonSerialized] public static int numGenerated = 0;
	
	//
	// public data fields
	//
	public int partIndex;
	public int partID;
	public float size;
	public float dispAmount;
	public PartMesh mesh = null;
	public DisplacementMap dispMap = null;
	
	
	public GeomFileEntry( string fileName, int partIndex ) : base(fileName) {
		size = 1f;
		this.partIndex = partIndex;
	}


	//
	// concurrent workspace and methods
	//
	[NonSerialized] public static List<KeyValuePair<GeomFileEntry, ManualResetEvent[]>> pendingGeoms = new List<KeyValuePair<GeomFileEntry, ManualResetEvent[]>>();
	/// <summary>
	/// Held only around the Add in each export path.
	/// </summary>
	[NonSerialized] public static Mutex pendingGeomsLock = new Mutex();


	/// <summary>
	/// Queues this entry with two unsignalled events, then polls both every 50 ms, yielding between
	/// checks so the main thread keeps running until another party sets one; the second cancels.
	/// </summary>
	public override IEnumerator GetDataCoroutine( StringBuilder sb ) {
		// Index 0 means proceed and index 1 means cancel; this method never sets either.
		ManualResetEvent[] events = { new ManualResetEvent(false), new ManualResetEvent(false) };
		pendingGeomsLock.WaitOne();
		pendingGeoms.Add( new KeyValuePair<GeomFileEntry, ManualResetEvent[]>(this, events) );
		pendingGeomsLock.ReleaseMutex();
		
		int signalled;
		while ((signalled = WaitHandle.WaitAny(events, 50)) == WaitHandle.WaitTimeout) yield return new WaitForSeconds(0.1f);
		// WaitAny reports the lowest signalled index, so proceed wins if both are set; a cancel
		// leaves done false.
		if (signalled == 1) yield break;
		
		PartMesh dispPart = new PartMesh();
		// Scales both vertex positions and the displacement distance.
		float sizeFactor = size * RealizerPane.PRINT_SIZE_RATIO;
		if (dispMap != null) {
			// Tessellation can add geometry, so the copy is sized to the print limits rather than
			// the source; tids holds three indices per triangle.
			int maxNewVerts = RealizerPane.MAX_PRINT_VERTS;
			int maxNewTids  = RealizerPane.MAX_PRINT_TRIS * 3;
			dispPart.DeepCopyFrom(mesh, maxNewVerts, maxNewTids, sizeFactor, true);
			
			// The edge limit grows linearly above size 1: size 3 with a growth of 0.5 gives twice
			// PRINT_MAXEL.
			float maxel = (size > 1f) ? (RealizerPane.PRINT_MAXEL * (1+(size-1)*RealizerPane.MAXEL_GROWTH)) : RealizerPane.PRINT_MAXEL;
			Geometry.Tesselate(dispPart, maxel, Inventory.MIN_NORM, StateControl.SUBDIVLEV_PRINT );
			dispPart.ShrinkToFit();
			// Displace reads the multi-vertex list built from masterMap, so it is created after
			// tessellation and dropped once displacement is done.
			dispPart.mvList = Geometry.CreateMultiVertexList(dispPart.masterMap);
			dispPart.verts = dispMap.Displace(dispPart, dispAmount * sizeFactor);
			dispPart.mvList = null;
			dispPart.enMap = null;
			dispPart.mvList = null;
			GCHack.BigFree();
		} else {
			// Without a map the copy is sized exactly to the source mesh and only scaled.
			dispPart.DeepCopyFrom(mesh, mesh.numVerts, mesh.numTids, sizeFactor, true);
		}

		List<int[]> trisList = new List<int[]>();
		trisList.Add(dispPart.tids);
		ExportSTL.ExportBinary(dispPart.verts, trisList, sb);
		// The bytes are already in sb, so the mesh arrays are no longer needed.
		dispPart.verts = null;
		dispPart.tids = null;
		dispPart.uvs = null;
		dispPart.dnorms = null;
		GCHack.BigFree();
		
		numGenerated++;
		done = true;
	}


	/// <summary>
	/// Blocks with no timeout, so calling it from the thread meant to set the events would never
	/// return; yields null on cancel.
	/// </summary>
	public override byte[] GetData() {
		ManualResetEvent[] events = { new ManualResetEvent(false), new ManualResetEvent(false) };
		pendingGeomsLock.WaitOne();
		pendingGeoms.Add( new KeyValuePair<GeomFileEntry, ManualResetEvent[]>(this, events) );
		pendingGeomsLock.ReleaseMutex();
		
		if (WaitHandle.WaitAny(events) == 1) return null;
		
		PartMesh dispPart = new PartMesh();
		float sizeFactor = size * RealizerPane.PRINT_SIZE_RATIO;
		if (dispMap != null) {
			int maxNewVerts = RealizerPane.MAX_PRINT_VERTS;
			int maxNewTids  = RealizerPane.MAX_PRINT_TRIS * 3;
			dispPart.DeepCopyFrom(mesh, maxNewVerts, maxNewTids, sizeFactor, true);
			
			float maxel = (size > 1f) ? (RealizerPane.PRINT_MAXEL * (1+(size-1)*RealizerPane.MAXEL_GROWTH)) : RealizerPane.PRINT_MAXEL;
			Geometry.Tesselate(dispPart, maxel, Inventory.MIN_NORM, StateControl.SUBDIVLEV_PRINT );
			dispPart.ShrinkToFit();
			dispPart.mvList = Geometry.CreateMultiVertexList(dispPart.masterMap);
			dispPart.verts = dispMap.Displace(dispPart, dispAmount * sizeFactor);
			dispPart.mvList = null;
			dispPart.enMap = null;
			dispPart.mvList = null;
			GCHack.BigFree();
		} else {
			dispPart.DeepCopyFrom(mesh, mesh.numVerts, mesh.numTids, sizeFactor, true);
		}

		MemoryTributary mt = new MemoryTributary();
		List<int[]> trisList = new List<int[]>();
		trisList.Add(dispPart.tids);
		ExportSTL.ExportBinary(dispPart.verts, trisList, mt);
		mt.Close();
		dispPart.verts = null;
		dispPart.tids = null;
		dispPart.uvs = null;
		dispPart.dnorms = null;
		GCHack.BigFree();
		
		numGenerated++;
		return mt.ToArray();
	}
	
	/// <summary>
	/// True exactly when the tessellate-and-displace path runs.
	/// </summary>
	public override bool HasDispMap { get { return dispMap != null; } }
}
