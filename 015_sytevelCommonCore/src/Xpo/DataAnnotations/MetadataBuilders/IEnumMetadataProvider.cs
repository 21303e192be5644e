using System;

namespace sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders
{
	/// <summary>
	/// Implements the metadata provider for Enum builder.
	/// </summary>
	public interface IEnumMetadataProvider<T>
		where T: struct
	{
		/// <summary>
		/// Build the Enum information for the persistent.
		/// </summary>
		/// <param name="builder">Type of the childs class.</param>
		void BuildMetadata(EnumMetadataBuilder<T> builder);
	}
}
