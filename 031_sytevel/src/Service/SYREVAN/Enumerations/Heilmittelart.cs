namespace sytevel.Service.SYREVAN.Enumerations
{
    /// <summary>
    /// Heilmittelart
    /// </summary>
    public enum Heilmittelart
    {
        /// <summary>
        /// Keine
        /// </summary>
        Keine = 0,
        /// <summary>
        /// Vorrangig
        /// </summary>
        Vorrangig = 1,

        /// <summary>
        /// Ergänzend
        /// </summary>
        Ergaenzend = 2,

        /// <summary>
        /// Sonderposition
        /// </summary>
        Sonderposition = 3
    }
}
