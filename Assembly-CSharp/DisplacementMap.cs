/*
 * Builds a grid of displacement heights from a stack of image layers and uses it to push mesh
 * vertices outward. The grid `pixes` holds `height * width` floats, rendered tile by tile: only
 * tiles flagged in `dirty` are cleared and redrawn by `Update`. `SetJSON` loads the layers, then
 * `Cache` either adopts an identical grid already stored in the static `dispCache` under
 * `HashString()` or renders one and stores it there. A shared grid is never written in place,
 * because `Update` allocates a fresh copy first. `pixes` must be filled by `Cache` or `Update`
 * before `Displace` is called.
 */
using UnityEngine;
using System;
using UnityScript.Lang;
using Boo.Lang.Runtime;
using System.Collections.Generic;


[System.Serializable]
public class DisplacementMap
	{
	/// <summary>
	/// Shared by every instance, so one stored array may be referenced by several maps at once.
	/// </summary>
	[NonSerialized]
	public static System.Collections.Generic.Dictionary<string, float[]> dispCache = new Dictionary<string, float[]>();
	
	/// <summary>
	/// Upper bound on the tile count per axis accepted by IsValidDispmapSize.
	/// </summary>
	public const int MAX_DIMENSION = 64;
	
	/// <summary>
	/// Memoized result of HashString; MarkDirty and SetDirty set it to null so the next call
	/// rebuilds it.
	/// </summary>
	private string _hashString;
	
	public int hTiles;
	public int wTiles;
	public ImageLayer[] layers;
	public int tileDim;
	/// <summary>
	/// One flag per tile, stored row-major at index ty * wTiles + tx.
	/// </summary>
	private bool[] dirty;
	private bool someDirty;
	/// <summary>
	/// True while pixes is the array held in dispCache, so Update must allocate its own array
	/// before drawing.
	/// </summary>
	private bool sharing;
	public int height;
	public int width;
	public float[] pixes;
	
	
	public DisplacementMap (int wTiles, int hTiles, int tileDim)
		{
		this.hTiles = hTiles;
		this.wTiles = wTiles;
		this.tileDim = tileDim;
		Initialize();
		}
	
	/// <summary>
	/// For example, 16 by 8 passes, while 48 (not a power of two), 128 (above 64) and 0 all fail.
	/// </summary>
	public static bool IsValidDispmapSize (int width, int height)
		{
		return width >= 1 && width <= MAX_DIMENSION && Mathf.IsPowerOfTwo(width) && height >= 1 && height <= MAX_DIMENSION && Mathf.IsPowerOfTwo(height);
		}
	
	/// <summary>
	/// The tile counts are read only from the first layer. Missing "layers" or invalid counts
	/// throw; an empty list leaves the map reset and empty.
	/// </summary>
	public virtual void SetJSON (Dictionary<string, object> j_this)
		{
		
		int numLayers = 0;
		List<object> j_layers;
		if (j_this.ContainsKey("layers"))
			{
			object temp = j_this["layers"];
			if (!(temp is List<object>))
				temp = RuntimeServices.Coerce(temp, typeof(List<object>));
			
			j_layers = (List<object>)temp;
			numLayers = j_layers.Count;
			}
		else
			throw new Exception("No layers in Displacer JSON data");
		
		if (numLayers > 0)
			{
			object temp = j_layers[0];
			if (!(temp is Dictionary<string, object>))
				temp = RuntimeServices.Coerce(temp, typeof(Dictionary<string, object>));
			
			Dictionary<string, object> j_layer0 = (Dictionary<string, object>)temp;

			object tileRows = j_layer0["tileRows"];
			object tileColumns = j_layer0["tileColumns"];
			if (!(IsValidDispmapSize(RuntimeServices.UnboxInt32(tileRows), RuntimeServices.UnboxInt32(tileColumns))))
				throw new Exception("Invalid tile rows and/or columns in Displacer JSON data");
			
			wTiles = RuntimeServices.UnboxInt32(tileColumns);
			hTiles = RuntimeServices.UnboxInt32(tileRows);
			
			// Runs before the layers are built, because it replaces layers with an empty array and
			// resizes dirty, width and height from the new tile counts.
			Initialize();
			
			layers = new ImageLayer[numLayers];
			for (int i = 0; i < numLayers; i++)
				{
				layers[i] = new ImageLayer(0, 0, global::Inventory.@global);
				
				object temp2 = j_layers[i];
				if (!(temp2 is Dictionary<string, object>))
					temp2 = RuntimeServices.Coerce(temp2, typeof(Dictionary<string, object>));
				
				layers[i].SetJSON((Dictionary<string, object>)temp2);
				}
			
			// Runs only after every layer is loaded, since the cache key includes each layer's own
			// hash string.
			Cache();
			}
		else
			Initialize();
		}
	
	/// <summary>
	/// Only the layers are written; SetJSON recovers the tile counts from the first layer's data.
	/// </summary>
	public virtual Dictionary<string, object> GetJSON ()
		{
		Dictionary<string, object> j_this = new Dictionary<string, object>(1);

		List<object> j_layers = new List<object>(Extensions.get_length(layers));
		for (int i = 0; i < Extensions.get_length(layers); i++)
			{
			j_layers.Add(layers[i].GetJSON());
			}

		j_this["layers"] = j_layers;

		return j_this;
		}

	/// <summary>
	/// Does nothing if caching is off or there are no layers. On a hit, pixes takes the stored
	/// array and all tiles are marked clean. On a miss, Update renders the grid and the result is
	/// stored. In both cases the array is now shared.
	/// </summary>
	public virtual void Cache ()
		{
		if (!Displacer.cacheDispMaps || IsEmpty())
			return;
		
		string key = HashString();

		if (!(dispCache.TryGetValue(key, out pixes)))
			{
			Update();
			dispCache[key] = pixes;
			}
		else
			{
			SetDirty(false);
			}
		
		sharing = true;
		}
	
	/// <summary>
	/// The key is the Hasher code of the tile counts, tile size and layer count, written as a
	/// decimal string, followed by every layer's own hash string.
	/// </summary>
	public virtual string HashString ()
		{
		if (!(string.IsNullOrEmpty(_hashString)))
			return _hashString;
		
		Hasher h = new Hasher();
		h = h.Hash(hTiles).Hash(wTiles).Hash(tileDim).Hash(Extensions.get_length(layers));
		
		_hashString = h.hashCode.ToString();
		
		for (int i = 0; i < Extensions.get_length(layers); i++)
			_hashString = RuntimeServices.op_Addition(_hashString, layers[i].HashString());
		
		return _hashString;
		}

	/// <summary>
	/// Marks the tile and its eight neighbours, clipped to the grid. For example, (0,0) on a 4x4
	/// grid marks only (0,0), (1,0), (0,1) and (1,1).
	/// </summary>
	public virtual void MarkDirty (int tx, int ty)
		{
		for (int j = ty - 1; j <= ty + 1; j++)
			{
			for (int i = tx - 1; i <= tx + 1; i++)
				{
				if ((i >= 0 && i < wTiles) && (j >= 0 && j < hTiles))
					{
					dirty[j * wTiles + i] = someDirty = true;
					}
				}
			}
		
		_hashString = null;
		}
    

	public virtual void SetDirty (bool setDirty)
		{
		for ( int i = 0; i < Extensions.get_length(dirty); i++)
			dirty[i] = setDirty;
		
		someDirty = setDirty;
		_hashString = null;
		}
    
	public virtual bool IsDirty ()
		{
		return someDirty;
		}
    
	/// <summary>
	/// The index is not range-checked, so callers must keep tx in [0, wTiles) and ty in [0,
	/// hTiles).
	/// </summary>
	public virtual bool IsDirty (int tx, int ty)
		{
		return dirty[ty * wTiles + tx];
		}
    
	public virtual bool IsEmpty ()
		{
		return Extensions.get_length(layers) == 0;
		}
    
	public virtual void Reset ()
		{
		Initialize();
		}
    
	/// <summary>
	/// Returns false when nothing is dirty and a grid already exists. A shared or missing grid is
	/// replaced by a new zeroed array with every tile dirty, so the whole map is redrawn.
	/// </summary>
	public virtual bool Update ()
		{
		if (!someDirty && !RuntimeServices.EqualityOperator(pixes, null))
			return false;
		
		// if tex is shared, make a copy before we modify it
		if (sharing || RuntimeServices.op_Equality(pixes, null))
			{
			if (!RuntimeServices.EqualityOperator(pixes, null))
				GCHack.Free();
			
			pixes = new float[height * width];
			SetDirty(true);
			sharing = false;
			}
		
		// Refresh all dirty tiles
		for (int i = 0; i < hTiles; i++)
			{
			for (int j = 0; j < wTiles; j++)
				{
				if (dirty[i * wTiles + j])
					{
					dirty[i * wTiles + j] = false;
					
					int td = tileDim;

					// tile upper left coordinates
					int tileCornerIndex = i * td * width + j * td;
					
					// Set tile to null
					for (int u = 0; u < td; u++)
						{
						int rowOffsetIndex = tileCornerIndex + u * width;
						for (int x = 0; x < td; x++)
							{
							pixes[rowOffsetIndex + x] = 0f;
							}
						}
					
					// draw visible layers in order 0,1,2...
					for (int k = 0; k < Extensions.get_length(layers); k++)
						{
						ImageLayer layer = layers[k];
						// Layer k gets the previous layer's Weight at this tile, and layer 0 gets
						// 0. Every layer except the last must therefore cast to DispMapLayer.
						layer.blendParam1 = (k == 0) ? 0 : ((DispMapLayer) layers[k - 1]).Weight(j, i);
						
						layer.DrawTile(pixes, (uint) j, (uint) i, td);
						}
					}
				}
			}
		
		// All tiles should be refreshed now
		someDirty = false;
		
		return true;
		}
    
	/// <summary>
	/// Returns null if there are no layers or pixes is null. Each vertex samples the nearest texel:
	/// u=0.5 with width 64 gives x=32. A u of exactly 1 gives x=width, which is out of range, so
	/// that vertex stays where it is.
	/// </summary>
	public virtual Vector3[] Displace (PartMesh part, float amount)
		{
		if (IsEmpty())
			return null;

		if (pixes == null)
			{
			Debug.Log("Called Displace() on a DisplacementMap with no pixes (need to call Update?)");
			return null;
			}
		
		
		Vector3[] verts = part.verts;
		int numVerts = Extensions.get_length(verts);
		
		Vector2[] uvs = part.uvs;
		Vector3[] dnorms = part.dnorms;
		
		Vector3[] dverts = new Vector3[Extensions.get_length(part.verts)];
		
		for (int i = 0; i < numVerts; i++)
			{
			int x = (int)(uvs[i][0] * width);
			int y = (int)(uvs[i][1] * height);
			
			if (x >= 0 && x < width && y >= 0 && y < height)
				{
				float red = pixes[y * width + x];
				Vector3 d = amount * red * dnorms[i];
				Vector3 newVert = verts[i] + d;
				
				// Displacement is never allowed to push a vertex below z = 0.
				if (newVert.z < 0)
					newVert.z = 0;
				
				dverts[i] = newVert;
				}
			else
				{
				dverts[i] = verts[i];
				}
			}
		
		// average verts
		int[] mvList = part.mvList;
		int mvSize = Extensions.get_length(mvList);

		// mvList holds groups as a count n followed by n vertex indices. Each group is set to its
		// mean, so [2,5,9] replaces dverts[5] and dverts[9] with their average, and i advances by
		// 1+n per group.
		for (int i = 0; i < mvSize; )
			{
			int avgNum = mvList[i++];
			float avgWeight = 1.0f / (float) avgNum;
			Vector3 avgVert = Vector3.zero;
			
			int k = i;
			for (int j = 0; j < avgNum; j++) 
				avgVert = avgVert + (dverts[mvList[k++]] * avgWeight);
			
			for (int j = 0; j < avgNum; j++)
				dverts[mvList[i++]] = avgVert;
			}
		
		GCHack.BigFree();
		
		return dverts;
		}
    
    
    
	/// <summary>
	/// Maps still holding a stored array keep it, and their sharing flag still makes Update copy it
	/// before drawing.
	/// </summary>
	public static void ClearCache ()
		{
		GCHack.FreeTimes((float) (dispCache.Count / 2));
		dispCache.Clear();
		}
    
	/// <summary>
	/// Setting pixes to null forces the next Update to allocate a grid. SetDirty(true) marks every
	/// tile and clears the memoized hash.
	/// </summary>
	private void Initialize ()
		{
		height = hTiles * tileDim;
		width = wTiles * tileDim;
		
		layers = new ImageLayer[0];
		dirty = new bool[hTiles * wTiles];

		sharing = false;
		pixes = null;
		
		SetDirty(true);
		}
	}
