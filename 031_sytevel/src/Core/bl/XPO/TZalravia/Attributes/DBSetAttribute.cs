using System;

namespace sytevel.Core.bl.XPO.TZalravia.Attributes
{
	#region using
	#endregion

	#region Unit BOPpAttribute
	/// <summary>
	/// Summary description for DBSetAttribute.
	/// </summary>
	public class DBSetAttribute : Attribute
	{
		#region private
		private int _SetNo;
		private string _ColumnName;
		#endregion

		#region constructor/destructor
		public DBSetAttribute()
		{
			this._SetNo = 0;
			this._ColumnName = string.Empty;
		}

		/// <summary>
		/// Initializes a <see cref="DBSetAttribute"/> instance.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="setNo">The set no.</param>
		public DBSetAttribute(string columnName, int setNo = 0)
		{
			this._ColumnName = columnName;
			this._SetNo = setNo;
		}
		#endregion

		#region properties
        /// <summary>
        /// Gets or sets the set no.
        /// </summary>
        public int SetNo
        {
            get { return this._SetNo; }
            set { this._SetNo = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string ColumnName
        {
            get { return this._ColumnName; }
            set { this._ColumnName = value; }
        }
        #endregion

        #region methods
        #endregion
	}
	#endregion
}
