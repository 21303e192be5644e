/*
 * Represents a text:placeholder of type text; its Name is the placeholder text without its first
 * and last character, so <Kunde> gives Kunde.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    class PlaceHolder : _Text
    {
        #region [Constants]

        public const string XML_NAME = "placeholder";
        public const string XML_PLACEHOLDER_TYPE = "text";
        #endregion

        public override string Name
        { 
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
    }
}
