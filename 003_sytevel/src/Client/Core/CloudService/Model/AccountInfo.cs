namespace sytevel.Client.Core.CloudService.Model
{
    /// <summary>
    /// Account of this client machine, kept in config.xml: the register number of the practice.
    /// </summary>
    public class AccountInfo
    {
        public string Register { get; set; }

        public override string ToString()
        {
            return Register;
        }
    }
}
