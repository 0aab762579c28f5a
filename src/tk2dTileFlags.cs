/*
 * Bit flags in bits 24 to 26 that mark tile flips and a 90-degree rotation.
 */
using System;

[System.Flags]
public enum tk2dTileFlags {
	None 	= 0,
	FlipX 	= 1 << 24,
	FlipY 	= 1 << 25,
	Rot90 	= 1 << 26
}
