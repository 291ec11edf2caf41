/*
 * Serializable enumeration of six axis directions, with None as the zero default.
 */
using System;

[Serializable]
public enum Axis
{
	None = 0,
	Up = 1,
	Down = 2,
	Left = 3,
	Right = 4,
	Forward = 5,
	Back = 6
}
