/*
 * Holds the bundle version as a fixed, read-only string.
 */
using System;
using Prime31;

using UnityEngine;

public static class CurrentBundleVersion {
    public static readonly string Version = "1.5";
}
