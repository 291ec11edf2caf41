using UnityEngine;
using System.Collections.Generic;

public static class Geometry
{
  public	static PartMesh		hacky_part = null;
  
  private static int[]			PlusOneMod3 = new int[] { 1, 2, 0 };
  private static int[]			LessOneMod3 = new int[] { 2, 0, 1 };
  /// <summary>
  /// Adding OffsetHiMod3[i % 3] to a tids index gives the next corner of the same triangle: index
  /// 5, corner 2, gives 3.
  /// </summary>
  private static int[] OffsetHiMod3={1,1,-2};

  // For each vertex, creates a master map that maps each vertex to another vertex
  // Multiple vertices (i.e. those on the seams) form a ring. For example, if we have
  // vertex 2 at (0.0, 0.1, 0.2) and vertex 7 at (0.0, 0.1, 0.2) but other properties differ, then:
  //
  //     masterMap[2] == 7 and  masterMap[7] == 2
  //
  // For non-seams, mastermap maps to the vertex itself, so if v4 at (0.1, 0.1, 0.2) is not a seam:
  //
  //     masterMap[4] == 4
  public static int[] CreateMasterMap(Vector3[] verts)
  {
    // Keys match only exactly equal positions, so vertices differing by any rounding fall into
    // separate groups.
    Dictionary<Vector3, int>	vec2index = new Dictionary<Vector3,int>();
    int[]						masterMap = new int[verts.Length];
    
    for (int i = 0; i < verts.Length; i++)
    {
      Vector3 vec = verts[i];
      int previ = 0;
      // Splice i into previ's ring. For vertices 2, 7, 9 at one position: 2→7→2, then 2→9→7→2; the
      // lowest points to the newest, the rest descend.
      if (vec2index.TryGetValue (vec, out previ))
      {
        // We have seen this vertex before
        int t = masterMap[previ];
        masterMap[i] = t;
        masterMap[previ] = i;
      }
      else
      {
        // This is the first time we've seen this vertex
        vec2index[vec] = masterMap[i] = i;
      }
    }

    return masterMap;
  }


  /// <summary>
  /// Each cycle must have exactly one entry mapping to itself or higher. CreateMasterMap rings meet
  /// this; 2→7→9→2 fails, as 2 and 7 both map upward.
  /// </summary>
  public static bool IsValidMasterMap(int[] mmap, int numVerts)
  {
    if (numVerts != mmap.Length)
    {
      Debug.Log ("Invalid mastermap length (" + mmap.Length + " whereas there are " + numVerts + " vertices.");
      return false;
    }
    
    bool[] 	seen = new bool[mmap.Length];
    int		numSeen = 0;
    
    for (int i=0; i<mmap.Length; i++)
    {
      int 	j = mmap[i];
      if ((j < 0) || (j >= mmap.Length))
      {
        Debug.Log("Invalid mmap element " + j + " at index " + i);
        return false;
      }
      
      // Skip maps to lower indices
      if (j < i) continue;
      
      // here, j >= i, so follow the cycle
      int 	k = i;
      do
      {
        if (seen[k])
        {
          Debug.Log ("Entry " + k + " appears in multiple groups");
          return false;
        }
        
        seen[k] = true;
        numSeen++;
        k = mmap[k];
      }
      while (k != i);
    }
    
    if (numSeen < mmap.Length)
    {
      Debug.Log ("Only " + numSeen + " out of " + mmap.Length + " map entries used in a group");
      return false;
    }
    
    return true;
  }


  // Creates a multiVertexList that eases iterating over vertex groups described by a master map.
  // For each group with more than one vertex, the list holds the size of the group
  // followed by the vertices of that group.
  public static int[] CreateMultiVertexList(int[] masterMap)
  {
    // Initialize the array with room for enough entries
    int[]	mvs = new int[masterMap.Length * 2];
    // For a map passing IsValidMasterMap, a group of s ≥ 2 vertices takes s + 1 ≤ 2s slots, so
    // twice the vertex count always fits.
    int		pos = 0;
    
    for (int i=0; i<masterMap.Length; i++)
    {
      // Iterate over each single vertex, but skip identity and non-lowest mappings
      int 	j = masterMap[i];
      // Singletons map to themselves and are skipped; with ring order as from CreateMasterMap only
      // the lowest member maps upward, so each group is listed once.
      if (j <= i) continue;
      
      // Here, j > i, and hence, i is the lowest index
      // Enumerate the group and count its size
      int 	size = 0;
      int   start = pos++;	// Fill in size later
      int 	k = i;
      // The walk starts at the lowest index's successor and ends with the lowest itself: ring
      // 2→9→7→2 is stored as 3, 9, 7, 2.
      do
      {
        k = masterMap[k];
        mvs[pos++] = k;		// Add vertex to list.
        size++;
      }
      while (k != i);
      
      // Store the size of the group at its start
      mvs[start] = size;
    }
    
    // Trim the array
    System.Array.Resize(ref mvs, pos);
    
    return mvs;
  }
  
  // Fills up the neighbor map of a PartMesh
  public static bool CreateEdgeNeighborMap(ref PartMesh part)
  {
    // Edge ti runs from tids[ti] to the next corner. Afterwards enMap[ti] is the opposite edge, -1
    // if none, -2 if faulty; enMap needs tids.Length entries.
    int[] tids=part.tids;
    int[] mmap=part.masterMap;
    int[] nmap=part.enMap;
    
    int tlen = tids.Length;
    int ti=0, tj=0, i=0, j=0;
    long vi=0, vj=0;
    
    // To find the neighbors, we use a hash table with the keys being
    // the two vertex indices that make an edge, and the value being
    // the index of the edge.
    //
    // A single edge (vi, vj) should be unique, so should be part of
    // only one triangle (= 3 edges). If however a hash overlap occurs,
    // then the mesh has errors; more specifically, the case is as described
    // below:
    //  -------------------------------------------------------------
    //  E(i)   E(j)		   T(i,i+0)	 T(j,j+0)	T(i,i+1)  T(j,j+1)
    //  -------------------------------------------------------------
    //  v0-v1  v0-v1    0			A0			B0			B2
    //  v1-v2  v1-v2    1			A1			B1			B1
    //  v2-v0  v2-v0    2			A2			B2			B0
    //  
    //  Or simply:
    //  A0, A2 adjacent to B0, B2	(for v0-v1)
    //  A0, A1 adjacent to B1, B2	(for v1-v2)
    //  A1, A2 adjacent to B0, B1	(for v2-v0)
    //  -------------------------------------------------------------
    // 
    // ...where Tvertex(triangle, index) are the vertices that make a triangle.
    // Tvertex(i,i+0) is the 'first' vertex of an edge, and Tvertex(i,i+1)
    // is the second. For the neighbor map, Tedge(i,i+0) should map to
    // Tedge(j,j+1), because the first vertex of an edge maps to the second
    // vertex of the neighboring edge, and vice versa. The inverse holds as well.
    //  -------------------------------------------------------------
    // 
    // It is illegal for a mesh to have two triangles using the same
    // edge in the same direction, thus a triangle using (v0->v1, v1->v2, v2->v0)
    // as its edges, can not have a neighbor using the same edges.
    
    // Mark the full nmap as unknown
    for (ti=0; ti<tlen; ti++)
      nmap[ti] = -1;
    
    bool				valid = true;
    Dictionary<long, int>	hashedEdges = new Dictionary<long,int>(tlen);
    
    // For all edges, construct a reference map
    for (i=0; i<tlen; i+=3)
      for (j=0; j<3; j++)
      {
        ti = i+j;
        tj = i+PlusOneMod3[j];
        vi = tids[ti];
        vj = tids[tj];
        // Both indices share one long, unique only while vertex indices stay below 2^20
        // (1,048,576): edge (3, 5) gives 3 + 5 × 1,048,576.
        long key = vi | (vj << 20);

        try{
          hashedEdges.Add(key, ti);
        }catch(System.ArgumentException){
          // The same directed edge is used twice: flag both edges as faulty
          nmap[i+j] = -2;
          int prev_ti = hashedEdges[key];
          nmap[prev_ti] = -2;
          valid = false;
        }
      }
      
    // For all edges in the map, find its neighbor edges, and flag faulty edges
    for (i=0; i<tlen; i+=3)
      for (j=0; j<3; j++)
      {
        ti = i+j;
        tj = i+PlusOneMod3[j];
        
        // Skip this edge if its neighbor is already known.
        vi = tids[ti];
        vj = tids[tj];
        // Pairing sets both edges, so an edge matched from its partner's side is skipped; edges
        // flagged -2 are still searched.
        if (nmap[ti] >= 0) continue;
        
        // Enumerate logically equivalent vertices for both edge indices
        long mi0 = vi;
        // Every pair of seam-equivalent endpoints is tried, so edges whose vertices are duplicated
        // along a seam still pair up; without seams only (vj, vi) is looked up.
        do
        {
          long mi1 = vj;
          do
          {
            // We have an edge (mi0, mi1). Find (mi1, mi0)
            int ref_tj = 0;
            if (hashedEdges.TryGetValue(mi1 | (mi0 << 20), out ref_tj))
            {
              // Either the edge refers to itself, in which case something is terribly wrong (very degenerate geometry),
              // or it refers to another edge so the mesh is valid and consistent.
              int ref_ti = nmap[ref_tj];
              if (ref_ti != -1)
              {	// If ref_ti == -2, then the edge was already marked as faulty, so override its value to -2
                if (ref_ti >= 0)
                  nmap[ref_ti] = -2;	// Mark previously recorded edge as faulty
                nmap[ref_tj] = -2;		// Mark currently recorded edge as faulty
                nmap[ti] = -2;			// Mark this edge as faulty
                valid = false;
              }
              else if (nmap[ti] != -1)	// They already have a different neighbor
              {
                nmap[ref_tj] = -2;			// Mark reference edge as faulty
              }
              else
              {
                nmap[ti] = ref_tj;			// ref_tj is mi1->mi0, or non-logic vj->vi 
                nmap[ref_tj] = ti;			// ref_tj is mi1->mi0, or non-logic vj->vi 
              }
            }
            if (mi1 < 0 || mi1 >= mmap.Length)
            {
              Debug.Log ("Kaboom, mi1 == " + mi1);
            }
            mi1 = mmap[mi1];
          }
          while (mi1 != vj);
          mi0 = mmap[mi0];
        }
        while (mi0 != vi);
        
        // If we haven't found any neighbor for this, then this means
        // the edge has no neighbor, and thus, the mesh is invalid.
        if (nmap[ti] == -1) valid = false;
      }
      
    return valid;
  }
  
  
  // Checks if the neighbor map is valid (is the inverse of itself, etc.)
  public static bool IsValidEdgeNeighborMap(int[] enMap, Vector3[] verts, int[] tids)
  {
    if (enMap.Length != tids.Length)
    {
      Debug.Log ("Neighbor map's length (" + enMap.Length + ") is not equal to triangle index array length (" + tids.Length + ")");
      return false;
    }
    
    bool[]	visited = new bool[enMap.Length];
    
    for (int i=0; i<enMap.Length; i++)
    {
      int n = enMap[i];
      
      // Any -1 or -2 from CreateEdgeNeighborMap fails here, so a mesh with an open border never
      // validates.
      if (n < 0 || n >= tids.Length)
      {
        Debug.Log ("Neighbor index " + n + " of " + i + " is out of bounds [" + 0 + ", " + tids.Length + ")");
        return false;
      }
      
      // get the start and end indices of the edges based on the indices to the tids array. (just be fast:-)
      int mod3 = i % 3;
      int i0 = i - mod3;
      int i1 = i + OffsetHiMod3[mod3];	// Same as ((i+1)%3 + i0)

      if (n == i0 || n == i0+1 || n == i0+2)
      {
        Debug.Log ("Index at " + i + " refers to a neighbor edge " + n + " in its own triangle");
        return false;
      }
      if (enMap[n] != i)
      {
        Debug.Log ("The neighbor edge " + n + " of " + i + " does not refer back (refers to " + enMap[n] + " instead)");
        return false;
      }
      if (visited[n])
      {
        Debug.Log ("Edge " + n + " has been referred to more than once (last from " + i + ")");
        return false;
      }
      visited[n] = true;		// Mark as visited
      
      int n0 = n;
      int n1 = n + OffsetHiMod3[n %3];
      Vector3	ip0, ip1, nip0, nip1;
      ip0 = verts[tids[i]];
      ip1 = verts[tids[i1]];
      nip0 = verts[tids[n0]];
      nip1 = verts[tids[n1]];
      
      
      // The neighbour runs the opposite way. Positions are compared rather than indices, so seam
      // duplicates pass.
      if (ip0 != nip1)
      {
        Debug.Log("First vertex of edge " + i + " not equal to second vertex of neighbor edge " + n);
        if(ip0.x != nip1.x) Debug.Log("ip0.x == " + ip0.x + ", nip1.x == " + nip1.x);
        if(ip0.y != nip1.y) Debug.Log("ip0.y == " + ip0.y + ", nip1.y == " + nip1.y);
        if(ip0.z != nip1.z) Debug.Log("ip0.z == " + ip0.z + ", nip1.z == " + nip1.z);
        Debug.Log("i == " + i + ", i1 == " + i1 + ", vi == " + tids[i] + ", vi1 == " + tids[i1]);
        Debug.Log("ni == " + n + ", ni1 == " + n1 + ", nvi == " + tids[n] + ", nvi1 == " + tids[n1]);
        return false;
      }
      if (ip1 != nip0)
      {
        Debug.Log ("Second vertex of edge " + i + " not equal to first vertex of neighbor edge " + n 
                   + "(" + ip1 + " != " + nip0 + ")");
        return false;
      }
    }
    
    return true;
  }

  // This function tesselates a part in-place, returning the number of new triangles
  public static int Tesselate(PartMesh part, float maxEdgeLen, float minNormalLen, int maxIterations)
  {
    // Algorithm:
    // for each triangle T {
    //   for each edge ni of the triangle {
    //     if length(ni0 - ni1) > treshold
	//     and normal(ni0) or normal(ni1) is longer than the normal treshold
    //     interpolate new vertices, new uvs, new normals
    //     continue with the new vertices instead of those of ni0 and ni1
    //     split the triangle
    //   }
    // }
    int nv = part.numVerts;
    int nv1=0;
    int nt = part.numTids;
    
    // speed up access
    Vector3[] verts = part.verts;
    int[] tids = part.tids;
    Vector3[] norms =part.dnorms;
    Vector2[] uvs = part.uvs;
    int[] enMap = part.enMap;
    int[] mMap = part.masterMap;
    
    // Lengths are compared squared to skip square roots: maxEdgeLen 0.5 gives metric 0.25.
    float metric = maxEdgeLen*maxEdgeLen;
    float metric2 = minNormalLen*minNormalLen;
    int mx = part.verts.Length;
    int mx1 = part.tids.Length;
    Vector3 iv1 = Vector3.zero;
    Vector3 iv2 = Vector3.zero;
    int lastNT=0;
    int i=0;
    int j=0;
    int tmp1=0;
    int tmp2=0;
    int mid=0;
    for(int iterations=0; iterations<maxIterations; iterations++)
    {			
      // The loop stops once a pass adds at most 1% of the indices it started with: from 3000, 30
      // or fewer new ones, i.e. 10 triangles.
      lastNT=nt;
      // Triangles appended in this pass wait for the next one. Each visit reserves 6 vertices and
      // 18 indices: two midpoints and two triangles per edge.
      for (i=0; i < lastNT; i += 3)
      {
        
        // Check if we can safely make new vertices
        bool noroom = ((nv + 6) >= mx) || ((nt + 18) >= mx1);
        
        // Buffer info about edges that should be tesselated
        int tessellateCount = 0;
        int[] tessellate_this = new int[] { -1000000, -1000000, -1000000 };
        int[] triangle_upto = new int[] { -1000000, -1000000, -1000000 };
        
        for (j=0; j<3; j++)
        {
          tmp1 = i + j;					   // used for enMap and vertex access (tmp1=i+j)
          int ref_tmp1=enMap[tmp1];
          if (ref_tmp1 < 0) continue;
          
          // The neighbor edge has already been split in this iteration
          int oeind=ref_tmp1+5 ;
          // A -1 third index marks the second triangle of a pair the neighbour already appended;
          // that triangle, at ref_tmp1 + 3, becomes this side's half.
          if (ref_tmp1 >= lastNT && oeind < nt && tids[(oeind)] == -1)
          {
            tessellate_this[tessellateCount] = j;
            triangle_upto[tessellateCount] = ref_tmp1 + 3;
            tessellateCount++;
            continue;
          }
          
          // A shared edge is split once, from the lower edge index; the other side completes it
          // through the -1 marker above, even without room.
          if (noroom || ref_tmp1 < tmp1 || ref_tmp1 >= lastNT) continue;
          
          tmp2 = i + PlusOneMod3[j];	   // Just used for vertex access (tmp2=i+(j+1)%3)
          int p0 = tids[(tmp1)];		  // 0 => j (so 0: 0-1, 1: 1-2, 2: 2-0)
          int p1 = tids[(tmp2)];		  // 1 => (j + 1) % 3
          Vector3 n0 = verts[p0];
          Vector3 n1 = verts[p1];
          Vector3 nm0 = norms[p0];
          Vector3 nm1 = norms[p1];
          Vector2 uv0 = uvs[p0];
          Vector2 uv1 = uvs[p1];
          bool edge_len_long = (n0-n1).sqrMagnitude > metric;
          bool splitEdge = false;
          if (edge_len_long)
          {
            // Split only if the edge is longer than maxEdgeLen and some endpoint normal, on either
            // side of a seam, is longer than minNormalLen.
            splitEdge = nm0.sqrMagnitude > metric2 || nm1.sqrMagnitude > metric2;
            // Differing vertex indices on the neighbour edge mean a seam, so its normals are
            // checked as well.
            if (p0 != tids[(ref_tmp1 + OffsetHiMod3[ref_tmp1%3] )] || p1 != tids[(ref_tmp1)])
            {
              iv1 = norms[tids[(ref_tmp1)]];
              iv2 = norms[tids[(ref_tmp1 + OffsetHiMod3[ref_tmp1 %3] )]];
              splitEdge |= iv1.sqrMagnitude > metric2 || iv2.sqrMagnitude > metric2;
            }
          }
          if (splitEdge)
          {
            tessellate_this[tessellateCount] = j;
            triangle_upto[tessellateCount] = nt;
            tessellateCount++;
            
            mid = nv++;
            verts[mid] = (n0 + n1) * 0.5f;
            uvs[mid] = (uv0+uv1)*0.5f;
            norms[mid] = Vector3.Slerp(nm0, nm1, 0.5f);
            // Across a seam a second midpoint takes the neighbour side's UVs and normals and is
            // ringed with the first in the master map.
            if (p0 != tids[(ref_tmp1 + OffsetHiMod3[ref_tmp1 %3] )] || p1 != tids[(ref_tmp1)])
            {
              nv1 = nv++;
              
              uv0 = uvs[tids[(ref_tmp1)]];
              uv1 = uvs[tids[(ref_tmp1 + OffsetHiMod3[ref_tmp1 %3] )]];
              
              verts[nv1] = verts[mid];
              uvs[nv1] = (uv0 + uv1) * 0.5f;
              norms[nv1] = Vector3.Slerp(iv1, iv2, 0.5f);
              if (mMap!=null){
                mMap[mid]= nv1;
                mMap[nv1]=mid;}
            }
            else
            {
              nv1 = mid;
              if (mMap!= null) mMap[mid]=mid;
            }

            //Record tesselation
            enMap[nt]=ref_tmp1;
            // Two triangles are appended, (p0, mid, -1) for this side and (neighbour start, nv1,
            // -1) for the other; each first edge pairs with the other side's shortened original
            // edge.
            enMap[ref_tmp1]=nt;
            tids[nt++]=p0;tids[nt++]=mid;tids[nt++]=-1;// triangle in the form a o o
            enMap[nt]=tmp1;
            enMap[tmp1]=nt;
            tids[nt++]=tids[(ref_tmp1)];tids[nt++]=nv1;tids[nt++]=-1;// add  o a o
          }
          
        }
        
        int[] nextEdge = new int[3];
        
        // Rewrite all adjusted triangles
        for (int k=0; k<tessellateCount; k++)
        {
            // The original triangle keeps its slot with corner ti moved to the midpoint, (mid, v1,
            // v2); the triangle at ufrom becomes (v0, mid, v2).
            int ufrom = triangle_upto[k];
            int ti = tessellate_this[k];
            tmp1 = i + ti; // First vertex of edge (and vertex of triangle that will be modified)
            
            // Edge j = tid[i+j] -> tid[i+(j+1)%3]
            tids[tmp1] = tids[ufrom + 1];	// each triangle contains (v0, nv), (nv, v1) and (v1, v2)
            
            // Note: the body of this function is split into 2 separate loops,
            // because the second loop modifies neighbor edges that are read here
            
            tmp2 = i + LessOneMod3[ti];			// Triangle edge v2 -> v0
            
            // Remember the original neighbor of edge v2 -> v0 for the next loop
            nextEdge[ti] = enMap[tmp2];
        }
        
        for (int k=0; k<tessellateCount; k++)
        {
           
          int ufrom = triangle_upto[k];
          int ti = tessellate_this[k];
          tmp1 = i + ti;			// First vertex of edge (and vertex of triangle that will be modified)
          
          // Edge j = tid[i+j] -> tid[i+(j+1)%3]
          
          
          // Triangle (v2, v0, nv)
          tmp2 = i + LessOneMod3[ti];			// Triangle edge v2 -> v0
          tids[ufrom + 2] = tids[tmp2];
          int newNeighbour = nextEdge[ti];
          // The new edge v2 → v0 takes over the original edge's outside neighbour.
          enMap[ufrom+2]=newNeighbour;
          if (newNeighbour>=0)
            enMap[ newNeighbour] = ufrom + 2;
          
          // Triangle (v1, nv, v2)
          enMap[tmp2] = ufrom + 1;
          enMap[ufrom+1]=tmp2;
        }
      }
      
      // Stop when an iteration added only few triangles
      if ((nt-lastNT) <=.01f*(lastNT))
        break;
    }
    
    int addedTris = (nt - lastNT)/3;
    
    // finalize
    part.numVerts = nv;
    part.numTids = nt;
    
    return addedTris;
  }
}
