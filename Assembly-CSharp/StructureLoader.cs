/*
 * Keeps an in-memory, index-aligned copy of every saved creation and blueprint (part lists,
 * metadata, names, environment settings) read through FileControl, and rebuilds scene objects from
 * it. Public getters lazily fill the static lists on first use; the index lookups and edit
 * operations read those lists directly, so a getter must have run first. LoadCreation turns one
 * saved entry into an instantiated BotControl with parts created, connected and painted. Save,
 * copy, delete and blueprint operations write through FileControl and then refresh or splice the
 * parallel lists. A per-entry snapshot history with a position index backs undo and redo.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;
using Boo.Lang.Runtime;

[System.Serializable]
public class StructureLoader : MonoBehaviour {

	
	/// <summary>
	/// Set by the public getters after the first LoadSaveData and cleared by CleanSave, so the next
	/// getter call reloads everything.
	/// </summary>
	[System.NonSerialized]
	private static bool hasLoaded;
	
	/// <summary>
	/// One part list per saved entry; this list and metaData, names, otherData,
	/// structureDataHistory and historyPosition are kept aligned by index, so every insert or
	/// removal must touch all of them at the same position.
	/// </summary>
	[System.NonSerialized]
	private static List<List<Dictionary<string, object>>> structureData;
	
	/// <summary>
	/// Per-entry metadata; an entry holding "modelID" is a creation, one holding "blueprintID" is a
	/// blueprint.
	/// </summary>
	[System.NonSerialized]
	private static List<Dictionary<string, object>> metaData;
	
	[System.NonSerialized]
	private static List<string> names;
	
	[System.NonSerialized]
	private static List<Dictionary<string, object>> otherData;
	
	/// <summary>
	/// For each entry, the list of saved part-list snapshots; historyPosition holds the snapshot
	/// currently in use, so undo steps back and redo steps forward through this list.
	/// </summary>
	[System.NonSerialized]
	private static List<List<List<Dictionary<string, object>>>> structureDataHistory;
	
	/// <summary>
	/// Current snapshot index per entry; 0 means nothing to undo, Count-1 of the matching history
	/// list means nothing to redo.
	/// </summary>
	[System.NonSerialized]
	private static List<int> historyPosition;
	
	[System.NonSerialized]
	private static List<int> modelIDs;
	
	[System.NonSerialized]
	private static List<int> blueprintIDs;
	
	[System.NonSerialized]
	 private static List<int> kitIDs;
	
	[System.NonSerialized]
	 private static List<string> modelNames;
	
	[System.NonSerialized]
	 private static List<string> blueprintNames;
	
	[System.NonSerialized]
	private static List<string> kitNames;
	
	
	/// <summary>
	/// Each getter loads the save data once and then returns the shared list itself, so callers
	/// that modify the returned list change the loader's state.
	/// </summary>
	public static List<int> GetCreationIDs()
	{
		if(!hasLoaded)
		{
			LoadSaveData();
			hasLoaded = true;
		}
		return modelIDs;
	}
	
	public static List<int> GetBlueprintIDs()
	{
		if(!hasLoaded)
		{
			LoadSaveData();
			hasLoaded = true;
		}
		return blueprintIDs;
	}

	public static List<string> GetCreationNames()
	{
		if(!hasLoaded)
		{
			LoadSaveData();
			hasLoaded = true;
		}
		return modelNames;
	}
	
	public static List<string> GetBlueprintNames()
	{
		if(!hasLoaded)
		{
			LoadSaveData();
			hasLoaded = true;
		}
		return blueprintNames;
	}
	
	public static List<string> GetKitNames()
	{
		if(!hasLoaded)
		{
			LoadSaveData();
			hasLoaded = true;
		}
		return kitNames;
	}
	
	/// <summary>
	/// Linear search over metaData, so the result is the position shared by all the parallel lists;
	/// returns -1 after logging when no entry matches, and callers such as GetStructureData and
	/// LoadCreation index with that result directly. The comparison goes through
	/// RuntimeServices.EqualityOperator because the stored value is a boxed object.
	/// </summary>
	public static int GetCreationIndex(int modelID)
	{
		for(var i = 0; i < metaData.Count; i++)
		{
			if(metaData[i].ContainsKey("modelID") && RuntimeServices.EqualityOperator(metaData[i]["modelID"], modelID))
			{
				return i;
			}
		}
		Debug.Log("modelID " + modelID + " not found.");
		return -1;
	}
	
	/// <summary>
	/// Same search as GetCreationIndex, matching the "blueprintID" key instead.
	/// </summary>
	public static int GetBlueprintIndex(int modelID)
	{
		for(var i = 0; i < metaData.Count; i++)
		{
			if(metaData[i].ContainsKey("blueprintID") && RuntimeServices.EqualityOperator(metaData[i]["blueprintID"], modelID))
			{
				return i;
			}
		}
		Debug.Log("blueprintID " + modelID + " not found.");
		return -1;
	}
	
	
	/// <summary>
	/// Same search on the "kitID" key; LoadSaveData does not classify entries by that key.
	/// </summary>
	public static int GetKitIndex(int modelID)
	{
		for(var i = 0; i < metaData.Count; i++)
		{
			if(metaData[i].ContainsKey("kitID") && RuntimeServices.EqualityOperator(metaData[i]["kitID"], modelID))
			{
				return i;
			}
		}
		Debug.Log("kitID " + modelID + " not found.");
		return -1;
	}
	
	/// <summary>
	/// Relies on names and metaData being index-aligned; returns the first entry whose name matches
	/// and that is a blueprint, or -1 if none does.
	/// </summary>
	public static int GetBlueprintIDFromName(string name)
	{
		for(var i = 0; i < names.Count; i++)
		{
			if(names[i] == name && metaData[i].ContainsKey("blueprintID"))
			{
				return RuntimeServices.UnboxInt32(metaData[i]["blueprintID"]);
			}
		}
		return -1;
	}
	
	/// <summary>
	/// blueprintIDs and blueprintNames are filled in step by LoadSaveData, so the same index gives
	/// the matching name; returns an empty string when the ID is absent.
	/// </summary>
	public static string GetBlueprintNameFromID(int id)
	{
		for(int i = 0; i < blueprintIDs.Count; i++)
		{
			if(blueprintIDs[i] == id)
			{
				return blueprintNames[i];
			}
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Prints each name with a running counter, then every key/value pair of every metadata entry.
	/// </summary>
	public static void LogMetaData()
	{
		int counter = 0;
		for(var i = 0; i < names.Count; i++)
		{
			Debug.Log(""+ counter++ + names[i]);
		}
		for(var j = 0; j < metaData.Count; j++)
		{
			foreach(var key in metaData[j].Keys)
			{
				Debug.Log("metaData "+j+": "+key+" "+metaData[j][key]);
			}
		}
	}
	
	//Loads the save data into a local format
	private static void LoadSaveData()
	{
		// The structure list is requested with true and the other three with false; the lists are
		// copied into new List instances before use.
		structureData = new List<List<Dictionary<string, object>>>(FileControl.GetStructureData(true));
		metaData = new List<Dictionary<string, object>>(FileControl.GetMetaData(false));
		names = new List<string>(FileControl.GetFileNameList(false));
		otherData = new List<Dictionary<string, object>>(FileControl.GetOtherData(false));
		modelIDs = new List<int>();
		blueprintIDs = new List<int>();
		kitIDs = new List<int>();
		modelNames = new List<string>();
		blueprintNames = new List<string>();
		// Sorts entries into creation and blueprint lists; an entry with both keys counts only as
		// a creation because "modelID" is tested first, and an entry with neither is only logged.
		for(var i = 0; i < metaData.Count; i++)
		{
			if(metaData[i].ContainsKey("modelID"))
			{
				modelIDs.Add(RuntimeServices.UnboxInt32(metaData[i]["modelID"]));
				modelNames.Add(names[i]);
			}
			else if(metaData[i].ContainsKey("blueprintID"))
			{
				blueprintIDs.Add(RuntimeServices.UnboxInt32(metaData[i]["blueprintID"]));
				blueprintNames.Add(names[i]);
			}
			else
			{
				Debug.Log("No model or blueprint or kit found in index "+metaData.IndexOf(metaData[i])+".");
			}
		}


		// load kit names
		kitNames = new List<string>();
		
		// Kit names come from the text assets under Resources at Kits/KitLists, one name per
		// asset, not from the save data.
		TextAsset[] textAssets = Resources.LoadAll<TextAsset>("Kits/KitLists");
		
		for(int l = 0; l < textAssets.Length; l++)
		{
			kitNames.Add(textAssets[l].name);
		}
		
		// Starts each entry's history with its loaded part list as the single snapshot at position
		// 0, so CanUndo and CanRedo are both false right after loading.
		structureDataHistory = new List<List<List<Dictionary<string, object>>>>();
		historyPosition = new List<int>();
		for(int k = 0; k < structureData.Count; k++)
		{
			structureDataHistory.Add(new List<List<Dictionary<string, object>>>());
			structureDataHistory[k].Add(structureData[k]);
			historyPosition.Add(0);
		}
	}
	
	public static int GetNumCreations()
	{
		int num = 0;
		for(var i = 0; i < metaData.Count; i++)
		{
			if(metaData[i].ContainsKey("modelID"))
			{
				num++;
			}
		}
		return num;
	}
	
	/// <summary>
	/// Indexes structureData with the result of GetCreationIndex without checking it for -1.
	/// </summary>
	public static List<Dictionary<string, object>> GetStructureData(int modelID)
	{
		int index = GetCreationIndex(modelID);
		return structureData[index];
	}
	
	// Get structure data by modelID
	public static List<Dictionary<string, object>> GetCreationStructure(int modelID)
	{
		// A missing modelID gives -1 here and the method returns null instead of indexing.
		int index = GetCreationIndex(modelID);
		if(index < 0)
		{
			return null;
		}
		return structureData[index];
	}

	public static void ExportActiveStructure () {
		int index = GetCreationIndex(StateControl.activeBotControl.modelID);
	}
	
	// Load partially splitted out function of saved structure into a BotControl object which is returned
	public static BotControl LoadCreation(int modelID)
	{
		// The same index selects the part list, metadata and other data, which relies on the lists
		// staying aligned.
		int index = GetCreationIndex(modelID);
		return LoadFromStructureData(structureData[index], metaData[index], otherData[index]);
	}

	/// <summary>
	/// Instantiates the "Root" prefab, applies blueprint and environment settings from meta and
	/// other, then builds parts in three passes: create and place every part, connect joints and
	/// sockets, then ground floating parts. The modelID is read from "blueprintID" for blueprints
	/// and from "modelID" otherwise, so meta must hold the key matching its kind.
	/// </summary>
	private static BotControl LoadFromStructureData(List<Dictionary<string, object>> structure, Dictionary<string, object> meta, Dictionary<string, object> other)
	{
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("Root"));
		BotControl botControl = (BotControl)go.GetComponent(typeof(BotControl));

		// Check for metadata stating the structure is a blueprint
		if(meta.ContainsKey("blueprintID"))
		{
			botControl.isBlueprint = true;
		}

		// Check for the blueprintID this structure was made from
		if(meta.ContainsKey("madeFromBlueprintID"))
		{
			// -1 marks a creation that was not built from a blueprint.
			botControl.blueprintID = RuntimeServices.UnboxInt32(meta["madeFromBlueprintID"]);
		}
		else
		{
			botControl.blueprintID = -1;
		}
		
		// Check for environment settings
		if(other.ContainsKey("environmentActive"))
		{
			botControl.environmentActive = RuntimeServices.UnboxBoolean(other["environmentActive"]);
		}
		if(other.ContainsKey("environmentPositions"))
		{
			// Data parsed from JSON holds positions as a list of strings, each converted with
			// Util.Vector3FromString.
			List<object> positions = other["environmentPositions"] as List<object>;
			if(positions != null)
			{
				Vector3[] environmentPositions = new Vector3[positions.Count];
				for(int i = 0; i < positions.Count; i++)
				{
					environmentPositions[i] = Util.Vector3FromString((string)positions[i]);
				}
				botControl.activeBackgroundPositions = environmentPositions;
			}
			else
			{
				// Taken when the stored value is not a parsed list, such as the array
				// SaveStructure places in otherData in memory, which is cast directly.
				botControl.activeBackgroundPositions = (Vector3[])other["environmentPositions"];
			}
		}
		if(other.ContainsKey("environmentRotations"))
		{
			List<object> rotations = other["environmentRotations"] as List<object>;
			if(rotations != null)
			{
				Quaternion[] environmentRotations = new Quaternion[rotations.Count];
				for(int i = 0; i < rotations.Count; i++)
				{
					environmentRotations[i] = Util.QuaternionFromString((string)rotations[i]);
				}
				botControl.activeBackgroundRotations = environmentRotations;
			}
			else
			{
				botControl.activeBackgroundRotations = (Quaternion[])other["environmentRotations"];
			}
		}
		if(other.ContainsKey("skyIndex"))
		{
			botControl.activeSky = RuntimeServices.UnboxInt32(other["skyIndex"]);
		}
		if(other.ContainsKey("backgroundIndex"))
		{
			botControl.activeBackground = RuntimeServices.UnboxInt32(other["backgroundIndex"]);
		}
		if(other.ContainsKey("foregroundIndex"))
		{
			botControl.activeForeground = RuntimeServices.UnboxInt32(other["foregroundIndex"]);
		}
		
		// Containers for new parts
		List<PartControl> structureParts = new List<PartControl>();
		List<PartControl> floatingParts = new List<PartControl>();
			
		// First loop to create all of the parts
		for(int i = 0; i < structure.Count; i++)
		{
			string partName = structure[i]["partName"] as string;
			// The prefab is looked up by the saved "partName", which GetPartDictionary writes from
			// the instance name.
			GameObject part = (GameObject)GameObject.Instantiate(PartSupplier.GetPart(partName));
			if(part == null)
			{
				Debug.Log("No part found with name " + partName);
			}
			PartControl partControl = (PartControl)part.GetComponent(typeof(PartControl));
			partControl.order = RuntimeServices.UnboxInt32(structure[i]["order"]);
			// Only the presence of the "floating" key matters, not its value; floating parts are
			// kept out of botControl.AddPart and go into their own list.
			if(structure[i].ContainsKey("floating"))
			{
				partControl.floating = true;
				floatingParts.Add(partControl);
				part.transform.parent = botControl.transform;
			}
			else
			{
				structureParts.Add(partControl);
				botControl.AddPart(partControl);
				part.transform.parent = botControl.transform;
			}
			
			// The root part
			if(!partControl.floating && structureParts.Count == 1)
			{
				// The first non-floating part in the saved order becomes the root.
				botControl.SetRootPart(partControl);
			}
			
			// Check for blueprint
			if(RuntimeServices.EqualityOperator(structure[i]["isBlueprint"], 1))
			{
				// A blueprint part inside a bot that is not itself a blueprint marks the bot as
				// still under construction.
				partControl.blueprint = true;
				if(!botControl.isBlueprint)
				{
					botControl.inConstruction = true;
				}
			}
			
			// Position and rotation were saved relative to the bot, which is why every part is
			// parented to botControl.transform before these local values are set.
			part.transform.localPosition = new Vector3(
				RuntimeServices.UnboxSingle(structure[i]["positionX"]),
				RuntimeServices.UnboxSingle(structure[i]["positionY"]),
				RuntimeServices.UnboxSingle(structure[i]["positionZ"]));
			part.transform.localRotation = new Quaternion(
				RuntimeServices.UnboxSingle(structure[i]["rotationX"]),
				RuntimeServices.UnboxSingle(structure[i]["rotationY"]),
				RuntimeServices.UnboxSingle(structure[i]["rotationZ"]),
				RuntimeServices.UnboxSingle(structure[i]["rotationW"]));
			
			// Instantiated floating parts need to be made free
			if(partControl.floating)
			{
				// Clearing the parent keeps the world placement just applied, so a floating part
				// ends up free in the scene at the saved spot.
				part.transform.parent = null;
				botControl.AddFloatingPart(partControl);
			}
			
			string materialName = structure[i]["paintMaterial"] as string;
			Material mat = null;
			
			// "Blueprint" maps straight to Materials/Blueprint; any other name must have at least
			// three underscore-separated tokens, and the first two become folders, e.g. "A_B_C"
			// loads Materials/A/B/A_B_C.
			if(materialName == "Blueprint") {
				mat = (Material)Resources.Load("Materials/Blueprint");
			}
			else {
				string[] materialNameTokens = materialName.Split('_');
				if (materialNameTokens.Length >= 3) {
					mat = (Material)Resources.Load("Materials/" + materialNameTokens[0] + "/" + materialNameTokens[1] + "/" + materialName);
				}
				else {
					Debug.Log("Bad material name: " + materialName + " on "+part.name);
				}
			}
			// When the material cannot be resolved, origMaterial keeps its prefab value.
			if(mat) {
				partControl.origMaterial = mat;
			}
			// Displacement
			partControl.displacerData = Json.Serialize(structure[i]["displacerData"] as Dictionary<string, object>);
		}
		
		// After instantiating parts, we must join them
		for(int i = 0; i < structureParts.Count; i++)
		{
			// An offset of 0 means structureParts index i is also entry i in the saved list.
			ConnectPart(structure, structureParts, i, 0);
		}
		
		for(int i = 0; i < floatingParts.Count; i++)
		{
			// Floating entries are looked up after all structure entries, which matches the order
			// SaveStructure writes them: botControl.parts first, then floatingParts.
			ConnectPart(structure, floatingParts, i, structureParts.Count);	
		}
		
		// Ground the floating structures if still appropriate.
		for(int i = 0; i < floatingParts.Count; i++)
		{
			// Runs only after every connection is made, so grounding sees the finished floating
			// assemblies.
			floatingParts[i].Ground();
		}
		
		// Need to build the bot control
		if(botControl.isBlueprint)
		{
			botControl.modelID = RuntimeServices.UnboxInt32(meta["blueprintID"]);
		}
		else
		{
			botControl.modelID = RuntimeServices.UnboxInt32(meta["modelID"]);
		}
		
		
		
		
		// A bot with no non-floating parts gets EmptyRoot instead of FillRoot.
		if(structureParts.Count > 0)
		{
			botControl.FillRoot();
		}
		else
		{
			botControl.EmptyRoot();
		}
		return botControl;
	}
	
	/// <summary>
	/// Connects the part at partIndex to its listed neighbours within partList; saved indices refer
	/// to positions in partList, and structure entries are found at index plus indexOffset. A pair
	/// is joined only from its lower index (connectedPartIndex &gt; partIndex), so calling this for
	/// every index links each pair once, with the higher-indexed part made the child. Any
	/// out-of-range entry, or a neighbour whose list does not refer back, stops that loop with a
	/// log message, leaving the remaining connections of that loop unmade.
	/// </summary>
	private static void ConnectPart(List<Dictionary<string, object>> structure, List<PartControl> partList, int partIndex, int indexOffset)
	{
		List<object> jointConnections = null;
		List<object> socketConnections = null;
		int jointIndex;
		int socketIndex;
		int connectedPartIndex;
		
		// Entry k in this list is the part attached to joint k of this part; -1 means the joint is
		// empty.
		jointConnections = structure[partIndex + indexOffset]["jointConnectedParts"] as List<object>;
		for(jointIndex = 0; jointIndex < jointConnections.Count; jointIndex++)
		{
			// Check that there is not too many connections for the made parts
			if(jointIndex >= partList[partIndex].jointConnections.Length)
			{
				Debug.Log("More connected parts listed than joints");
				break;
			}
			
			// Check that the indicies make sense
			connectedPartIndex = RuntimeServices.UnboxInt32(jointConnections[jointIndex]);
			// Indices in the saved lists are positions within partList; -1 marks an empty joint or
			// socket. A value equal to partList.Count is past the end and is rejected too.
			if(connectedPartIndex < -1 || connectedPartIndex >= partList.Count || connectedPartIndex == partIndex)
			{
				Debug.Log("Invalid connected part index");
				break;
			}
			else if(connectedPartIndex != -1 && connectedPartIndex > partIndex)
			{
				// Get the socket index that coresponds to this joint
				socketConnections = structure[connectedPartIndex + indexOffset]["socketConnectedParts"] as List<object>;
				socketIndex = -1; //To make sure to catch not found socket indices
				// Finds which socket of the neighbour lists this part, giving the socket that
				// joint jointIndex plugs into; the first match wins.
				for(int i = 0; i < socketConnections.Count; i++)
				{
					if(RuntimeServices.EqualityOperator(socketConnections[i], partIndex))
					{
						socketIndex = i;
						break;
					}
				}
				if(socketIndex == -1)
				{
					Debug.Log("Socket index not found");
					break;
				}
				
				
				// The neighbour becomes the child on this part's joint and is oriented against it
				// before the alignment vectors are taken.
				partList[connectedPartIndex].SetParent(partList[partIndex],jointIndex);
				partList[connectedPartIndex].OrientPart(partList[partIndex], jointIndex, -1);

				// Necessary hack: orienting parts inconsistently moves them the angle and position we want
				Quaternion savedRotation = partList[connectedPartIndex].transform.localRotation;
				Vector3 savedPosition = partList[connectedPartIndex].transform.localPosition;

				// Joint direction and up vector of this part and the reversed socket direction and
				// up vector of the neighbour, all in world space, are passed to Align together
				// with the socket position; AttachJoint then forms the link, and the saved local
				// rotation and position are put back afterwards so the part keeps its loaded
				// placement.
				Vector3 j = partList[partIndex].transform.TransformDirection(partList[partIndex].jointDirections[jointIndex]);
				Vector3 ju = partList[partIndex].transform.TransformDirection(partList[partIndex].jointDirectionsUp[jointIndex]);
				Vector3 s = -1*partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].socketDirections[socketIndex]);
				Vector3 su = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].socketDirectionsUp[socketIndex]);
				partList[connectedPartIndex].Align(j,ju,s,su,partList[connectedPartIndex].sockets[socketIndex].position);
				// The joint belongs to this part, so this part attaches the neighbour.
				partList[partIndex].AttachJoint(partList[connectedPartIndex],jointIndex,socketIndex);

				// Continued necessary hack
				partList[connectedPartIndex].transform.localRotation = savedRotation;
				partList[connectedPartIndex].transform.localPosition = savedPosition;
			}
		}
		
		// Mirror of the joint loop: entry k is the part plugged into socket k of this part, and
		// the neighbour's joint is found by searching its joint list for this part's index.
		socketConnections = structure[partIndex + indexOffset]["socketConnectedParts"] as List<object>;
		for(socketIndex = 0; socketIndex < socketConnections.Count; socketIndex++)
		{
			// Check that there is not too many connections for the made parts
			if(socketIndex >= partList[partIndex].sockets.Length)
			{
				Debug.Log("More connected parts listed than sockets");
				break;
			}
			
			// Check that the indicies make sense
			connectedPartIndex = RuntimeServices.UnboxInt32(socketConnections[socketIndex]);
			// Same index checks as in the joint loop.
			if(connectedPartIndex < -1 || connectedPartIndex >= partList.Count || connectedPartIndex == partIndex)
			{
				Debug.Log("Invalid connected part index");
				break;
			}
			else if(connectedPartIndex != -1 && connectedPartIndex > partIndex)
			{
				// Get the joint index that coresponds to this socket
				jointConnections = structure[connectedPartIndex + indexOffset]["jointConnectedParts"] as List<object>;
				jointIndex = -1; //To make sure to catch not found joint indices
				for(int i = 0; i < jointConnections.Count; i++)
				{
					if(RuntimeServices.EqualityOperator(jointConnections[i], partIndex))
					{
						jointIndex = i;
						break;
					}
				}
				if(jointIndex == -1)
				{
					Debug.Log("Joint index not found");
					break;
				}
				
				
				// The neighbour is still made the child, and here it owns the joint, so it calls
				// AttachJoint with this part.
				partList[connectedPartIndex].SetParent(partList[partIndex]);
				partList[connectedPartIndex].OrientPart(partList[partIndex], -1, socketIndex);

				// Necessary hack: orienting parts inconsistently moves them the angle and position we want
				Quaternion savedRotation = partList[connectedPartIndex].transform.localRotation;
				Vector3 savedPosition = partList[connectedPartIndex].transform.localPosition;

				Vector3 s = -1*partList[partIndex].transform.TransformDirection(partList[partIndex].socketDirections[socketIndex]);
				Vector3 su = partList[partIndex].transform.TransformDirection(partList[partIndex].socketDirectionsUp[socketIndex]);
				Vector3 j = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].jointDirections[jointIndex]);
				Vector3 ju = partList[connectedPartIndex].transform.TransformDirection(partList[connectedPartIndex].jointDirectionsUp[jointIndex]);
				// Vector roles are swapped compared with the joint case: this part's reversed
				// socket direction leads, and the position is this part's socket.
				partList[connectedPartIndex].Align(s,su,j,ju,partList[partIndex].sockets[socketIndex].position);
				partList[connectedPartIndex].AttachJoint(partList[partIndex],jointIndex,socketIndex);

				// Continued necessary hack
				partList[connectedPartIndex].transform.localRotation = savedRotation;
				partList[connectedPartIndex].transform.localPosition = savedPosition;
			}
		}
	}
	
	/// <summary>
	/// Allocates the lowest unused modelID, has FileControl create the entry at index, then reloads
	/// the four data lists and inserts a fresh one-snapshot history at the same index to keep
	/// everything aligned. modelIDs and modelNames are not touched here.
	/// </summary>
	public static int NewCreation(int index)
	{
		int newModelID = NewModelID();
		FileControl.NewCreation(newModelID, index);
		structureData = new List<List<Dictionary<string, object>>>(FileControl.GetStructureData(false));
		metaData = new List<Dictionary<string, object>>(FileControl.GetMetaData(false));
		otherData = new List<Dictionary<string, object>>(FileControl.GetOtherData(false));
		names = new List<string>(FileControl.GetFileNameList(false));
		// With an empty history list, Add is used instead of Insert.
		if(structureDataHistory.Count > 0)
		{
			structureDataHistory.Insert(index, new List<List<Dictionary<string, object>>>());
		}
		else
		{
			structureDataHistory.Add (new List<List<Dictionary<string, object>>>());
		}
		// The new history starts with the reloaded part list at that index, at position 0.
		structureDataHistory[index].Add(structureData[index]);

		historyPosition.Insert(index, 0);
		return newModelID;
	}
	
	/// <summary>
	/// Creates the copy at index+1 so it sits right after the source, then gives it a copy of the
	/// source's part list, history and history position, and saves it with the source's blueprint
	/// origin and other data.
	/// </summary>
	public static int CopyCreation(int index)
	{
		int newModelID = NewCreation(index+1);
		// Only the outer list is copied; the part dictionaries inside are shared with the source.
		structureData[index+1] = new List<Dictionary<string, object>>(structureData[index]);
		int makeFromBlueprintID = -1;
		if(metaData[index].ContainsKey("madeFromBlueprintID"))
		{
			makeFromBlueprintID = RuntimeServices.UnboxInt32(metaData[index]["madeFromBlueprintID"]);
		}
		// Copying the history lets the copy undo back through the source's earlier states.
		structureDataHistory[index+1] = new List<List<Dictionary<string, object>>>(structureDataHistory[index]);
		historyPosition[index+1] = historyPosition[index];
		FileControl.SaveStructure(index+1, structureData[index+1], newModelID, makeFromBlueprintID, otherData[index]);
		
		// metaData is reloaded with true and otherData with false after the save.
		metaData = new List<Dictionary<string, object>>(FileControl.GetMetaData(true));
		otherData = new List<Dictionary<string, object>>(FileControl.GetOtherData(false));
		return newModelID;
	}
	
	/// <summary>
	/// Makes a new creation from the blueprint with the given modelID, recording that ID as its
	/// "madeFromBlueprintID".
	/// </summary>
	public static int NewBlueprintConstruction(int modelID, int index)
	{
		// -1 means append after the last entry.
		if(index == -1)
		{
			index = structureData.Count;
		}
		int newModelID = NewModelID();
		FileControl.NewCreation(newModelID, index);
		// Looked up before the lists are reloaded, so the index and structureData[blueprintIndex]
		// both refer to the old lists and agree with each other.
		int blueprintIndex = GetBlueprintIndex(modelID);
		FileControl.SaveStructure(index, structureData[blueprintIndex], newModelID, modelID);
		structureData = new List<List<Dictionary<string, object>>>(FileControl.GetStructureData(false));
		metaData = new List<Dictionary<string, object>>(FileControl.GetMetaData(false));
		otherData = new List<Dictionary<string, object>>(FileControl.GetOtherData(false));
		names = new List<string>(FileControl.GetFileNameList(false));
		// Inserts the matching history with the new part list as its only snapshot.
		structureDataHistory.Insert(index, new List<List<Dictionary<string, object>>>());
		structureDataHistory[index].Add(structureData[index]);
		historyPosition.Insert(index, 0);
		return newModelID;
	}
	/// <summary>
	/// Returns the smallest non-negative integer missing from the sorted creation IDs, checked only
	/// against modelIDs: [0,1,3] gives 2 at i=2, [0,1,2] gives 3, an empty list gives 0, and a
	/// duplicate as in [0,0] gives 1.
	/// </summary>
	private static int NewModelID()
	{
		List<int> sortedIDs = new List<int>(modelIDs);
		sortedIDs.Sort();
		for(var i = 0; i < sortedIDs.Count; i++)
		{
			if(sortedIDs[i] != i)
			{
				return i;
			}
		}
		return sortedIDs.Count;
	}
	
	// Replaces save data (when it changes on get save, etc)
	public static void SaveStructure(BotControl botControl)
	{
		// The bot must already exist in the loaded lists; its modelID selects the index that is
		// overwritten.
		int modelID = botControl.modelID;
		int index = GetCreationIndex(modelID);
		List<Dictionary<string, object>> partList = new List<Dictionary<string, object>>();
		
		// Same for both blueprints and creations
		// Needs to be run before blueprint
		Dictionary<string, object> part = null;
		Transform prior;
		// Each part is moved under the bot only while its dictionary is built, so the saved local
		// transform is relative to the bot, then returned to its previous parent.
		foreach(PartControl partControl in botControl.parts) {
			prior = partControl.transform.parent; //Detaching parts (below) prevents the jointConnectedParts hash from being formed
			partControl.transform.parent = botControl.transform;
			part = GetPartDictionary(partControl);
			partControl.transform.parent = prior;
			partList.Add(part);
			partControl.displacerData = Json.Serialize(part["displacerData"]);
		}
		foreach(PartControl partControl in botControl.floatingParts)
		{
			prior = partControl.transform.parent;
			partControl.transform.parent = botControl.transform;
			part = GetPartDictionary(partControl);
			partControl.transform.parent = prior;
			// Dirty dirty hack
			part.Add("floating", 1);
			// The "floating" key added just above is what LoadFromStructureData checks to rebuild
			// the part as floating.
			partList.Add(part);
			partControl.displacerData = Json.Serialize(part["displacerData"]);
		}
		// The in-memory list is replaced before FileControl writes, so reads after this call see
		// the new parts.
		structureData[index] = partList;
		
		// Save other data
		Dictionary<string, object> otherDictionary = new Dictionary<string, object>();
		// These keys match those LoadFromStructureData reads; here the arrays are stored as they
		// are.
		otherDictionary.Add("environmentActive", botControl.environmentActive);
		otherDictionary.Add("environmentPositions", botControl.activeBackgroundPositions);
		otherDictionary.Add("environmentRotations", botControl.activeBackgroundRotations);
		otherDictionary.Add("skyIndex", botControl.activeSky);
		otherDictionary.Add("backgroundIndex", botControl.activeBackground);
		otherDictionary.Add("foregroundIndex", botControl.activeForeground);
		otherData[index] = otherDictionary;
		
		//Blueprints and creations must be saved with their modelIDs
		FileControl.SaveStructure(index, partList, botControl.modelID, botControl.blueprintID, otherDictionary);
		// Compares the new save with the snapshot at the current history position by their JSON
		// text.
		string priorSave = Json.Serialize(structureDataHistory[index][historyPosition[index]]);
		string currentSave = Json.Serialize(partList);
		if(priorSave == currentSave) // This tests whether it's an undo-redo type of thing or not-undo-redo
		{
			//Now destroy all the saves after this index
			while(structureDataHistory[index].Count > historyPosition[index]+1)
			{
				// Equal text means nothing changed since the current snapshot (for example, right
				// after an undo), so no entry is added and every later snapshot is dropped. With
				// history [A,B,C] at position 1, saving text equal to B leaves [A,B].
				structureDataHistory[index].RemoveAt(structureDataHistory[index].Count-1);
			}
		}
		else // This is whether a save is not undo-redo
		{
			//increment history
			historyPosition[index] = historyPosition[index]+1;
			//There shouldn't be any saves after this position anyway
			while(structureDataHistory[index].Count > historyPosition[index])
			{
				// A different save moves the position forward and drops everything from there on
				// before appending: [A,B,C] at position 1 plus a new save D becomes [A,B,D] at
				// position 2.
				structureDataHistory[index].RemoveAt(structureDataHistory[index].Count-1);
			}
			// The same list object is stored in both structureData and the history.
			structureDataHistory[index].Add(partList);
		}

		
	}

	/// <summary>
	/// Serializes one part into the dictionary format LoadFromStructureData reads; makeBlueprint
	/// forces "isBlueprint" to 1 whatever the part's own flag.
	/// </summary>
	public static Dictionary<string, object> GetPartDictionary(PartControl part, bool makeBlueprint)
	{
		Dictionary<string, object> newPart = new Dictionary<string, object>();
		// Drops the last seven characters of the instance name, the "(Clone)" suffix Unity adds on
		// Instantiate, so the name can be passed back to PartSupplier.GetPart.
		newPart.Add("partName", part.gameObject.name.Substring(0,part.gameObject.name.Length-7));
		newPart.Add("isBlueprint", part.blueprint || makeBlueprint ? 1 : 0);
		newPart.Add("order", part.order);
		newPart.Add("positionX", part.transform.localPosition.x);
		newPart.Add("positionY", part.transform.localPosition.y);
		newPart.Add("positionZ", part.transform.localPosition.z);
		newPart.Add("rotationX", part.transform.localRotation.x);
		newPart.Add("rotationY", part.transform.localRotation.y);
		newPart.Add("rotationZ", part.transform.localRotation.z);
		newPart.Add("rotationW", part.transform.localRotation.w);
		// Connection lists are indices of neighbouring parts, used by ConnectPart on load.
		newPart.Add("jointConnectedParts", part.FindJointConnectedPartIndicies());
		newPart.Add("socketConnectedParts", part.FindSocketConnectedPartIndicies());
		
		newPart.Add("paintMaterial", string.Empty);
		if(part.mesh && part.mesh.sharedMaterial)
		{
			// Keeps only the text before the first space of the material name, so a name like
			// "A_B_C (Instance)" is saved as "A_B_C".
			string paintMaterial = part.mesh.sharedMaterial.name;
			string[] materialNameResources = paintMaterial.Split(' ');
			paintMaterial = materialNameResources[0].Trim();
			newPart["paintMaterial"] = paintMaterial;
		}
		
		// An empty dictionary is saved when the part has no enabled displacer.
		newPart.Add("displacerData", new Dictionary<string, object>());
		if(part.displacer && part.displacer.enabled)
		{
			newPart["displacerData"] = part.displacer.GetJSON();
		}
		return newPart;
	}
	public static Dictionary<string, object> GetPartDictionary(PartControl part)
	{
		return GetPartDictionary(part, false);
	}
	
	/// <summary>
	/// Clearing hasLoaded makes the next public getter reload from FileControl.
	/// </summary>
	public static void CleanSave()
	{
		FileControl.CleanSave();
		hasLoaded = false;
	}
	
	/// <summary>
	/// Removes the entry at the same index from every parallel list, removes its ID from modelIDs
	/// by value, then deletes it from storage.
	/// </summary>
	public static void DeleteStructure(int modelID)
	{
		int index = GetCreationIndex(modelID);
		structureData.RemoveAt(index);
		metaData.RemoveAt(index);
		otherData.RemoveAt(index);
		names.RemoveAt(index);
		structureDataHistory.RemoveAt(index);
		historyPosition.RemoveAt(index);
		modelIDs.Remove(modelID);
		FileControl.DeleteStructure(index);
	}
	
	
	// Undo
	public static bool CanUndo(int modelID)
	{
		// Undo is possible while the position is above the first snapshot.
		return (historyPosition[GetCreationIndex(modelID)]) > 0;
	}
	
	public static bool Undo(int modelID)
	{
		if(!CanUndo(modelID))
		{
			return false;
		}
		
		int index = GetCreationIndex(modelID);
		// Steps back one snapshot, makes it the live part list and writes it to storage with the
		// entry's current metadata and other data; the history itself is kept so Redo can step
		// forward again.
		historyPosition[index] = historyPosition[index]-1;
		structureData[index] = structureDataHistory[index][historyPosition[index]];
		int makeFromBlueprintID;
		if(metaData[index].ContainsKey("madeFromBlueprintID"))
		{
			makeFromBlueprintID = RuntimeServices.UnboxInt32(metaData[index]["madeFromBlueprintID"]);
		}
		else
		{
			makeFromBlueprintID = -1;
		}
		FileControl.SaveStructure(index, structureData[index], modelID, makeFromBlueprintID, otherData[index]);
		return true;
	}
	
	public static bool CanRedo(int modelID)
	{
		int index = GetCreationIndex(modelID);
		// Redo is possible while the position is below the last snapshot; a new, different save
		// truncates the later snapshots and ends redo.
		return (historyPosition[index]) < structureDataHistory[index].Count-1;
	}
	
	public static bool Redo(int modelID)
	{
		if(!CanRedo(modelID))
		{
			return false;
		}
		
		int index = GetCreationIndex(modelID);
		// Same as Undo but one step forward.
		historyPosition[index] = historyPosition[index]+1;
		structureData[index] = structureDataHistory[index][historyPosition[index]];
		int makeFromBlueprintID;
		if(metaData[index].ContainsKey("madeFromBlueprintID"))
		{
			makeFromBlueprintID = RuntimeServices.UnboxInt32(metaData[index]["madeFromBlueprintID"]);
		}
		else
		{
			makeFromBlueprintID = -1;
		}
		FileControl.SaveStructure(index, structureData[index], modelID, makeFromBlueprintID, otherData[index]);
		return true;
	}
	
	
	
	public static void ClearHistory(int modelID)
	{
		Debug.Log("ClearHistory");
		int index = GetCreationIndex(modelID);
		// Resets history to the current part list alone at position 0, so neither undo nor redo is
		// possible afterwards.
		structureDataHistory[index] = new List<List<Dictionary<string, object>>>();
		structureDataHistory[index].Add(structureData[index]);
		historyPosition[index] = 0;
	}	
}
