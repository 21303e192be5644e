/*
 * Holds one receipt's header fields, its Items and SumGross; strings default to empty and Type to
 * "Receipt".
 */
using System;
using System.Collections.Generic;

namespace sytevel.Asello.Client.Model
{
    public class Receipt
    {
        public long Id { get; set; }

        public string CashRegisterNumber { get; set; } = string.Empty;
        public long CashRegisterId { get;  set; }   

        public string ReferenceNumber { get; set; } = string.Empty;

        /// <summary>
        /// TimeStamp stays plain text, so no date parsing happens here.
        /// </summary>
        public string TimeStamp { get; set; } = string.Empty;

        public string Type { get; set; } = "Receipt";

        public string InternalNote { get; set; } = string.Empty;

        public List<ReceiptItem> Items { get; set; } = new List<ReceiptItem>();

        public decimal SumGross { get; set; }
    }
}
