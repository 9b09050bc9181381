/*
 * One bit for each sprite side, with named combinations. Tab values set three sides and leave out
 * one, for example TabTop as Top, Right and Left without Bottom. Edges is another name for All.
 */
using System;
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Components
{
    [Flags]
	public enum BorderedSpriteSides
	{
		None    = 0, // 0000
		Top     = 1, // 0001
		Right   = 2, // 0010
		Bottom  = 4, // 0100
		Left    = 8, // 1000
		Horizontal = 10, // 1010
		Vertical   = 5,  // 0101
		TabTop     = 11, // 1011
		TabRight   = 7,  // 0111
		TabBottom  = 14, // 1110
		TabLeft    = 13, // 1101
		TopRight   = 3,  // 0011
		BottomRight = 6, // 0110
		BottomLeft  = 12,// 1100
		TopLeft     = 9, // 1001
		All         = 15, // 1111
		Edges       = All
	}
}
