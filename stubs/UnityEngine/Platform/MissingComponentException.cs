// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    public class MissingComponentException : SystemException
    {
        public MissingComponentException()
        {
        }

        public MissingComponentException(string message)
            : base(message)
        {
        }

        public MissingComponentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
