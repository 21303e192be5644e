/*
 * Base of the form field types: a name taken from the control's form:name and a string value that
 * stays null until set, which OpenDocumentFile writes into the control only when it is non-null.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    internal abstract class _Field
    {
        #region [Felder]

        protected string _Name;
        protected string _Value;
        #endregion [Felder]

        public _Field()
        {
        }

        #region [Properties]
        public string Name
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
