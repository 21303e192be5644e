/*
 * Names the text:p paragraph element; Name only stores the value it is given, and the namespace
 * comes from _Text.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    class Text : _Text
    {
        #region [Constants]

        public const string XML_NAME= "p";
       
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
