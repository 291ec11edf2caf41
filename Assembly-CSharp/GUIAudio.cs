/*
 * Looks up and plays named sounds kept in parallel arrays, where clipNames[i], clips[i] and
 * volumes[i] describe one sound.
 */
using UnityEngine;

[System.Serializable]
public class GUIAudio : MonoBehaviour{
	public string[] clipNames;
	public AudioClip[] clips;
	public float[] volumes;
	
	/// <summary>
	/// The first matching name wins, and an unknown name plays nothing; PlayOneShot lets sounds
	/// overlap.
	/// </summary>
	public virtual  void Play ( string clip  ){
		var ix= 0 ;
		while ( ix < clipNames.Length ){
			if ( clip == clipNames[ ix ]){
				GetComponent< AudioSource >().PlayOneShot( clips[ ix ],volumes[ ix ]);
				break;
			}
			ix++;
		}
	}
	
	public virtual  AudioClip GetClip ( string clip  ){
		var ix= 0 ;
		while ( ix < clipNames.Length ){
			if ( clip == clipNames[ ix ]){
				return clips[ ix ];
			}
			ix++;
		}
		return null ;
	}
	
	public virtual  float GetVolume ( string clip  ){
		var ix= 0 ;
		while ( ix < clipNames.Length ){
			if ( clip == clipNames[ ix ]){
				return volumes[ ix ];
			}
			ix++;
		}
		return 0 ;
	}
}
