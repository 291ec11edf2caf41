/*
 * Serializable holder of one dictionary mapping string keys to arbitrary objects.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BluePrint {
	public Dictionary<string, object> structure;
}
