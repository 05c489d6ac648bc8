// Stand-in for the Unity engine (UnityEngine.Serialization.FormerlySerializedAsAttribute): not Unity's code. Read by the editor in Unity;
// kept here for the declarations that carry it.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        private readonly string m_oldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            m_oldName = oldName;
        }

        public string oldName
        {
            get { return m_oldName; }
        }
    }
}
