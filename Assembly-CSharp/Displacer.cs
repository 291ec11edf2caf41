/*
 * Replaces a MeshFilter's mesh with a subdivided part mesh from Inventory.global, pushed out by a
 * DisplacementMap, and shares identical results through the static meshCache. Each cached mesh
 * stores its reference count in its name ("_refs N"); meshes named otherwise count as -1 and are
 * neither counted nor destroyed here. SetJSON loads the map and calls Cache, which adopts a mesh
 * cached under the same hash, claims a WAITPROXY placeholder while the part loads, or builds one
 * through Update. Each Update compares state and map hashes to decide whether to fetch, share,
 * rebuild or only move vertices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityScript.Lang;

[Serializable]
public class Displacer : MonoBehaviour
{
    [NonSerialized]
    public static Dictionary<string, Mesh> meshCache = new Dictionary<String,Mesh>();

    /// <summary>
    /// Placeholder stored in meshCache while a part loads, so displacers with the same hash wait
    /// instead of building their own; its name has no count, so DestroyUnusedMeshes never destroys
    /// it.
    /// </summary>
    [NonSerialized]
    public static Mesh WAITPROXY = new Mesh();
    /// <summary>
    /// When true, a mesh whose count drops to 0 is destroyed at once; when false it stays in
    /// meshCache for reuse until DestroyUnusedMeshes runs.
    /// </summary>
    [NonSerialized]
    public static bool immediateDestroy = true;
    [NonSerialized]
    public static bool cacheDispMaps = true;
    [NonSerialized]
    public static bool cacheMeshes = true;

    [NonSerialized]
    public static int SCREEN_TILEDIM = 32;
    /// <summary>
    /// Seconds from the first pending vertex change to RecalculateNormals, so a burst of edits pays
    /// for normals once.
    /// </summary>
    [NonSerialized]
    public static float MAXDIRTYTIME = 0.1f;

    public int wTiles = 4;    
    public int hTiles = 4;

    [NonSerialized]
    private static float DISPLACE_AMOUNT = 1.0f;
    [NonSerialized]
    private static float BUMP_AMOUNT = 1.0f; 
    [NonSerialized]
    public static bool totalNerf = false;
    [NonSerialized]
    public static bool bumpMap = false;

    public int partID;
    public int subdivLevel;
    
    public float weight; // weight of part, or 0 for the whole model    
    public float time; // crossfade timing for display
    
    private DisplacementMap dispMap;
    private bool dispFromCache = false;
    /// <summary>
    /// stateHash and dispHash describe what the current mesh was built from; Update compares fresh
    /// hashes against them to detect changes.
    /// </summary>
    private int  stateHash = -1;
    private String dispHash = String.Empty;
    private String meshHash; // the state the shared mesh was built for: its key in meshCache
    /// <summary>
    /// Lets Update run one more pass after the effective level falls to 0.
    /// </summary>
    private int lastEffSubdivLevel;
    
    private MeshFilter mf;
    private PartMesh   part;
    private bool       waitingForPart;
    /// <summary>
    /// Time of the last mesh change; Update releases the part five seconds after it.
    /// </summary>
    private float      timeLastChanged;
    private Vector3    meshSize = Vector3.zero;
    
    private Color32[]  texBuf;
    private Texture2D  dispTex;
    private float      dirtyTime = 0.0f;
    private bool       awoke = false;

    [NonSerialized]
    private static Inv.PartFlags GETPART_FLAGS = Inv.PartFlags.LRUCACHE;

    [NonSerialized]
    private static String REFSTR = "_refs ";
    
    public virtual DisplacementMap DispMap
    {
        get
        {
            return dispMap;
        }
    }

    /// <summary>
    /// Scales displacement by the sum of the part's bounding sizes: a 2×3×5 part gives 10, so 0.01
    /// × 10 × DISPLACE_AMOUNT = 0.1.
    /// </summary>
    public static float GetDisplacementAmount(Vector3 meshSize)
    {
        float meshNorm = meshSize.x + meshSize.y + meshSize.z;
        return DISPLACE_AMOUNT * (0.01f * meshNorm);
    }

    public virtual void SetJSON(Dictionary<String,System.Object> j_this)
    {
        if (!enabled)
        {
            Debug.Log("Warning: call to SetJSON on disabled Displacer was ignored");
            return;
        }        
        
        dispMap.SetJSON(j_this);
        Cache();
        
        if (dispMap.wTiles != wTiles || dispMap.hTiles != hTiles)
            if (!(wTiles == 0 && hTiles == 0)) // special case when inf subdiv tool placed us
                Debug.Log("Warning: tile dimensions from JSON don't match Displacer, in part " + partID);
    }
    
    public virtual Dictionary<String,System.Object> GetJSON()
    {
        return dispMap.GetJSON();
    }
        
    public virtual void Cache()
    {
        if (!cacheMeshes || !enabled) return;

        dispMap.Cache();
        String meshhash = HashString();
        
        Mesh mesh = null;
        bool contains = meshCache.TryGetValue(meshhash, out mesh);
        // A missing key and a destroyed mesh (Unity null) both mean this displacer has to build
        // it.
        if (!contains || mesh == null)
        {
            // Create the mesh, then remember it
            if (!dispMap.IsEmpty())
            {
                // Builds the mesh now; if the part is still loading, the placeholder claims the
                // key so others wait on it.
                Update();
                if (waitingForPart)
                    meshCache[meshhash] = WAITPROXY;
                else
                    meshCache[meshhash] = mf.sharedMesh;
            }
        }
        else
        {
            // Reuse or wait for existing mesh
            if (mesh == WAITPROXY)
                waitingForPart = true;
            else
                ShareExistingMesh(mesh);
        }
    }

    /// <summary>
    /// Cache key: the tile/part/level hash, a slash, then the map's own hash.
    /// </summary>
    public virtual string HashString()
    {
        return HashCode().ToString() + "/" + dispMap.HashString();
    }

    private int HashCode()
    {
        Hasher hasher = new Hasher();
        return hasher.
            Hash(wTiles).
            Hash(hTiles).
            Hash(partID).
            Hash(effectiveSubdivLevel).
            hashCode;        
    }

    // Caching of displacement/subdivision things

    public static void SetImmediateDestroy(bool immediate)
    {
        immediateDestroy = immediate;
    }

    public static bool IsImmediateDestroy()
    {
        return immediateDestroy;
    }
    
    public static void ClearCaches()
    {
        DisplacementMap.ClearCache();
        DestroyUnusedMeshes();
        // Meshes still held by a filter survive; only their cache entries are dropped.
        meshCache.Clear();
    }

    public static void DestroyUnusedMeshes()
    {
        List<String> kill = new List<String>(meshCache.Count);
        Dictionary<String, Mesh>.KeyCollection keys = meshCache.Keys;
        // Keys are collected first because a Dictionary cannot be changed while it is enumerated.
        foreach (String key in keys)
        {
            // Only meshes whose named count has reached 0 are destroyed; meshes in use, the
            // placeholder and meshes without a count stay.
            if (RefCount(meshCache[key]) == 0)
                kill.Add(key);
        }
        foreach (String key in kill)
        {
            UnityEngine.Object.Destroy(meshCache[key]);
            meshCache.Remove(key);
        }
    }

    public virtual void Awake()
    {
        if (totalNerf) {
            enabled = false;
            return;
        }
        
        mf = (MeshFilter)GetComponent(typeof(MeshFilter));
        if (mf == null)
        {
            Debug.Log("No MeshFilter component, nothing to displace");
            this.enabled = false;
            return;
        }

        // The starting mesh is counted only if it already carries a count name; a mesh from
        // elsewhere (-1) is left untracked.
        if (RefCount(mf.sharedMesh) >= 0)
            AddRef();

        // OnDestroy releases a reference only when setup got this far.
        awoke = true;
        
        // An invalid size still gets a 1×1 map so code reading dispMap works, but the component is
        // disabled; a 0×0 size is disabled without a warning.
        if (DisplacementMap.IsValidDispmapSize(wTiles, hTiles))
        {
            dispMap = new DisplacementMap(wTiles, hTiles, SCREEN_TILEDIM);
        }
        else
        {
            if (wTiles > 0 && hTiles > 0)
                Debug.Log("Invalid wTiles and/or hTiles (must be a smallish power of two)");
            dispMap = new DisplacementMap(1, 1, SCREEN_TILEDIM);
            this.enabled = false;
        }
    }

    private float effectiveSubdivLevel
    {
        get
        {
            // Subdivision applies only with map layers, an enabled component, positive tile counts
            // and bump mapping off; otherwise the level is 0.
            return (dispMap.layers.Length > 0 && this.enabled && wTiles > 0 && hTiles > 0 && !bumpMap) ? subdivLevel : 0;
        }
    }

    public virtual void Update()
    {
        float now = Time.time;
        
        // The part is released five seconds after the last mesh change; a later map change fetches
        // it again.
        if (part != null && now - timeLastChanged > 5.0f)
        {
            part = null;
        }
        
        // Nothing to do while the level stays 0; a fall to 0 still gets one pass so the change is
        // applied.
        if (effectiveSubdivLevel == 0 && lastEffSubdivLevel == 0)
        {
            return;
        }
        
        lastEffSubdivLevel = (int)effectiveSubdivLevel;

        // Key of the current state, captured before the hashes are replaced, so BreakSharing can
        // remove the stale cache entry.
        String oldHash = stateHash + "/" + dispHash;

        int newCode = HashCode();
        bool stateChanges = newCode != stateHash;
        stateHash = newCode;

        String newDispHash = dispMap.HashString();
        bool dispChanges = newDispHash != dispHash;
        dispHash = newDispHash;
        if (dispChanges)
            dispMap.Update();
        
        // Reads as stateChanges || (dispChanges && part == null): a new state always needs its
        // part, a map change only once the part was released.
        if (stateChanges || dispChanges && part == null)
            GetPartAtLevel((int)effectiveSubdivLevel);
        
        if (waitingForPart)
        {
            if (Inventory.global.IsPartReady(0, partID, (int)effectiveSubdivLevel))
            {
                timeLastChanged = now;
                String hashString = HashString();
                Mesh mesh;
                bool contains = meshCache.TryGetValue(hashString, out mesh);
                // Another displacer may have built this state while this one waited.
                if (contains && mesh && mesh != WAITPROXY)
                {
                    ShareExistingMesh(mesh);
                }
                else
                {
                    GetPartAtLevel((int)effectiveSubdivLevel);
                    CreateMeshFromPart();
                    // Overwrites only an existing entry (the placeholder or a destroyed mesh); a
                    // key never added stays absent.
                    if (contains)
                        meshCache[hashString] = this.mf.sharedMesh;
                }
                waitingForPart = false;
            }
        }
        else
        {
            // A state change needs a fresh mesh; a map-only change can edit in place when the mesh
            // is not shared.
            if ((stateChanges || dispChanges) && part != null)
            {
                timeLastChanged = now;
                if (stateChanges)
                    CreateMeshFromPart();
                else
                    BreakSharing(oldHash);
                mf.sharedMesh.vertices = DisplacedVertices();
                meshHash = stateHash + "/" + dispHash;
                // Keeps the earliest dirty time, so the delay counts from the first pending edit.
                if (dirtyTime == 0.0f)
                    dirtyTime = Time.time;
            }
            
            // With MAXDIRTYTIME 0.1, an edit at t = 2.00 gets its normals on the first Update at
            // or after t = 2.10.
            if (dirtyTime > 0.0f && Time.time - dirtyTime >= MAXDIRTYTIME)
            {
                mf.sharedMesh.RecalculateNormals();
                dirtyTime = 0.0f;
            }
        }
    }

    private void GetPartAtLevel(int level)
    {
        // Levels 0 to 6 are accepted.
        if (level < 0 || level > 6)
        {
            Debug.Log("Invalid displacement level");
        }
        else if (partID == 0)
        {
            waitingForPart = false;
            Debug.Log("No partID, no subdivision");
        }
        else if (Inventory.global == null)
        {
            Debug.Log("No Inventory.global (Inventory script needs to be attached to some global GameObject)");
        }
        else
        {
            part = Inventory.global.GetPart(0, partID, level, GETPART_FLAGS);
            // A null part means it is still loading; Update polls IsPartReady until it is.
            waitingForPart = part == null;
        }
    }
    
    private void BreakSharing(String oldHash)
    {
        String name = mf.sharedMesh.name;
        // A count of exactly 1 means only this displacer holds the mesh, so it is edited in place
        // once its old key is removed, and nobody adopts it under the stale state; shared meshes
        // are left alone and a private one is built.
        if (name.StartsWith(REFSTR) && Int32.Parse(name.Substring(REFSTR.Length)) == 1)
        {
            meshCache.Remove(oldHash);
            return;
        }
        CreateMeshFromPart();
    }
    
    private void ShareExistingMesh(Mesh mesh)
    {
        if (mf.sharedMesh == mesh)
            return; // save some time..
        RemoveRef();
        mf.sharedMesh = mesh;
        AddRef();
        // Takes the adopted mesh's state hashes so the next Update sees no change and does not
        // rebuild.
        stateHash = HashCode();
        dispHash = dispMap.HashString();
        meshHash = stateHash + "/" + dispHash;
        UpdateMeshSize();
        dirtyTime = 0.0f;
    }
    
    private void CreateMeshFromPart()
    {
        // The old mesh is released first; the new one starts at a count of 1 for this displacer
        // and needs part loaded.
        RemoveRef();
        Mesh mesh = new Mesh();
        mesh.name = REFSTR + "1";        
        UpdateMeshSize();
        mesh.vertices = DisplacedVertices();
        mesh.triangles = part.tids;
        mesh.uv = part.uvs;
        mesh.RecalculateNormals();
        dirtyTime = 0.0f;
        this.mf.sharedMesh = mesh;
        meshHash = HashString();
    }

    private void UpdateMeshSize()
    {
        PartData partData = Inventory.global.GetPartData(0, partID);
        if (partData != null)
            meshSize = partData.maxBounds - partData.minBounds;
        else
            Debug.Log("Unexpected, no PartData, cannot update meshsize");
    }

    private void AddRef()
    {
        int refCount = RefCount(mf.sharedMesh);
        if (refCount >= 0)
            mf.sharedMesh.name = REFSTR + (refCount + 1);    
    }

    private void RemoveRef()
    { 
        int refCount = RefCount(mf.sharedMesh);
        // At zero the mesh is destroyed, or with deferred destruction parked in meshCache under
        // the key of the state it was built for.
        if (refCount >= 1)
        {
            refCount--;
            mf.sharedMesh.name = REFSTR + refCount;
            if (refCount == 0)
                if (immediateDestroy)
                   UnityEngine.Object.Destroy(mf.sharedMesh);
                else
                    meshCache[meshHash ?? HashString()] = mf.sharedMesh;
        }
        else
        {
            if (refCount == 0)
                Debug.Log("Warning: reference count already 0 at RemoveRef!");
            // there are also scenarios where RemoveRef is called on objects that never called AddRef (-1)
        }
    }

    /// <summary>
    /// Parses the count from a "_refs N" name, so "_refs 3" gives 3; a null or destroyed mesh or
    /// any other name gives -1.
    /// </summary>
    private static int RefCount(Mesh mesh)
    {
    	return mesh && mesh.name.StartsWith (REFSTR)
            ? Int32.Parse(mesh.name.Substring(REFSTR.Length))
            : -1;
    }
 
    private Vector3[] DisplacedVertices()
    {
        // With an empty map the part's vertices are used unchanged.
        return !dispMap.IsEmpty()
            ? dispMap.Displace(part, GetDisplacementAmount(meshSize))
            : part.verts;
    }
    
    public virtual void OnDestroy()
    {
        // Skipped when Awake stopped early, since no reference was taken then.
        if (awoke)
            RemoveRef();
    }    
}
