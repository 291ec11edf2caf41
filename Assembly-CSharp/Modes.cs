/*
 * Serializable enumeration of application modes, with EDITOR as zero.
 */
using System;

[Serializable]
public enum Modes
{
	EDITOR = 0,
	SELECTOR = 1,
	PREDETAIL = 2,
	DETAIL = 3,
	CONSTRUCTION = 4,
	REALIZER = 5,
	STARTUP = 6
}
