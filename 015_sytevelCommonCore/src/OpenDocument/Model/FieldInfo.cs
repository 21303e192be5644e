/*
 * Carries a name and a Type that are fixed at construction, plus a Value that starts as null and
 * can be replaced; the setter takes any object and nothing checks it against Type.
 */
using System;

namespace sytevel.Common.Core.OpenDocument.Model
{
    public class FieldInfo
    {
        #region [Felder]

        private string _Name;
        private Type _Type;
        private object _Value;
        #endregion [Felder]

        public FieldInfo(string name, Type type)
        {
            _Name = name;
            _Type = type;
            _Value = null;
        }

        #region [Properties]
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public Type Type
        {
            get
            {
                return _Type;
            }
        }

        /// <summary>
        /// Only Value can be written after construction; Name and Type have getters only.
        /// </summary>
        public object Value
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
