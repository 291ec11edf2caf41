/*
 * Serializable enumeration of six input phases, with Began as zero.
 */
using System;

[Serializable]
public enum Phase
{
	Began = 0,
	Moved = 1,
	Stationary = 2,
	Ended = 3,
	Waiting = 4,
	Canceled = 5
}
