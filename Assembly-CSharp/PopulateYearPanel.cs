/*
 * Fills this object with numEntries copies of the button, labeled with the current year and the
 * years before it, newest first; numEntries 3 gives the current year and the two before it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class PopulateYearPanel : MonoBehaviour {

    public int numEntries;

    public GameObject button;

    // Use this for initialization
    public virtual void Start () {

        int currentYear = DateTime.Now.Year;

        for(int i = 0; i < numEntries; i++)
        {

            GameObject newButton = Instantiate(button) as GameObject;
            newButton.GetComponentInChildren<Text>().text = (currentYear - i).ToString();

            newButton.transform.SetParent(transform);

        }
	}
	
	// Update is called once per frame
	public virtual void Update () {
	
	}
}
