/*
 * Declares the enumerations used for licensing: edition types, application identifiers and window
 * modes.
 */
using System;
using System.Security.Cryptography;

namespace Licensing
{
	public enum EditionType
	{
		Device = 0x00,
		Personal = 0x01
	}

	public enum GalroTixApplications
	{
		Core = 0x00,
		Sketch = 0x01,
		Write = 0x02,
		Capture = 0x03,
		Brainstorm = 0x04,
		Remote = 0x05,
		Any = 0x06
	}

	/// <summary>
	/// Each value is a single bit, so modes combine; for example, Desktop | Wall is 0x03.
	/// </summary>
	[Flags]
	public enum WindowModes : byte
	{
		Desktop = 0x01,
		Wall = 0x02,
		Display = 0x04
	}
}
