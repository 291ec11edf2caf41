/*
 * Builds random codes from a 32-symbol table that leaves out I, O, 0 and 1.
 */
using UnityEngine;
using System;

public static class CodeGenerator
{
	public static string[] chars = new string[]{"A","B","C","D","E","F","G","H","J","K","L","M","N","P","Q","R","S","T","U","V","W","Y","X","Z","2","3","4","5","6","7","8","9"};

	public static string GetCode(int length){
		
		string tmpString = string.Empty;
		
		for(int i = 0; i < length; i++) {
			// Random.value can return exactly 1, so the index is clamped to 31.
			tmpString += chars[Mathf.Min((int)(UnityEngine.Random.value * chars.Length), chars.Length - 1)];
		}
		
		return tmpString;
	}
}
