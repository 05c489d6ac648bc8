using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using QuateVia.encryption;
using QuateVia.compression;



/// <summary>
/// Keeps data of file versions after checking against match list.
/// </summary>
class ResourceData
{
	public Dictionary<string, List<ResourceVersion>> soundFileNames;
	public Dictionary<string, List<ResourceVersion>> imageFileNames;
}

namespace QuateVia
{
	public static class ResourceListHelper
	{
		/// <summary>
		/// Converts backslashes to slashes, collapses repeated slashes and removes a trailing slash.
		/// </summary>
		public static string NormalizeDirectory(string directory)
		{
			if (directory.Contains("\\"))
			{
				directory = directory.Replace('\\', '/');
			}
			// This loops because one pass turns "///" into "//". For example, "a\\\\b/" becomes
			// "a//b/", then "a/b". "/" becomes an empty string.
			while (directory.Contains("//"))
			{
				directory = directory.Replace("//", "/");
			}
			if (directory.EndsWith("/"))
			{
				directory = directory.Substring(0, directory.Length - 1);
			}
			return directory;
		}
	}
}
