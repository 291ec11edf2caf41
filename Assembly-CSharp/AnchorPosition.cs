/*
 * Serializable enumeration of four corner anchor positions, with None as the zero default.
 */
using System;

[Serializable]
public enum AnchorPosition
{
	None = 0,
	TopLeft = 1,
	TopRight = 2,
	BotRight = 3,
	BotLeft = 4
}
