namespace sytevel.Asello.Client.Model
{
    /// <summary>
    /// A till of the API; offered to the caller as a transfer target (UeberleitungsZielMessage).
    /// </summary>
    public class CashRegister
    {
        public long Id { get; set; }
        public string Number { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
