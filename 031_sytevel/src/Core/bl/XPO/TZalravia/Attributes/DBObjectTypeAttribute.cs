using System;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.Attributes
{
	#region using
	#endregion

	#region Unit BOPpAttribute
	/// <summary>
	/// Summary description for DBObjectTypeAttribute.
    /// </summary>
    public class DBObjectTypeAttribute : Attribute
	{
		#region private
		private string classID;
		private int objectType;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a <see cref="DBObjectTypeAttribute"/> instance.
		/// </summary>
		public DBObjectTypeAttribute()
		{
			// With this constructor ClassID is expected to be set later; reading ObjectType while
			// it is still empty throws.
			this.classID = string.Empty;

			this.objectType = (int)0;
		}

		/// <summary>
		/// Initializes a <see cref="DBObjectTypeAttribute"/> instance.
		/// </summary>
		/// <param name="classID">The ClassID as string.</param>
		public DBObjectTypeAttribute(string classID)
		{
			// The object type is derived immediately, so a null or empty class identifier fails at
			// construction.
			this.classID = classID;
			this.objectType = GetObjectTypeByClassID(classID);

		}

		/// <summary>
		/// Initializes a <see cref="DBObjectTypeAttribute"/> instance.
		/// </summary>
		/// <param name="objectType">The ikobjecttype of the instance as integer.</param>
		/// <param name="classID">The ClassID of the instance as string.</param>
		public DBObjectTypeAttribute(int objectType, string classID)
		{
			// Both values are taken as given; nothing checks that they agree.
			this.classID = classID;
			this.objectType = objectType;
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the ikobjecttype of the instance.
		/// </summary>
		public int ObjectType
		{
			get
			{
				// Zero means "not yet derived", so the type is computed from ClassID on first read
				// and cached.
				if (this.objectType == 0)
				{
					this.objectType = GetObjectTypeByClassID(this.classID);
				}
				return objectType;
			}
			set { objectType = value; }
		}

		/// <summary>
		/// Gets or sets the ClassID of the instance.
		/// </summary>
		public string ClassID
		{
			get { return classID; }
			set { classID = value; }
		}
		#endregion

		#region methods
        /// <summary>
        /// Converts the class identifier from base 36. A null or empty identifier throws
        /// ArgumentNullException.
        /// </summary>
        public static int GetObjectTypeByClassID(string classID)
        {
            int objectType = 0;

            try
            {
                if (string.IsNullOrEmpty(classID))
                    throw new ArgumentNullException("classID");

                objectType = Convert.ToInt32(classID.Str36ToDec(36));
            }
            catch (Exception ex)
            {
                throw;
            }


            return objectType;
        }

        /// <summary>
        /// Inverse of GetObjectTypeByClassID; zero is rejected because it marks an underived type.
        /// </summary>
        public static string GetClassIDByObjectType(double objectType)
        {
            string classID = string.Empty;

            try
            {
                if (objectType == 0)
                    throw new ArgumentOutOfRangeException("objectType");

                classID = NumericExtensions.DecToStr36(objectType, 36, 8);
            }
            catch (Exception ex)
            {
                throw;
            }

            return classID;
        }
        #endregion
    }
    #endregion
}
