/*
 * Keeps saved structures in four parallel lists, where entry i of each holds one structure's file
 * name, parts, Meta and Other. A JSON state file in persistentDataPath records the structure names
 * and the last one used. ReadStructures rebuilds all four lists from that file, seeding it from
 * Resources/SaveData when it is missing. Names starting with "cr" are user files on disk, and
 * other names are bundled blueprints. Creating, saving and deleting change the lists at one index
 * and then rewrite the state file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;

public static class FileControl{
	/// <summary>
	/// Name of the state file, used both under persistentDataPath and as a bundled asset under
	/// Resources/SaveData.
	/// </summary>
	private const string STATE_FILE = "localstate";
	/// <summary>
	/// Parallel to structureData, metaData and otherData; every insert or removal must touch all
	/// four at the same index.
	/// </summary>
	private static List<string> structureFiles = new List<string>();
	private static List<List<Dictionary<string,object>>> structureData = new List<List<Dictionary<string, object>>>();
	private static List<Dictionary<string,object>> metaData = new List<Dictionary<string, object>>();
	private static List<Dictionary<string,object>> otherData = new List<Dictionary<string, object>>();
	/// <summary>
	/// Index of the last structure used; ReadStructures clamps it to Count - 1, which is -1 when no
	/// structures load.
	/// </summary>
	public static long lastStructure;
	public static bool cleanSaveFile = false;
	private static bool hasBeenRead = false;
	private static Dictionary<string, object> stateData;

	/// <summary>
	/// Deleting index 0 repeatedly works because each removal shifts the rest down; the bundled
	/// files are then copied back and reread.
	/// </summary>
	public static void CleanSave(){
		while (structureFiles.Count > 0)
		{
			DeleteStructure(0);
		}
		LoadStateResource();
		ReadStructures();
	}

	public static string GetSerializedStateData(){
		return Json.Serialize(stateData);
	}

	public static string[] GetSerializedStructureData(){
		string[] serializedStructures = new string[structureData.Count];

		for(int i = 0; i < structureData.Count; i++){
			Dictionary<string, object> structure = new Dictionary<string, object>();
			structure.Add("Structure", structureData[i]);
			serializedStructures[i] = Json.Serialize(structure);
		}
		return serializedStructures;
	}

	public static string[] GetFileNames(){
		string[] names = new string[structureFiles.Count];
		for (int i = 0; i < structureFiles.Count; i++){
			names[i] = structureFiles[i];
		}
		return names;
	}

	public static List<string> GetFileNameList(bool read){
		if (read){
			ReadStructures();
		}
		return structureFiles;
	}
	
	public static List<List<Dictionary<string, object>>> GetStructureData(bool read){
		if (read){
			ReadStructures();
		}
		return structureData;
	}
	
	public static List<Dictionary<string, object>> GetMetaData(bool read){
		if (read){
			ReadStructures();
		}
		return metaData;
	}

	public static List<Dictionary<string, object>> GetOtherData(bool read){
		if (read){
			ReadStructures();
		}
		return otherData;
	}
	
	public static void ReadStructures(){
		StreamReader sr = null;

		if (!hasBeenRead && cleanSaveFile){
			LoadStateResource();
			sr = File.OpenText(Application.persistentDataPath + "/" + STATE_FILE);
			hasBeenRead = true;
		}else{
			try{
				sr = File.OpenText(Application.persistentDataPath + "/" + STATE_FILE);
			}catch(Exception e){Debug.Log("No state file found, making new one."); LoadStateResource(); sr = File.OpenText(Application.persistentDataPath + "/" + STATE_FILE);}
		}

		string fileContents = sr.ReadToEnd();
		sr.Close();

		// The parser returns integers as long, which the unboxing cast of LastStructure below
		// relies on.
		Dictionary<string, object> data = Json.Deserialize(fileContents) as Dictionary<string, object>;
		stateData = data;
		structureFiles = new List<string>();
		List<object> tmpNames = data["Structures"] as List<object>;
		for(int i = 0; i < tmpNames.Count; i++){
			string fileName = (string)tmpNames[i];
			// Only user names are kept from the state file; blueprint names, which SaveStateFile
			// also writes, are re-added from the resources below instead.
			if (fileName.Substring(0,2) == "cr"){
				structureFiles.Add(fileName);
			}
		}
		TextAsset[] newAssets = Resources.LoadAll<TextAsset>("SaveData");
		foreach(TextAsset asset in newAssets){
			// Bundled blueprints go after the user files; the state asset itself and any bundled
			// "cr" file are left out.
			if (asset != null && asset.name.Substring(0,2) != "cr" && asset.name != STATE_FILE){
				structureFiles.Add(asset.name);
			}
		}
		structureData = new List<List<Dictionary<string, object>>>();
		metaData = new List<Dictionary<string, object>>();
		otherData = new List<Dictionary<string, object>>();
		for(int i = 0; i < structureFiles.Count; i++){

			List<Dictionary<string,object>> tmpReadData = null;
			tmpReadData = ReadStructureData(structureFiles[i]);
			// An unreadable file is dropped from the list and the state, and i-- makes the entry
			// that shifted into slot i get read next.
			if (tmpReadData == null){
				structureFiles.RemoveAt(i);
				SaveStateFile();
				i--;
			}else{
				// Meta and Other sit at the end, so they are peeled off in reverse: a file with
				// three parts yields five entries, with Other in slot 4 and Meta in slot 3.
				otherData.Add (tmpReadData[tmpReadData.Count - 1]);
				tmpReadData.RemoveAt (tmpReadData.Count - 1);
				metaData.Add(tmpReadData[tmpReadData.Count - 1]);
				tmpReadData.RemoveAt (tmpReadData.Count - 1);
				structureData.Add (tmpReadData);
			}
		}

		lastStructure = (long)data["LastStructure"];
		if (lastStructure >= structureFiles.Count){
			lastStructure = structureFiles.Count - 1;
		}
		SaveStateFile();
	}

	/// <summary>
	/// Returns the parts followed by Meta and then Other, or null only when a user file cannot be
	/// opened; blueprints are always read from Resources/SaveData.
	/// </summary>
	public static List<Dictionary<string, object>> ReadStructureData(string filename){
		string fileContents = null;
		string path = Application.persistentDataPath + "/" + filename;
		if (filename.Substring(0, 2) != "cr" && filename != STATE_FILE){
			TextAsset asset = Resources.Load<TextAsset>("SaveData/"+filename);
			fileContents = asset.text;
		}else{

			StreamReader sr = null;
			try{
				sr = File.OpenText(path);
			}catch(Exception e){Debug.Log("No structure file found named " + filename); return null;}
			fileContents = sr.ReadToEnd();
			sr.Close();
		}
		Dictionary<string, object> data = Json.Deserialize(fileContents) as Dictionary<string, object>;
		List<Dictionary<string, object>> readData = new List<Dictionary<string, object>>();
		List<object> tmpStructure = data["Structure"] as List<object>;
		for(int j = 0; j < tmpStructure.Count; j++){
			readData.Add(tmpStructure[j] as Dictionary<string, object>);
		}

		// The "Meta" key is required, as the indexer throws when it is absent, while a missing
		// "Other" becomes an empty dictionary.
		Dictionary<string, object> dict = data["Meta"] as Dictionary<string, object>;
		readData.Add(dict);

		Dictionary<string, object> otherTmp = null;
		if (data.ContainsKey("Other")){
			otherTmp = data["Other"] as Dictionary<string, object>;
		}else{
			otherTmp = new Dictionary<string, object>();
		}

		readData.Add(otherTmp);

		return readData;
	}

	public static void NewStateFile(){
		
		NewCreation(0);
		lastStructure = 0;
		SaveStateFile();
	}

	/// <summary>
	/// Overwrites the state file and every structure file it names with the bundled copies; the
	/// structure lists are left for ReadStructures to rebuild.
	/// </summary>
	public static void LoadStateResource(){
		TextAsset s = Resources.Load<TextAsset>("SaveData/"+STATE_FILE);
		string path = Application.persistentDataPath + "/" + STATE_FILE;
		StreamWriter sw = File.CreateText(path);
		sw.Write(s.text);
		sw.Close();
		stateData = Json.Deserialize(s.text) as Dictionary<string, object>;

		List<object> tmpNames = stateData["Structures"] as List<object>;

		for(int i = 0; i < tmpNames.Count; i++){
			string fileName = (string)tmpNames[i];
			TextAsset structureResource = Resources.Load<TextAsset>("SaveData/"+fileName);
			string structurePath = Application.persistentDataPath + "/" + fileName;
			sw = File.CreateText(structurePath);
			sw.Write(structureResource.text);
			sw.Close();
		}
	}

	/// <summary>
	/// Writes the whole current list, blueprint names included, together with lastStructure, and
	/// replaces stateData with it.
	/// </summary>
	public static void SaveStateFile(){
		Dictionary<string, object> state = new Dictionary<string, object>();
		state.Add("Structures", structureFiles);
		state.Add("LastStructure", lastStructure);

		stateData = state;

		string path = Path.Combine(Application.persistentDataPath, STATE_FILE);
		string str = Json.Serialize(state);
		StreamWriter sw = File.CreateText(path);
		sw.Write(str);
		sw.Close();
	}

	/// <summary>
	/// An index of -1 appends; the slot goes into all four lists first because SaveStructure
	/// assigns by index, and the file is named "cr" plus the local time to the second.
	/// </summary>
	public static void NewCreation(int id, int index){
		if (index == -1){
			index = structureData.Count;
		}
		string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
		structureData.Insert(index, new List<Dictionary<string, object>>());
		structureFiles.Insert(index, "cr" + timeStamp);
		Dictionary<string, object> tmpDict = new Dictionary<string, object>();
		tmpDict.Add("modelID", id);
		metaData.Insert (index, tmpDict);
		otherData.Insert(index, new Dictionary<string, object>());
		SaveStructure(index, structureData[index], id);
	}

	public static void NewCreation(int id){
		NewCreation(id, -1);
	}

	/// <summary>
	/// The index must already exist in every list; names without the "cr" prefix store the id as
	/// blueprintID, others as modelID.
	/// </summary>
	public static void SaveStructure(int index, List<Dictionary<string, object>> structure, int id, int blueprintID, Dictionary<string, object> otherData){
		structureData[index] = structure;
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("Structure", structure);
		Dictionary<string, object> meta = new Dictionary<string, object>();
		if(StructureIsBlueprint(index)){
			meta.Add("blueprintID", id);
		}
		else{
			meta.Add("modelID", id);
		}
		meta.Add("madeFromBlueprintID", blueprintID);
		data.Add("Meta", meta);

		// With null, the file gets no "Other" key, so a later ReadStructures gives this structure
		// an empty Other.
		if (otherData != null){
			data.Add ("Other", otherData);
			FileControl.otherData[index] = otherData;
		}

		metaData[index] = meta;
		string str = Json.Serialize(data);
		string path = Path.Combine(Application.persistentDataPath, structureFiles[index]);
		StreamWriter sw = File.CreateText(path);
		sw.Write(str);
		sw.Close();

		SaveStateFile();
	}

	public static void SaveStructure(int index, List<Dictionary<string, object>> structure, int id, int blueprintID){
		SaveStructure(index, structure, id, blueprintID, null);
	}

	public static void SaveStructure(int index, List<Dictionary<string, object>> structure, int id){
		SaveStructure(index, structure, id, -1, null);
	}

	public static void DeleteStructure(int index){
		string path = Path.Combine(Application.persistentDataPath, structureFiles[index]);
		File.Delete(path);
		structureFiles.RemoveAt(index);
		structureData.RemoveAt(index);
		metaData.RemoveAt(index);
		otherData.RemoveAt(index);
		SaveStateFile();
	}

	public static bool StructureIsBlueprint(int index){
		return structureFiles[index].Substring(0,2) != "cr";
	}

	/// <summary>
	/// Returns the first structure whose meta has a matching modelID, or -1; Convert.ToInt64
	/// accepts both stored int and parsed long values.
	/// </summary>
	public static int GetIndex(int id){
		for (int i = 0; i < metaData.Count; i++){
			if (metaData[i].ContainsKey("modelID") && Convert.ToInt64(metaData[i]["modelID"]) == id){
				return i;
			}
		}
		return -1;
	}
}
