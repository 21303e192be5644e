using System;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Attributes
{
    /// <summary>
    /// Utility class to define the code of the supplier of an enum item of type SupplierKey.
    /// Each enum item is therefore designated with an attribute.
    /// </summary>
    public class SupplierKeyFirstDigitAttribute : Attribute
    {
        /// <summary>
        /// Holds the code digit of the supplier; empty when the attribute is created without an
        /// argument.
        /// </summary>
        private string _FirstDigit;

        public SupplierKeyFirstDigitAttribute()
        {
            this._FirstDigit = String.Empty;
        }
        /// <summary>
        /// The value is stored as given; no check is made that it is a single digit.
        /// </summary>
        public SupplierKeyFirstDigitAttribute(string firstDigit)
        {
            this._FirstDigit = firstDigit;
        }
        public string FirstDigit
        {
            get
            {
                return this._FirstDigit;
            }
            set
            {
                this._FirstDigit = value;
            }
        }
    }

}
