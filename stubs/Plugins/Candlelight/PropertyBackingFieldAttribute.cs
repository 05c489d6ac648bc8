// Stand-in for the Candlelight property backing field plug-in: not its code. An attribute only:
// it names the property that a serialized field backs (and optionally a drawer attribute for the
// inspector); nothing reads it at run time.
using System;

namespace Candlelight
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class PropertyBackingFieldAttribute : Attribute
    {
        public PropertyBackingFieldAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public PropertyBackingFieldAttribute(string propertyName, Type propertyAttributeType, params object[] propertyAttributeArgs)
        {
            PropertyName = propertyName;
            PropertyAttributeType = propertyAttributeType;
            PropertyAttributeArgs = propertyAttributeArgs;
        }

        public string PropertyName { get; private set; }

        public Type PropertyAttributeType { get; private set; }

        public object[] PropertyAttributeArgs { get; private set; }
    }
}
