/*
 * Serializable enumeration of five socket kinds, with Open as zero.
 */
using System;

[Serializable]
public enum SocketType
{
	Open = 0,
	Closed = 1,
	TopOpen = 2,
	BotOpen = 3,
	Slot = 4
}
