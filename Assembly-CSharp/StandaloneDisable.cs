using System.Collections; // needed for emumeration 
using System.Collections.Generic; // needed for emumeration 
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class StandaloneDisable : MonoBehaviour {
	public StandaloneInputModule standaloneInput;
	
	
	
}
