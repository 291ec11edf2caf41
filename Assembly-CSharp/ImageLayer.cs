/*
 * A DispMapLayer that holds a grid of tiles, each naming a kit, an item and a cell inside that
 * item's DispMap atlas, and renders them into a shared float pixel buffer scaled by the base
 * layer's _weights. SetJSON and GetJSON round-trip the tiles as four run-length-encoded arrays
 * next to the blend settings, and HashString condenses the same data. DrawTile either copies one
 * tile's atlas cell directly, keeping the larger value per pixel, or, with image blending on,
 * gathers the eight neighbours and calls MidpointBilinearBlend. That routine splits the tile into
 * four quadrants, mixes each with the three neighbours meeting at its corner, and writes the
 * result with the selected BlendFunction.
 */
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable()]
public class ImageLayer : DispMapLayer {

	/// <summary>
	/// Values start at 1, and the blend switch in MidpointBilinearBlend writes nothing for any
	/// other value.
	/// </summary>
	[System.Serializable()]
	public enum BlendFunction {
		/// <summary>
		/// Add sums weighted samples into the buffer, so layers drawn into the same buffer
		/// accumulate.
		/// </summary>
		Add = 1,
		/// <summary>
		/// Max keeps the larger of the existing pixel and the weighted sample.
		/// </summary>
		Max = 2,
		/// <summary>
		/// AddMax is Max with _param1 added to the weight before it scales the sample.
		/// </summary>
		AddMax = 3
	}

	//----------------------------------------------------------------
	// Tile
	//----------------------------------------------------------------
	[System.Serializable()]
	public struct Tile {
		/// <summary>
		/// The fields are shorts: SetJSON unboxes each as Int16, and GetJSON widens them to int for
		/// encoding.
		/// </summary>
		public short kitID;
		/// <summary>
		/// itemID 0 marks an empty cell. The direct draw skips it, and the blended draw treats it
		/// as missing.
		/// </summary>
		public short itemID;
		/// <summary>
		/// x and y pick a cell inside the item's DispMap atlas. Both are reduced modulo its
		/// numTiles when sampled.
		/// </summary>
		public short x;
		public short y;

		/// <summary>
		/// Zeroing itemID makes the tile empty.
		/// </summary>
		public void Reset() {
			kitID = 0;
			itemID = 0;
			x = y = 0;
		}
	}



	/// <summary>
	/// Row-major with index y*wTiles + x and length hTiles*wTiles. SetJSON replaces the whole
	/// array.
	/// </summary>
	protected Tile[] _tiles;				// store the tile data (kit, item, x, y)
	
	/// <summary>
	/// Supplies DispMap pixel data for a kit, an item and a size code. Both draw paths read through
	/// it.
	/// </summary>
	private IInventory inv;


	/// <summary>
	/// When false, blended quadrants use only the centre tile's weight instead of interpolating the
	/// neighbour weights.
	/// </summary>
	private bool _blendWeights;				// blend weights?

	/// <summary>
	/// Chooses between the neighbour-blending draw and the plain per-tile copy in DrawTile.
	/// </summary>
	private bool _blendImages;				// blend images?

	private BlendFunction _blendFunc;


	/// <summary>
	/// Added to the weight in the AddMax blend.
	/// </summary>
	private float _param1;					

	/// <summary>
	/// _param2 and _param3 are only stored, serialised and exposed as properties here.
	/// </summary>
	private float _param2;					

	private float _param3;					

	// Constructor
	public ImageLayer (uint tw, uint th, IInventory inv) : base (tw, th) {
		// hTiles and wTiles are read after the base constructor has run, so the array matches that
		// grid.
		this._tiles = new Tile[hTiles*wTiles];
		this.inv = inv;
		_blendWeights = true;
		_blendImages = true;
		_blendFunc = BlendFunction.Add;
		// Every tile starts empty with itemID 0. New layers also blend both weights and images,
		// using Add.
		for (int i = 0 ; i < (hTiles * wTiles) ; i++) {
			this._tiles[i].kitID = 0;
			this._tiles[i].itemID = 0;
			this._tiles[i].x = 0;
			this._tiles[i].y = 0;
		}
	}
	

	//
	// DispMapLayer implementation
	//
	public override void SetJSON (Dictionary<string, object> j_this) {

		// The base state is restored first. numTiles below is computed from hTiles and wTiles
		// after this call.
		base.SetJSON(j_this);

		// Each of the four tile arrays is decoded with this count as its length, one entry per
		// tile in row-major order. A missing key throws from the dictionary indexer.
		uint numTiles = this.hTiles*this.wTiles;

		// tileKits
		List<object> j_tileKits 
			= DataUtils.RLEDecode((List<object>)j_this["tileKits"], (int)numTiles);

		// tileIDs
		List<object> j_tileIDs 
			= DataUtils.RLEDecode((List<object>)j_this["tileIDs"], (int)numTiles);

		// tileXs
		List<object> j_tileXs 
			= DataUtils.RLEDecode((List<object>)j_this["tileXs"], (int)numTiles);

		// tileYs
		List<object> j_tileYs 
			= DataUtils.RLEDecode((List<object>)j_this["tileYs"], (int)numTiles);

		// tiles
		_tiles = new Tile[hTiles*wTiles];
		
		// Fills the new array in the same row-major order that GetJSON writes.
		for (int y = 0 ; y < hTiles ; y++) {
			for (int x = 0 ; x < wTiles ; x++) {
				
				// Example: wTiles 4, y 2 and x 1 give index 9.
				long index = ((long)y)*wTiles + x;
				
				_tiles[index].kitID 
					= RuntimeServices.UnboxInt16(j_tileKits[(int)index]);
				
				_tiles[index].itemID 
					= RuntimeServices.UnboxInt16(j_tileIDs[(int)index]);
				
				_tiles[index].x 
					= RuntimeServices.UnboxInt16(j_tileXs[(int)index]);
				
				_tiles[index].y 
					= RuntimeServices.UnboxInt16(j_tileYs[(int)index]);
				
			}
		}
		
		// blendWeights
		_blendWeights 
			= RuntimeServices.UnboxBoolean(j_this.ContainsKey("blendWeights") ? j_this["blendWeights"] : j_this["blendImages"]);
		
		// blendImages
		_blendImages 
			= RuntimeServices.UnboxBoolean(j_this["blendImages"]);
		
		// blendFunction
		int blend_func_index 
			= Mathf.Max(0, Mathf.Min(3, RuntimeServices.UnboxInt32(j_this["blendFunc"])));

		// The stored value is clamped into 0..3 first, e.g. 7 becomes 3 (AddMax) and -2 becomes 0,
		// which matches no case in the blend switch. Just above, blendWeights falls back to the
		// blendImages value when its own key is absent.
		blendFunc = (BlendFunction)blend_func_index;

		// blendParam1
		_param1 
			= RuntimeServices.UnboxSingle(j_this["blendParam1"]);

		// blendParam2
		_param2 
			= RuntimeServices.UnboxSingle(j_this["blendParam2"]);

		// blendParam3
		_param3 
			= RuntimeServices.UnboxSingle(j_this["blendParam3"]);
	}

	// Generate serializable data
	public override Dictionary<string, object> GetJSON () {
		// Scalar settings are written first, then the tiles as four parallel RLE-encoded int
		// arrays, under the same keys that SetJSON reads back.
		Dictionary<string, object> j_this = base.GetJSON();

		// blendWeights
		j_this["blendWeights"] 
			= _blendWeights;
		
		// blendImages
		j_this["blendImages"] 
			= _blendImages;

		// blendFunc
		j_this["blendFunc"] 
			= (int)_blendFunc;
		
		// blendParam1
		j_this["blendParam1"] 
			= _param1;
		
		// blendParam2
		j_this["blendParam2"] 
			= _param2;
		
		// blendParam3
		j_this["blendParam3"]
			= _param3;
		
		
		// tileKits
		int[] tileKits = new int[_tiles.Length];
		int[] tileIDs = new int[_tiles.Length];
		int[] tileXs = new int[_tiles.Length];
		int[] tileYs = new int[_tiles.Length];
		
		// Row-major again, so each array lines up with the decode loop in SetJSON.
		for (int y = 0 ; y < hTiles ; y++) {
			for (int x = 0 ; x < wTiles ; x++) {
				
				long index = ((long)y)*wTiles + x;
				tileKits[(int)index] 
					= _tiles[index].kitID;
				
				tileIDs[(int)index] 
					= _tiles[index].itemID;
				
				tileXs[(int)index] 
					= _tiles[index].x;
				
				tileYs[(int)index] 
					= _tiles[index].y;
			}
		}
		
		j_this["tileKits"] 
			= DataUtils.RLEEncodeInts(tileKits);
		
		j_this["tileIDs"] 
			= DataUtils.RLEEncodeInts(tileIDs);
		
		j_this["tileXs"] 
			= DataUtils.RLEEncodeInts(tileXs);
		
		j_this["tileYs"] 
			= DataUtils.RLEEncodeInts(tileYs);
		
		return j_this;
	}
	

	/// <summary>
	/// The hash covers the grid size (as floats), both blend flags and the blend function, then,
	/// for each tile in index order, its weight followed by kit, item, x and y. The three blend
	/// params are not hashed, so layers that differ only in them produce the same string.
	/// </summary>
	public string HashString () {
		Hasher hasher = new Hasher();
		hasher.Hash((float)hTiles)
			.Hash((float)wTiles)
				.Hash(_blendImages)
				.Hash(_blendWeights)
				.Hash((int)_blendFunc);
		
		uint numTiles = hTiles * wTiles;
		for (int i = 0 ; i < numTiles ; ++i) {
			// _weights shares the row-major tile index of _tiles.
			hasher.Hash(_weights[i]);
			Tile tile = tiles[i];
			hasher.Hash(tile.kitID)
				.Hash(tile.itemID)
					.Hash(tile.x)
				.Hash(tile.y);
		}
		
		// Returns the hasher's accumulated code as decimal text.
		return hasher.hashCode.ToString();
	}
	

	//
	// Properties
	//
    public Tile[] tiles {
        // Returns the live array, not a copy, so writes through tiles[i] change this layer.
        get {
            return _tiles;
        }
    }
	
	public BlendFunction blendFunc {
		get {
			return _blendFunc;
		}
		// Any cast integer is accepted here without a range check.
		set {
			_blendFunc = value;
		}
	}
	
	public float blendParam1 {
		get {
			return _param1;
		}
		set {
			_param1 = value;
		}
	}
	
	public float blendParam2 {
		get {
			return _param2;
		}
		set {
			_param2 = value;
		}
	}
	
	public float blendParam3 {
		get {
			return _param3;
		}
		set {
			_param3 = value;
		}
	}
	
	public bool blendWeights {
		get {
			return _blendWeights;
		}
		set {
			_blendWeights = value;
		}
	}
	
	public bool blendImages {
		get {
			return _blendImages;
		}
		set {
			_blendImages = value;
		}
	}

	#region RENDERING_IMAGES

	/// <summary>
	/// For each neighbour slot (1 left, 2 top-left, 3 top, 4 top-right, 5 right, 6 bottom-right, 7
	/// bottom, 8 bottom-left), this gives the x shift applied to that neighbour's atlas cell in
	/// MidpointBilinearBlend. Each entry is the opposite of the neighbour's grid direction, e.g.
	/// the left neighbour steps +1, one cell back toward the centre tile.
	/// </summary>
	[System.NonSerialized()] static private int[] XN_OFFSET = new int[9] { 0, 1, 1, 0, -1, -1, -1,  0, 1 };
	/// <summary>
	/// The y counterpart: top neighbours step +1 and bottom ones -1, matching the layout in which
	/// top is index - wTiles.
	/// </summary>
	[System.NonSerialized()] static private int[] YN_OFFSET = new int[9] { 0, 0, 1, 1,  1,  0, -1, -1, -1 };

	/// <summary>
	/// Coefficient tables for the quadrants: IB0 top-left, IB1 top-right, IB2 bottom-left, IB3
	/// bottom-right. Entry [r][j] is how much bilinear weight r adds to the coefficient of source
	/// j, so b_j = sum over r of IB[r][j]*w_r, and the blend loops expand this inline. Every row
	/// sums to 1, so the four coefficients always add up to the sum of the four bilinear weights.
	/// </summary>
	[System.NonSerialized()] static private float[][] IB0 = new float[][] {
		new float[] { 0.50f, 0.50f, 0.00f, 0.00f },
		new float[] { 0.00f, 1.00f, 0.00f, 0.00f },
		new float[] { 0.25f, 0.25f, 0.25f, 0.25f },
		new float[] { 0.00f, 0.50f, 0.00f, 0.50f }
	};

	[System.NonSerialized()] static private float[][] IB1 = new float[][] {
		new float[] { 1.00f, 0.00f, 0.00f, 0.00f },
		new float[] { 0.50f, 0.50f, 0.00f, 0.00f },
		new float[] { 0.50f, 0.00f, 0.50f, 0.00f },
		new float[] { 0.25f, 0.25f, 0.25f, 0.25f }
	};

	[System.NonSerialized()] static private float[][] IB2 = new float[][] {
		new float[] { 0.25f, 0.25f, 0.25f, 0.25f },
		new float[] { 0.00f, 0.50f, 0.00f, 0.50f },
		new float[] { 0.00f, 0.00f, 0.50f, 0.50f },
		new float[] { 0.00f, 0.00f, 0.00f, 1.00f }
	};

	[System.NonSerialized()] static private float[][] IB3 = new float[][] {
		new float[] { 0.50f, 0.00f, 0.50f, 0.00f },
		new float[] { 0.25f, 0.25f, 0.25f, 0.25f },
		new float[] { 0.00f, 0.00f, 1.00f, 0.00f },
		new float[] { 0.00f, 0.00f, 0.50f, 0.50f }
	};

	/// <summary>
	/// tileDim is the pixel size of one tile. pixes is the whole layer buffer, wTiles*tileDim
	/// pixels wide and stored row-major.
	/// </summary>
	public override void DrawTile (float[] pixes, uint tx, uint ty, int tileDim) {

		if (_blendImages) {

			// The edge flags drive the index fallbacks below. On a 1x1 grid all four are true.
			bool top = ( ty == 0 				);
			bool bottom = ( ty == (hTiles-1) 		);
			bool left = ( tx == 0 				);
			bool right = ( tx == (wTiles-1) 		);

			uint index = ty * wTiles + tx;

			// A missing neighbour index falls back to the nearest one that exists. On the top row,
			// for example, topIndex is the tile itself and topRightIndex becomes the right
			// neighbour; at the top-left corner every upper and left index collapses to index.
			long leftIndex 	= (left ) ? index 		: (index-1);
			long topLeftIndex 	= (top ) ? leftIndex 	: (leftIndex-wTiles);
			uint topIndex 	= (top ) ? index 		: (index-wTiles);
			long topRightIndex 	= (right ) ? topIndex 	: (topIndex+1);
			long rightIndex 	= (right ) ? index 		: (index+1);
			long bottomRightIndex 	= (bottom ) ? rightIndex 	: (rightIndex+wTiles);
			uint bottomIndex 	= (bottom ) ? index 		: (index+wTiles);
			long bottomLeftIndex 	= (left ) ? bottomIndex 	: (bottomIndex-1);

			// weights
			float wgt0 = _weights[index];
			// values[0] is the tile's own weight. Odd slots average it with one edge neighbour
			// (left, top, right, bottom), and the even slots 2..8 average the four tiles round a
			// corner. Example: centre 1, left 0, top-left 0 and top 1 give values[1] 0.5 and
			// values[2] 0.5. Clamped indices make border slots reuse the tile's own weight, so
			// values[1] is wgt0 in column 0.
			float[] values = new float[9] {
				wgt0+0.00f,
				(wgt0+_weights[     leftIndex])													*0.5f,
				(wgt0+_weights[     leftIndex]+_weights[     topLeftIndex]+_weights[     topIndex])	*0.25f,
				(wgt0+_weights[                  topIndex])										*0.5f,
				(wgt0+_weights[                  topIndex]+_weights[     topRightIndex]+_weights[     rightIndex])	*0.25f,
				(wgt0+_weights[                              rightIndex])							*0.5f,
				(wgt0+_weights[                              rightIndex]+_weights[     bottomRightIndex]+_weights[     bottomIndex])	*0.25f,
				(wgt0+                                                _weights[     bottomIndex])	*0.5f,
				(wgt0+_weights[     leftIndex]+_weights[                              bottomIndex]+_weights[     bottomLeftIndex])	*0.25f
			};

			// Edge neighbours become this default tile with itemID 0, even where the weight
			// indices above were clamped.
			Tile blankTile = new Tile();

			// A new array of struct copies, so MidpointBilinearBlend can shift the neighbours' x
			// and y without changing _tiles.
			Tile[] tiles = new Tile[9] {
				this._tiles[index],
				
				(!left ) ? this._tiles[     leftIndex]	: blankTile,
				!(left ||
				 top ) ? this._tiles[     topLeftIndex]	: blankTile,
				(!top ) ? this._tiles[     topIndex]	: blankTile,
				!(top ||
				 right ) ? this._tiles[     topRightIndex]	: blankTile,
				(!right ) ? this._tiles[     rightIndex]	: blankTile,
				!(bottom ||
				 right ) ? this._tiles[     bottomRightIndex]	: blankTile,
				(!bottom ) ? this._tiles[     bottomIndex]	: blankTile,
				!(bottom ||
				 left ) ? this._tiles[     bottomLeftIndex]	: blankTile
			};

			this.MidpointBilinearBlend(values, tiles, pixes, (int)wTiles, (int)tx, (int)ty, tileDim);
			
		} else {

			// Direct path: the tile's atlas cell is copied into its place, scaled by its weight
			// and kept only where it is larger than what the buffer holds. Empty tiles draw
			// nothing.
			Tile tile = this._tiles[(int)(ty*wTiles+tx)];
			if (tile.itemID != 0) {
				// LogCode turns the tile size into the size code that GetDispMap takes;
				// MidpointBilinearBlend does the same.
				DispMap dm = this.inv.GetDispMap(
					(int)tile.kitID, (int)tile.itemID, (int)DataUtils.LogCode((uint)tileDim)
				);

				float[] pixels = dm.pixes;
				int dmTiles = dm.numTiles;

				float weight = _weights[ty*wTiles+tx];

				// Cell coordinates wrap round the atlas, e.g. numTiles 4 turns x 5 into 1.
				int tileX = tile.x % dmTiles;
				int tileY = tile.y % dmTiles;

				int srcWidth = dmTiles*tileDim;
				// Start of the cell in the atlas, which is row-major with width srcWidth. Example:
				// numTiles 4, tileDim 8, cell (1,1) give srcWidth 32 and pixesY = 8*32 + 8 = 264.
				int pixesY = tileY*tileDim*srcWidth+tileX*tileDim;

				long wTilesTileDim = wTiles*tileDim;
				// Top-left pixel of this tile in the layer buffer. Rows advance by wTilesTileDim.
				long offY = ty*tileDim*wTilesTileDim + tx*tileDim;
				for (int y = 0 ; y < tileDim ; y++) {
					int srcY = pixesY + y*srcWidth;
					int dstY = (int)(offY + (y)*wTilesTileDim);
					for (int x = 0 ; x < tileDim ; x++) {
						float pixel = pixels[srcY + x];
						// This path never lowers a pixel and does not consult the BlendFunction.
						pixes[dstY + x] = Mathf.Max(pixes[dstY + x], weight*pixel);
					}
				}
			}
		}
	}
	

    /// <summary>
    /// Fills one tile as four quadrants of tileDim/2 pixels each. Each quadrant mixes four sources,
    /// the centre tile and the three neighbours meeting at that corner, all read from the same
    /// quadrant of their own atlas cells. With an odd tileDim such as 5, the quadrants cover only
    /// rows and columns 0..3.
    /// </summary>
    private void MidpointBilinearBlend (float[] values, Tile[] tiles, float[] dest, int wTiles, int tx, int ty, int tileDim) {

        int td = DataUtils.LogCode((uint)tileDim);

        DispMap[] dm = new DispMap[9];
        dm[0] = this.inv.GetDispMap(
            (int)tiles[0].kitID, (int)tiles[0].itemID, td
        );
        // Nothing is drawn only when the tile and all eight neighbours are empty.
        bool allInvalid = tiles[0].itemID == 0;

        // construct Dispmaps for the neighbouring tiles, empty ones reuse the center's
        for (int i = 1; i < 9; i++) if (tiles[i].itemID != 0) {
            // An occupied neighbour loads its own DispMap and shifts its atlas cell by XN_OFFSET
            // and YN_OFFSET.
            allInvalid = false;
            dm[i] = this.inv.GetDispMap(
                (int)tiles[i].kitID, (int)tiles[i].itemID, td
            );

            int maxTile = dm[i].numTiles;
            int x = (tiles[i].x + XN_OFFSET[i]);
            // The wrap covers one step only: -1 goes to the last cell and numTiles goes to 0, e.g.
            // with numTiles 4, x 3 plus 1 gives 0. Larger coordinates are reduced modulo numTiles
            // when sampled.
            if (x < 0) x = maxTile - 1;
            if (x == maxTile) x = 0;

            int y = (tiles[i].y + YN_OFFSET[i]);
            if (y < 0) y = maxTile - 1;
            if (y == maxTile) y = 0;

            // Written back into the copied array, so the quadrant code reads the shifted cell.
            tiles[i].x = (short)x;
            tiles[i].y = (short)y;

        } else {
            // An empty neighbour samples the centre's DispMap but keeps its own x and y, which are
            // 0 for a border blankTile.
            tiles[i].kitID = 0;
            tiles[i].itemID = 0;
            dm[i] = dm[0];
        }

        // no need to blend empty space
        if (allInvalid) return;

        // The same tile origin in the layer buffer that the direct path computes.
        int dstRow = ty * tileDim * wTiles * tileDim + tx * tileDim;

        // Indexed [Y*(tileDim/2) + X, c], where c 0..3 matches the 00, 10, 20 and 30 sources
        // below.
        float[,] W = PixUtils.BilinearWeights(tileDim / 2);

        int pixelIndex, pixelIndex10, pixelIndex20, pixelIndex30, dstRowTmp;

        // BEGIN TOP-LEFT BLEND ///////////////////////////////////////////

        dstRowTmp = dstRow;

        // shorthand for more compact lines
        float w00 = values[1];
        // Top-left quadrant: 00 is the left neighbour, 10 the centre, 20 the top-left and 30 the
        // top, each paired with its edge or corner weight from values.
        float w10 = values[0];
        float w20 = values[2];
        float w30 = values[3];

        Tile t00 = tiles[1];
        Tile t10 = tiles[0];
        Tile t20 = tiles[2];
        Tile t30 = tiles[3];

        DispMap d00 = dm[1];
        DispMap d10 = dm[0];
        DispMap d20 = dm[2];
        DispMap d30 = dm[3];

        // Atlas widths can differ per source, so each source needs its own cell count and row
        // stride.
        int d00Tiles = d00.numTiles;
        int d10Tiles = d10.numTiles;
        int d20Tiles = d20.numTiles;
        int d30Tiles = d30.numTiles;

        int d00W = d00Tiles * tileDim;
        int d10W = d10Tiles * tileDim;
        int d20W = d20Tiles * tileDim;
        int d30W = d30Tiles * tileDim;

        // this quadrant starts on row 0 and col 0 of each source tile
        pixelIndex
            = (t00.y % d00Tiles * tileDim) * d00W + (t00.x % d00Tiles * tileDim);
        // Example: numTiles 4, tileDim 8, cell (2,1) give 8*32 + 16 = 272, the first pixel of that
        // cell.
        pixelIndex10 
            = (t10.y % d10Tiles * tileDim) * d10W + (t10.x % d10Tiles * tileDim);
        pixelIndex20 
            = (t20.y % d20Tiles * tileDim) * d20W + (t20.x % d20Tiles * tileDim);
        pixelIndex30 
            = (t30.y % d30Tiles * tileDim) * d30W + (t30.x % d30Tiles * tileDim);


        // Walks the quadrant's rows; dstRowTmp advances one buffer row per Y.
        for (int Y = 0; Y < (tileDim / 2); Y++) {

            // rows are variable in width
            int row00 = Y * d00W + pixelIndex
                , row10 = Y * d10W + pixelIndex10
                , row20 = Y * d20W + pixelIndex20
                , row30 = Y * d30W + pixelIndex30;


            int indexY = Y * tileDim / 2;

            for (int X = 0; X < (tileDim / 2); X++) {


                int index = indexY + X;
                float w00i = W[index, 0];
                float w10i = W[index, 1];
                float w20i = W[index, 2];
                float w30i = W[index, 3];

                float V00
                    = d00.pixes[row00 + X];
                float V10
                    = d10.pixes[row10 + X];
                float V20
                    = d20.pixes[row20 + X];
                float V30
                    = d30.pixes[row30 + X];

                // With _blendWeights, the weight is interpolated from the four edge and corner
                // values using the same W entries. Otherwise the whole tile uses values[0].
                float w = (_blendWeights) ?
                  (w00 * w00i + w10 * w10i + w20 * w20i + w30 * w30i) :
                    values[0];

                // source coefficients from IB0
                float b20 = 0.25f * w20i;
                // Expanded from the IB0 columns. Example: if W gives (1,0,0,0), then b00 and b10
                // are both 0.5, so B is the mean of the left and centre samples.
                float b00 = 0.50f * w00i + b20;
                float b10 = b00 + w10i + 0.50f * w30i;
                float b30 = b20 + 0.50f * w30i;

                // B is the mixed sample. w scales it before the blend function combines it with
                // the buffer.
                float B = V00 * b00 + V10 * b10 + V20 * b20 + V30 * b30;

                switch (this._blendFunc) {
                    case BlendFunction.Add: {
                            // Add accumulates, so several layers drawn into one buffer sum.
                            dest[dstRowTmp + X] += (w * B);
                            break;
                        }
                    case BlendFunction.Max: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], w * B
                            );
                            break;
                        }
                    case BlendFunction.AddMax: {
                            // AddMax: for example, w 0.4 with _param1 0.2 scales B by 0.6 before
                            // the max.
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], (w + this._param1) * B
                            );
                            break;
                        }
                    // Values outside 1..3, including 0, leave the pixel unchanged.
                    default: {
                            break;
                        }
                }
            }

            // The stride is the full layer width, not the quadrant width.
            dstRowTmp += wTiles * tileDim;
        }

        // END TOP-LEFT BLEND /////////////////////////////////////////////

        // BEGIN TOP-RIGHT BLEND //////////////////////////////////////////

        dstRowTmp = dstRow + tileDim / 2;

        // Top-right quadrant: 00 is the centre, 10 the right neighbour, 20 the top and 30 the
        // top-right. The destination and source columns start at tileDim/2.
        w00 = values[0];
        w10 = values[5];
        w20 = values[3];
        w30 = values[4];

        d00 = dm[0];
        DispMap d10i = dm[5];
        DispMap d20i = dm[3];
        DispMap d30i = dm[4];

        t00 = tiles[0];
        Tile t10i = tiles[5];
        Tile t20i = tiles[3];
        Tile t30i = tiles[4];

        d00Tiles = d00.numTiles;
        int d10iTiles = d10i.numTiles;
        int d20iTiles = d20i.numTiles;
        int d30iTiles = d30i.numTiles;

        d00W = d00Tiles * tileDim;
        d10W = d10iTiles * tileDim;
        d20W = d20iTiles * tileDim;
        d30W = d30iTiles * tileDim;

        // this quadrant starts on row 0 and the middle col of each source tile
        pixelIndex
            = (t00.y % d00Tiles * tileDim) * d00W + (t00.x % d00Tiles * tileDim) + tileDim / 2;
        // Example: numTiles 4, tileDim 8, cell (2,1) give 256 + 16 + 4 = 276.
        pixelIndex10
            = (t10i.y % d10iTiles * tileDim) * d10W + (t10i.x % d10iTiles * tileDim) + tileDim / 2;
        pixelIndex20
            = (t20i.y % d20iTiles * tileDim) * d20W + (t20i.x % d20iTiles * tileDim) + tileDim / 2;
        pixelIndex30
            = (t30i.y % d30iTiles * tileDim) * d30W + (t30i.x % d30iTiles * tileDim) + tileDim / 2;


        for (int Y = 0; Y < (tileDim / 2); Y++) {

            // rows are variable in width
            int row00 = Y * d00W + pixelIndex
                , row10 = Y * d10W + pixelIndex10
                , row20 = Y * d20W + pixelIndex20
                , row30 = Y * d30W + pixelIndex30;


            int indexY = Y * tileDim / 2;

            for (int X = 0; X < (tileDim / 2); X++) {


                int index = indexY + X;
                float w00i = W[index, 0];
                float w10i = W[index, 1];
                float w20i = W[index, 2];
                float w30i = W[index, 3];

                float V00
                    = d00.pixes[row00 + X];
                float V10
                    = d10i.pixes[row10 + X];
                float V20
                    = d20i.pixes[row20 + X];
                float V30
                    = d30i.pixes[row30 + X];

                float w = (_blendWeights) ?
                  (w00 * w00i + w10 * w10i + w20 * w20i + w30 * w30i) :
                    values[0];

                // source coefficients from IB1
                float b30 = 0.25f * w30i;
                // Expanded from IB1. If W gives (1,0,0,0), b00 is 1 and B is the centre sample
                // alone.
                float b10 = 0.50f * w10i + b30;
                float b20 = 0.50f * w20i + b30;
                float b00 = w00i + 0.50f * w10i + b20;

                float B = V00 * b00 + V10 * b10 + V20 * b20 + V30 * b30;

                switch (this._blendFunc) {
                    case BlendFunction.Add: {
                            dest[dstRowTmp + X] += (w * B);
                            break;
                        }
                    case BlendFunction.Max: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], w * B
                            );
                            break;
                        }
                    case BlendFunction.AddMax: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], (w + this._param1) * B
                            );
                            break;
                        }
                    default: {
                            break;
                        }
                }
            }
            dstRowTmp += wTiles * tileDim;
        }

        // END TOP-RIGHT BLEND ////////////////////////////////////////////


        // BEGIN BOT-LEFT BLEND ///////////////////////////////////////////

        dstRow += tileDim / 2 * wTiles * tileDim;
        // dstRow has just moved down tileDim/2 buffer rows, so the bottom quadrants start at the
        // tile's middle row.
        dstRowTmp = dstRow;

        // Bottom-left quadrant: 00 is the bottom-left, 10 the bottom, 20 the left and 30 the
        // centre.
        w00 = values[8];
        w10 = values[7];
        w20 = values[1];
        w30 = values[0];

        t00 = tiles[8];
        t10i = tiles[7];
        t20i = tiles[1];
        t30i = tiles[0];

        d00 = dm[8];
        d10i = dm[7];
        d20i = dm[1];
        d30i = dm[0];

        d00Tiles = d00.numTiles;
        d10iTiles = d10i.numTiles;
        d20iTiles = d20i.numTiles;
        d30iTiles = d30i.numTiles;

        d00W = d00Tiles * tileDim;
        d10W = d10iTiles * tileDim;
        d20W = d20iTiles * tileDim;
        d30W = d30iTiles * tileDim;

        // this quadrant starts on the middle row and col 0 of each source tile
        pixelIndex
            = (t00.y % d00Tiles * tileDim + tileDim / 2) * d00W + (t00.x % d00Tiles * tileDim);
        // Source rows start at the middle of the cell, e.g. numTiles 4, tileDim 8, cell (2,1) give
        // (8+4)*32 + 16 = 400.
        pixelIndex10 
            = (t10i.y % d10iTiles * tileDim + tileDim / 2) * d10W + (t10i.x % d10iTiles * tileDim);
        pixelIndex20
            = (t20i.y % d20iTiles * tileDim + tileDim / 2) * d20W + (t20i.x % d20iTiles) * tileDim;
        pixelIndex30
            = (t30i.y % d30iTiles * tileDim + tileDim / 2) * d30W + (t30i.x % d30iTiles) * tileDim;

        for (int Y = 0; Y < (tileDim / 2); Y++) {

            // rows are variable in width
            int row00 = Y * d00W + pixelIndex
                , row10 = Y * d10W + pixelIndex10
                , row20 = Y * d20W + pixelIndex20
                , row30 = Y * d30W + pixelIndex30;
                

            int indexY = Y * tileDim / 2;
            
            for (int X = 0; X < (tileDim / 2); X++) {


                int index = indexY + X;
                float w00i = W[index, 0];
                float w10i = W[index, 1];
                float w20i = W[index, 2];
                float w30i = W[index, 3];

                float V00
                    = d00.pixes[row00 + X];
                float V10
                    = d10i.pixes[row10 + X];
                float V20
                    = d20i.pixes[row20 + X];
                float V30
                    = d30i.pixes[row30 + X];

                float w = (_blendWeights) ?
                  (w00 * w00i + w10 * w10i + w20 * w20i + w30 * w30i) :
                    values[0];

                // source coefficients from IB2
                float b00 = 0.25f * w00i;
                // Expanded from IB2. If W gives (0,0,0,1), b30 is 1 and B is the centre sample
                // alone.
                float b10 = b00 + 0.50f * w10i;
                float b20 = b00 + 0.50f * w20i;
                float b30 = b10 + 0.50f * w20i + w30i;

                float B = V00 * b00 + V10 * b10 + V20 * b20 + V30 * b30;

                switch (this._blendFunc) {
                    case BlendFunction.Add: {
                            dest[dstRowTmp + X] += (w * B);
                            break;
                        }
                    case BlendFunction.Max: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], w * B
                            );
                            break;
                        }
                    case BlendFunction.AddMax: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], (w + this._param1) * B
                            );
                            break;
                        }
                    default: {
                            break;
                        }
                }
            }
            dstRowTmp += wTiles * tileDim;
        }

        // END BOT-LEFT BLEND /////////////////////////////////////////////



        // BEGIN BOT-RIGHT BLEND //////////////////////////////////////////

        dstRowTmp = dstRow + tileDim / 2;

        // Bottom-right quadrant: 00 is the bottom, 10 the bottom-right, 20 the centre and 30 the
        // right. Both row and column start at tileDim/2.
        w00 = values[7];
        w10 = values[6];
        w20 = values[0];
        w30 = values[5];

        t00 = tiles[7];
        t10i = tiles[6];
        t20i = tiles[0];
        t30i = tiles[5];

        d00 = dm[7];
        d10i = dm[6];
        d20i = dm[0];
        d30i = dm[5];

        d00Tiles = d00.numTiles;
        d10iTiles = d10i.numTiles;
        d20iTiles = d20i.numTiles;
        d30iTiles = d30i.numTiles;

        d00W = d00Tiles * tileDim;
        d10W = d10iTiles * tileDim;
        d20W = d20iTiles * tileDim;
        d30W = d30iTiles * tileDim;

        // this quadrant starts on the middle row and middle col of each source tile
        pixelIndex
            = ((t00.y % d00Tiles) * tileDim + tileDim / 2) * d00W + (t00.x % d00Tiles * tileDim + tileDim / 2);
        // Example: numTiles 4, tileDim 8, cell (2,1) give 12*32 + 16 + 4 = 404.
        pixelIndex10
            = ((t10i.y % d10iTiles) * tileDim + tileDim / 2) * d10W + (t10i.x % d10iTiles * tileDim + tileDim / 2);
        pixelIndex20
            = (t20i.y % d20iTiles * tileDim + tileDim / 2) * d20W + (t20i.x % d20iTiles) * tileDim + tileDim / 2;
        pixelIndex30
            = (t30i.y % d30iTiles * tileDim + tileDim / 2) * d30W + (t30i.x % d30iTiles) * tileDim + tileDim / 2;

        for (int Y = 0; Y < (tileDim / 2); Y++) {

            // rows are variable in width
            int row00 = Y * d00W + pixelIndex
                , row10 = Y * d10W + pixelIndex10
                , row20 = Y * d20W + pixelIndex20
                , row30 = Y * d30W + pixelIndex30;

            int indexY = Y * tileDim / 2;

            for (int X = 0; X < (tileDim / 2); X++) {


                int index = indexY + X;
                float w00i = W[index, 0];
                float w10i = W[index, 1];
                float w20i = W[index, 2];
                float w30i = W[index, 3];

                float V00
                    = d00.pixes[row00 + X];
                float V10
                    = d10i.pixes[row10 + X];
                float V20
                    = d20i.pixes[row20 + X];
                float V30
                    = d30i.pixes[row30 + X];

                float w = (_blendWeights) ?
                  (w00 * w00i + w10 * w10i + w20 * w20i + w30 * w30i) :
                    values[0];

                // source coefficients from IB3
                float b10 = 0.25f * w10i;
                // Expanded from IB3. If W gives (0,0,1,0), b20 is 1 and only the centre sample
                // contributes.
                float b00 = 0.50f * w00i + b10;
                float b30 = b10 + 0.50f * w30i;
                float b20 = b00 + w20i + 0.50f * w30i;

                float B = V00 * b00 + V10 * b10 + V20 * b20 + V30 * b30;

                switch (this._blendFunc) {
                    case BlendFunction.Add: {
                            dest[dstRowTmp + X] += (w * B);
                            break;
                        }
                    case BlendFunction.Max: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], w * B
                            );
                            break;
                        }
                    case BlendFunction.AddMax: {
                            dest[dstRowTmp + X] = Mathf.Max(
                                dest[dstRowTmp + X], (w + this._param1) * B
                            );
                            break;
                        }
                    default: {
                            break;
                        }
                }
            }

            // Once this quadrant ends, each pixel of an even-sized tile has been combined into
            // dest exactly once.
            dstRowTmp += wTiles * tileDim;
        }

        // END BOT-RIGHT BLEND ////////////////////////////////////////////
    }


	#endregion
}
