/*
 * Enumerates build platforms by OS and architecture; the obsolete OSX variants keep fixed values
 * 10 to 12, and plain OSX is 13.
 */
using System;

namespace QuateVia
{
	public enum GamePlatform {
		UNKNOWN,
		Windows_x86,
		Windows_x64,
		Android_Mono,
		Android_IL2CPP,
		iOS_Mono,
		iOS_IL2CPP,
		Linux_x86,
		Linux_x64,
		Linux_Universal,
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_x86 = 10,
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_x86_x64 = 11,
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_Universal = 12,
		OSX = 13
	}
}
