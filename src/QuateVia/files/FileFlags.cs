using System;

namespace QuateVia.files
{
	/// <summary>
	/// Flags used in file operations to indicate e.g. if the file should be encrypted or compressed.
	/// </summary>
	[Flags]
	public enum FileFlags : byte
	{
		/// <summary>
		/// No flags.
		/// </summary>
		None			= 0,

		/// <summary>
		/// Indicates that the file is (or should be) compressed.
		/// </summary>
		Compression		= 1 << 0,

		/// <summary>
		/// Indicates that the file is (or should be) encrypted.
		/// </summary>
		Encryption		= 1 << 1,

		/// <summary>
		/// Combination of Compression and Encryption flags.
		/// </summary>
		CompressionAndEncryption = Compression | Encryption
	}
}
