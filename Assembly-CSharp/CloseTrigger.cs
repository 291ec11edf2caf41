/*
 * Close fires the "Close" trigger on the Animator attached to this GameObject.
 */
using System;
using System.Runtime.CompilerServices;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class CloseTrigger : MonoBehaviour
{
	public virtual void Close()
	{
		GetComponent<Animator>().SetTrigger("Close");
	}

	public virtual void Main()
	{
	}
}
