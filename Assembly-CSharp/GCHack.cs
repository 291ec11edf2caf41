using System;
using UnityEngine;

/// <summary>
/// Throttles garbage collection to a limited number of collections per interval.
/// </summary>
public class GCHack : MonoBehaviour
{
    /// <summary>
    /// State is static, so every GCHack component shares one budget. Each instance's Update can
    /// collect, though.
    /// </summary>
    static float timeLastCollect;
	static float numCallsLeft;
	
    public void Start() {
    }

    static float minInterval = 0.1f;
    /// <summary>
    /// Free() queues two collections, SmallFree() one and BigFree() four.
    /// </summary>
    static float numCalls = 2;

    public static void SmallFree() {
        numCallsLeft += numCalls / 2; 
    }

	public static void Free() {
		numCallsLeft += numCalls;
	}
	
    public static void BigFree() {
	    numCallsLeft += numCalls * 2; 
    }

    //to free 5 assets, call FreeTimes( 5 );
    public static void FreeTimes(float times) {
	    numCallsLeft += times*numCalls;
    }

    public static void SetRate(float perSec) {
        // With an infinite interval, queued collections never run; they stay pending until SetRate
        // is called with a finite rate.
        if (perSec == 0.0f) minInterval = float.PositiveInfinity; //stop GC cleaning
        else
            minInterval = 1.0f / perSec;
    }

    public void Update()
    {
        float t = Time.time;
        // At most one collection runs per Update. A fractional budget such as 0.5 still triggers
        // one collection and leaves -0.5.
        if (numCallsLeft > 0.0f && t - timeLastCollect > minInterval) {
            GC.Collect();
            timeLastCollect = t;
            numCallsLeft--;
        }
    }
}
