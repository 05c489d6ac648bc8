/*
 * Defines an IOException for a full disk that carries a caller-set handled flag, and a bit-test
 * helper for FileFlags.
 */
using System;
using System.IO;

namespace QuateVia.files
{
    public class DiskFullException : IOException
    {
        public bool handled;

        public DiskFullException(bool handled)
        {
            this.handled = handled;
        }

        public DiskFullException(String message, bool handled)
            : base(message)
        {
            this.handled = handled;
        }

        public DiskFullException(String message, Exception inner, bool handled)
            : base(message, inner)
        {
            this.handled = handled;
        }
    }

    public static class FileFlagsExtensions
    {
        /// <summary>
        /// True only when every bit of value is set in flag: with flag A|B, value A gives true,
        /// value A|C gives false, and a zero value always gives true.
        /// </summary>
        public static bool CheckFileFlag(this FileFlags flag, FileFlags value)
        {
            return (flag & value) == value;
        }
    }
}
