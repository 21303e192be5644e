/*
 * Base of the text-namespace elements: it supplies the text namespace used to build their XML
 * names and a string Value, while each subclass implements Name itself; a null Value leaves the
 * element unchanged.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    abstract class _Text
    {
        #region [Constants]

        public const string XML_NAMESPACE = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        #endregion

        #region [Felder]

        protected string _Name;
        protected string _Value;
        #endregion [Felder]

        public _Text()
        {
        }

        #region [Properties]
        public abstract string Name
        {
            get;
            set;
            
        }

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }
        #endregion [Properties]
    }
}
