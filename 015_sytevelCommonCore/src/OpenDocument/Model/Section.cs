/*
 * Represents a text:section found by its text:name; a non-null Value is appended to it as a new
 * text:p.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    class Section : _Text
    {
        #region [Constants]

        public const string XML_NAME = "section";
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
