namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Holds the settings for clearing broken links, together with the client that starts the run.
    /// </summary>
    public sealed class UpdateInvalidLinks
    {
        /// <summary>
        /// bool value to force the update on start up
        /// </summary>
        public bool ExecuteAtStartUp { get; set; }

        /// <summary>
        /// Name of the client.
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// SessionID of the client.
        /// </summary>
        public int ClientSessionId { get; set; }
    }
}
