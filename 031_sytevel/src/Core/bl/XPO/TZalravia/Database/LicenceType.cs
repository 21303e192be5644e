namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Kind of seat a row of the _STATION table holds (column LICENCE); 0 marks a row no kind was
    /// given yet, which the licence table repair sets to 1.
    /// </summary>
    public enum LicenceType
    {
        Concurrent = 1
    }
}
