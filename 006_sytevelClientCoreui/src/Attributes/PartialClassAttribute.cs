using System;

namespace sytevel.Common.Attributes
{
    /// <summary>
    /// Marks a class whose code is spread over several files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PartialClassAttribute : Attribute
    {
    }
}
