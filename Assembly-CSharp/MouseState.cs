/*
 * Serializable enumeration of mouse interaction states, with Rest as zero.
 */
using System;

[Serializable]
public enum MouseState
{
	Rest = 0,
	Up = 1,
	Move = 2,
	Down = 3,
	Ended = 4
}
