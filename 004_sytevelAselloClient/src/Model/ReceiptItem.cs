namespace sytevel.Asello.Client.Model
{
    /// <summary>
    /// One line of a receipt; a transfer books a single line of quantity 1.
    /// </summary>
    public class ReceiptItem
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal PriceGross { get; set; }
    }
}
