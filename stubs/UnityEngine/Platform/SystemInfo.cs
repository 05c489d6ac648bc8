// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>The machine as .NET sees it; the graphics device is the stand-in's null device.</summary>
    public sealed class SystemInfo
    {
        private static string uniqueIdentifier;

        /// <summary>A stable id: a hash of the machine and user names, 40 hex digits.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueIdentifier == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    uniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return uniqueIdentifier;
            }
        }

        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription + " " + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"); }
        }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        /// <summary>Graphics memory in megabytes.</summary>
        public static int graphicsMemorySize
        {
            // Always 0 in this stub, whereas Unity reports the graphics card's memory.
            get { return 0; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            // Every format counts as supported here, unlike Unity, which returns false for formats
            // the graphics device cannot render into.
            return true;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3,
    }
}
