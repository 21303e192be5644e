namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// Entities die kompatibel bleiben müssen implementieren dieses Interface.
    /// </summary>
    public interface ISupportLegacyEntityCompatibility
    {
        /// <summary>
        /// Validation der Legacy Entities
        /// </summary>
        void ValidateLegacy();
    }
}
