/*
 * An empty component; its Start and Update do nothing.
 */
using UnityEngine;

public class StatusBarProgre : MonoBehaviour
{

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
