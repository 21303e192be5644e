using System;

namespace sytevel.Common.Core.Xpo.DataAnnotations
{
    /// <summary>
    /// Permit to find a collection of type in the type file.
    /// </summary>
    public interface IMetadataLocator
    {
		/// <summary>
		/// Get all types for the given type.
		/// </summary>
		/// <param name="type">Type.</param>
		Type[] GetMetadataTypes(Type type);
	}
}
