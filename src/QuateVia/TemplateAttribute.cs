using System;

namespace QuateVia
{
    /// <summary>
    /// Software patterns template attribute, c.f. http://en.wikipedia.org/wiki/Template_method_pattern
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field)]
    sealed class TemplateAttribute : Attribute
    {
        /// <summary>
        /// Only fields can carry this attribute; type is kept as ValueType.
        /// </summary>
        public TemplateAttribute(Type type)
        {
            ValueType = type;
        }

        public Type ValueType { get; set; }
    }
}
