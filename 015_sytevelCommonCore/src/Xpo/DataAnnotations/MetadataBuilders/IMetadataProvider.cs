namespace sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders
{
    /// <summary>
    /// Implements the type metadata provider for XPMetadataBuilder builder.
    /// </summary>
    public interface IMetadataProvider<T>
    {
        /// <summary>
        /// Build the Entity information for the persistent.
        /// </summary>
        /// <param name="builder">Type of the childs class.</param>
        void BuildMetadata(XPMetadataBuilder<T> builder);
    }
}
