using System.Collections; // needed for emumeration 
using System.Collections.Generic; // needed for emumeration 
using UnityEngine;
using UnityEngine.EventSystems;
using UnityScript.Lang;

/// <summary>
/// Builds five sides of a room (back, floor, ceiling, left, right) out of gridSize x gridSize tiles
/// each, and toggles them out and in with the space key.
/// </summary>
[System.Serializable]
public class ControlBuild : MonoBehaviour {// main controller, builds the env
	public GameObject tileObject; // what is to be spawned
	public int gridSize; //how big is the grid
	public float tileOffset; //how far apart
	public float animLength; //animation time in seconds
	public float startWait;
	public Camera cameraMain;
	/// <summary>
	/// Every tile from all five sides is appended here through backCounter, so Build and Delete act
	/// on the whole room.
	/// </summary>
	private Array backTiles = new Array(); //keeps track of all generated tiles
	private int backCounter;
	private Array floorTiles = new Array();
	private int floorCounter;
	private Array ceilingTiles = new Array();
	private int ceilingCounter;
	private Array rightTiles = new Array();
	private int rightCounter;
	
	private bool built;
	private GameObject newObject;
	private CubeBuild buildScript;
	private Vector3 startPos;
	private Vector3 endPos;
	private Vector3 startScale;
	private Vector3 endScale;
	private int i;
	private int i2;
	private Vector3 endTileSize;
	
	
	
	public void  Start (){// initial adjustments done, generate a bunch of cubeshere
	
		// Tiles are flat squares: full size on x and y, thin on z. Each side is rotated so that
		// thin axis faces into the room.
		endTileSize = new Vector3(1, 1, 0.02f); //desired endsize (0.1f for debugging, 0.02 final)
		
			
		//=============================Backside=====================================
		
		backCounter = 0; //reset all counter and variable before creation
		// Clearing the tracked list before appending keeps the indices in step with backCounter,
		// which starts at 0.
		backTiles.length = 0;
		
		for (int x = 0; x < gridSize; x++){
			for (int y = 0; y < gridSize; y++){
			
				// gridSize/2 is integer division. With gridSize 10 the tiles run from -5 to 4;
				// with gridSize 5 they run from -2 to 2. The start point sits tileOffset further
				// out along the wall normal, so each tile flies inward as it grows.
				startPos = new Vector3(x-gridSize/2, y-gridSize/2, gridSize/2+tileOffset); //position
				endPos = new Vector3(x-gridSize/2, y-gridSize/2, gridSize/2);
				startScale = new Vector3(0, 0, 0);
				endScale = endTileSize;
				
				newObject = Instantiate(tileObject, startPos, transform.rotation) as GameObject; //instantiate
				buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild; // get its buildscript
				// The random delay, between 0 and startWait, staggers the tiles so they do not all
				// arrive together.
				StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength)); //start fabrication
				
				backTiles[backCounter] = newObject; //track these so they can be deleted
				backCounter++;
				
			}
		}
		//----------------------
		//=============================Bottomside=====================================
		
		
		floorCounter = 0; //reset all counter and variable before creation
		floorTiles.length = 0;
		for (int z = 0; z < gridSize; z++){
			for (int z2 = 0; z2 < gridSize; z2++){
				startPos = new Vector3(z-gridSize/2, -gridSize/2-tileOffset, z2-gridSize/2); //position
				endPos = new Vector3(z-gridSize/2, -gridSize/2, z2-gridSize/2);
				startScale = new Vector3(0, 0, 0);
				endScale = endTileSize;
				
				newObject = Instantiate(tileObject, startPos, transform.rotation) as GameObject; //instantiate
				// A 90 degree turn about x lays the thin tile flat for the floor. The ceiling uses
				// the same turn.
				newObject.transform.eulerAngles = new Vector3(90, 0, 0);
				buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild; // get its buildscript
				StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength)); //start fabrication
				
				backTiles[backCounter] = newObject; //track these so they can be deleted
				backCounter++;
				
			}
		}
		//----------------------
		
		//=============================Top side=====================================
		
		ceilingCounter = 0; //reset all counter and variable before creation
		ceilingTiles.length = 0;
		for (int a = 0; a < gridSize; a++){
			for (int a2 = 0; a2 < gridSize; a2++){
				startPos = new Vector3(a-gridSize/2, gridSize/2+tileOffset, a2-gridSize/2); //position
				endPos = new Vector3(a-gridSize/2, gridSize/2, a2-gridSize/2);
				startScale = new Vector3(0, 0, 0);
				endScale = endTileSize;
				
				newObject = Instantiate(tileObject, startPos, transform.rotation) as GameObject; //instantiate
				newObject.transform.eulerAngles = new Vector3(90, 0, 0);
				buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild; // get its buildscript
				StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength)); //start fabrication
				
				backTiles[backCounter] = newObject; //track these so they can be deleted
				backCounter++;
				
			}
		}
		//----------------------
		
		//=============================Left side=====================================
		
		ceilingCounter = 0; //reset all counter and variable before creation
		ceilingTiles.length = 0;
		for (int b = 0; b < gridSize; b++){
			for (int b2 = 0; b2 < gridSize; b2++){
				startPos = new Vector3(-gridSize/2-tileOffset, b-gridSize/2, b2-gridSize/2); //position
				endPos = new Vector3(-gridSize/2, b-gridSize/2, b2-gridSize/2);
				startScale = new Vector3(0, 0, 0);
				endScale = endTileSize;
				
				newObject = Instantiate(tileObject, startPos, transform.rotation) as GameObject; //instantiate
				// A 90 degree turn about y stands the tile up facing along x for the side walls.
				newObject.transform.eulerAngles = new Vector3(0, 90, 0);
				buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild; // get its buildscript
				StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength)); //start fabrication
				
				backTiles[backCounter] = newObject; //track these so they can be deleted
				backCounter++;
				
			}
		}
		//----------------------
		//=============================Right side=====================================
		
		ceilingCounter = 0; //reset all counter and variable before creation
		ceilingTiles.length = 0;
		for (int c = 0; c < gridSize; c++){
			for (int c2 = 0; c2 < gridSize; c2++){
				startPos = new Vector3(gridSize/2+tileOffset, c-gridSize/2, c2-gridSize/2); //position
				endPos = new Vector3(gridSize/2, c-gridSize/2, c2-gridSize/2);
				startScale = new Vector3(0, 0, 0);
				endScale = endTileSize;
				
				newObject = Instantiate(tileObject, startPos, transform.rotation) as GameObject; //instantiate
				newObject.transform.eulerAngles = new Vector3(0, 90, 0);
				buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild; // get its buildscript
				StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength)); //start fabrication
				
				backTiles[backCounter] = newObject; //track these so they can be deleted
				backCounter++;
				
			}
		}
		//----------------------
		built = true;
	}
	
	public void  Update (){// do this at the frame rate
		// Each release of the space key flips the room between out and in. The flag flips at once,
		// even while tiles are still animating.
		if(Input.GetKeyUp("space")){
			if(built){
				Delete();
				built = false;
				

			}
			else{
				Build();
				built = true;
			}
		}
	}
	/// <summary>
	/// Swaps the start and end values that each tile stored after its last finished animation, so
	/// the tile plays that motion in reverse.
	/// </summary>
	public void Build (){//rebuild, run once whenever boolean is switched
		for(i=0;i<backTiles.length;i++){
			newObject = (GameObject)backTiles[i];
			buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild;
			startPos = buildScript.endP;
			endPos = buildScript.startP;
			startScale = buildScript.endS;
			endScale = buildScript.startS;
			StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength));
		}
	}
	
	/// <summary>
	/// Uses the same swap as Build, so either call reverses whatever each tile did last.
	/// </summary>
	public void Delete (){//destroy, run once whenever boolean is switched
		for(i=0;i<backTiles.length;i++){
			newObject = (GameObject)backTiles[i];
			buildScript = newObject.GetComponent(typeof(CubeBuild)) as CubeBuild;
			startPos = buildScript.endP;
			endPos = buildScript.startP;
			startScale = buildScript.endS;
			endScale = buildScript.startS;
			StartCoroutine(buildScript.Build(startPos, endPos, startScale, endScale, startWait*Random.value, animLength));
		}
	}
}
