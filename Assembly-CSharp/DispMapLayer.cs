/*
 * Holds a grid of per-tile float weights, stored row-major in one flat array of columns times
 * rows, and converts it to and from a dictionary form whose weights are run-length encoded by
 * DataUtils. SetJSON replaces both the dimensions and the array; the tile drawing hook does
 * nothing here and is left for subclasses.
 */
using System;
using System.Collections.Generic;
[System.Serializable]
public class DispMapLayer {
    protected uint hTiles;
    protected uint wTiles;
    protected float[] _weights;

    public DispMapLayer(uint tw, uint th){
        hTiles = th;
        wTiles = tw;
        _weights = new float[hTiles*wTiles];
    }
    
    public virtual void SetJSON(Dictionary<string,object> j_this){
        hTiles = Convert.ToUInt32(j_this["tileRows"]);
        wTiles = Convert.ToUInt32(j_this["tileColumns"]);
        _weights = DataUtils.RLEDecodeFloats((List<object>)j_this["weights"],(int)(hTiles*wTiles));
    }

    public virtual Dictionary<string,object> GetJSON(){
        var ret = new Dictionary<string,object>();
        ret["tileRows"] = hTiles;
        ret["tileColumns"] = wTiles;
        ret["weights"] = DataUtils.RLEEncodeFloats(_weights);
        return ret;
    }

    public virtual int numTileRows {
        get {
            return (int)hTiles;
        }
    }

    public virtual int numTileColumns {
        get {
            return (int)wTiles;
        }
    }

    public virtual float[] weights {
        get {
            return _weights;
        } 
        set {
            _weights = value;
        }
    }

    public virtual float Weight(int tx, int ty){
        // Row-major lookup: with 4 columns, tile (1, 2) reads index 2*4+1 = 9; only the array's
        // own bounds are checked.
        return _weights[ty*wTiles+tx];
    }

    public virtual void DrawTile(float[] pixes, uint tx, uint ty, int tileDim){

    }


}
