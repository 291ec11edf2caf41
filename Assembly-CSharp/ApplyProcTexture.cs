/*
 * Builds a 256x256 texture, a two-submesh mesh and an animation clip on this GameObject at start,
 * then plays the clip. Each of the ProceduralTexGen, ProceduralGeoGen and ProceduralAnimGen
 * sequences runs Initialize, then its builder calls, then Finalize. The texture feeds the material
 * that fills every submesh slot.
 */
using System;
using System.Runtime.CompilerServices;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class ApplyProcTexture : MonoBehaviour
{
	public virtual void Start()
	{
		int width = 256;
		int height = 256;
		Texture2D texture2D = ProceduralTexGen.Initialize(width, height);
		ProceduralTexGen.LinearGradient(texture2D, ProceduralTexGen.PassRGBA);
		ProceduralTexGen.Finalize(texture2D);
		int submeshCount = 2;
		Material material = new Material(Shader.Find("Selvotra/TransparentDiffuseNOCULLING"));
		Color color = new Color(0.2f, 0.3f, 0.4f, 1f);
		material.SetTexture("_MainTex", texture2D);
		material.SetColor("_Color", color);
		// There is one slot per submesh, and every slot holds the same Material instance, so
		// changing it changes both.
		Material[] array = new Material[submeshCount];
		int i;
		for (i = 0; i < submeshCount; i++)
		{
			array[i] = material;
		}
		Mesh mesh = ProceduralGeoGen.Initialize(gameObject, submeshCount, array);
		ProceduralGeoGen.CreateCircleGeometry(mesh, Vector3.zero, 100, 1.85f, 2.05f);
		ProceduralGeoGen.CreateCircleGeometry(mesh, new Vector3(0f, 2f, 0f), 100, 1.2f);
		ProceduralGeoGen.Finalize(gameObject, mesh);
		Animation animation = ProceduralAnimGen.Initialize(gameObject);
		AnimationClip animationClip = new AnimationClip();
		ProceduralAnimGen.RotateX(animationClip, 1f, 0, 180f, AnimationCurve.EaseInOut);
		ProceduralAnimGen.Scale(animationClip, 1f, Vector3.one, Vector3.one * 2, AnimationCurve.Linear);
		// Play below looks up the clip by this name, so the two strings must match.
		ProceduralAnimGen.AddClip(animation, "RotateAndScale", animationClip);
		ProceduralAnimGen.Finalize(animationClip);
		animation.Play("RotateAndScale");
	}

	public virtual void EndOfProcAnimation(string parameter)
	{
		print(RuntimeServices.op_Addition("Done :", parameter));
	}

	public virtual void Main()
	{
	}
}
