// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using System;
using System.Reflection;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Reads and writes a property or field by name, on an object or, when the target is a Type,
    /// the static member of that type. Public and non-public members both count.
    /// </summary>
    internal sealed class MemberAccessor
    {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        readonly object _instance;
        readonly PropertyInfo _property;
        readonly FieldInfo _field;

        public MemberAccessor(object target, string memberName)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            Type type = target as Type;
            BindingFlags flags = Flags;
            if (type != null)
            {
                flags |= BindingFlags.Static;
            }
            else
            {
                type = target.GetType();
                flags |= BindingFlags.Instance;
                _instance = target;
            }

            for (Type t = type; t != null && _property == null && _field == null; t = t.BaseType)
            {
                _property = t.GetProperty(memberName, flags | BindingFlags.DeclaredOnly);
                if (_property == null)
                    _field = t.GetField(memberName, flags | BindingFlags.DeclaredOnly);
            }

            if (_property == null && _field == null)
                throw new ArgumentException("No property or field '" + memberName + "' on " + type.FullName);
        }

        public object Get()
        {
            return _property != null ? _property.GetValue(_instance) : _field.GetValue(_instance);
        }

        public void Set(object value)
        {
            if (_property != null)
                _property.SetValue(_instance, value);
            else
                _field.SetValue(_instance, value);
        }
    }
}
