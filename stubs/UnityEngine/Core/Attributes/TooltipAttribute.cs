// Stand-in for the Unity engine (UnityEngine.TooltipAttribute): not Unity's code. Read by the editor in Unity;
// kept here for the declarations that carry it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
