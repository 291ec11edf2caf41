/*
 * Logs each UV coordinate of this object's MeshFilter mesh that falls outside the [0,1) range,
 * then logs "Done!".
 */
using System;
using System.Runtime.CompilerServices;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class CheckUVs : MonoBehaviour
{
	public virtual void Start()
	{
		MeshFilter component = (MeshFilter)GetComponent(typeof(MeshFilter));
		Vector2[] uv = component.mesh.uv;
		int i = 0;
		while (i < Extensions.get_length(uv))
		{
			// Negative coordinates are logged with their index, and values at or above 1 without
			// it. A UV such as (-0.1, 1.2) is logged twice.
			if (uv[i].x < 0 || uv[i].y < 0)
				Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Negative UV at ", (object)i), ": "), (object)uv[i]));
			if (uv[i].x >= 1 || uv[i].y >= 1)
				Debug.Log(RuntimeServices.op_Addition(string.Empty, (object)uv[i]));
			i++;
		}
		Debug.Log("Done!");
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}
