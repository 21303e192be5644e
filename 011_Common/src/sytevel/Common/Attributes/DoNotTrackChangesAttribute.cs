using System;

namespace sytevel.Common.Attributes
{
    /// <summary>
    /// Dieses Attribut gibt an, dass das entsprechende Objekt nicht zu überwachen ist.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DoNotTrackChangesAttribute : Attribute
    {
    }
}
