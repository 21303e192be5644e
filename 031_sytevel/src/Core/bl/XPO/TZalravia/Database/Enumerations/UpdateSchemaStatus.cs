namespace sytevel.Core.bl.XPO.TZalravia.Database.Enumerations {

    /// <summary>
    /// Status des UpdateSchema()-Aufrufs
    /// </summary>
    public enum UpdateSchemaStatus {
        /// <summary>
        /// None is the default, meaning no update has been run.
        /// </summary>
        None = 0,
        Active = 1,
        Failed = 2
    }
}
