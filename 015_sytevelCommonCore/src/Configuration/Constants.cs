namespace sytevel.Common.Core.Configuration
{
    /// <summary>
    /// Shared configuration constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Produktnamen bei fehlenden oder ungültigem Eintrag
        /// </summary>
        public const string DEFAULT_PRODUCT_NAME = "Software für Therapeuten";
    }
}
