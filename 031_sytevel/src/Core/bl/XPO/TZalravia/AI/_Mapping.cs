/*
 * Abstract rule base that adds a user key of up to 10 characters and a mapping type. It has no
 * table of its own: parent-table inheritance puts both columns into the AIRULES table of _Rule.
 */
using System;
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "FSM")]
	public abstract class _Mapping : _Rule
	{
		#region fields

		private string userKey;
		private MappingType mappingType;

		#endregion

		public _Mapping(Session session) : base(session)
		{
		}

        #region properties

        #region attributes

        [Persistent("UserKey"), Size(10)]
		public string UserKey
		{
			get
			{
				return userKey;
			}
			set
			{
				SetPropertyValue("UserKey", ref userKey, value);
			}
		}

		/// <summary>
		/// The enum is stored in the column named Type, so queries against the table must use that
		/// name rather than MappingType.
		/// </summary>
		[Persistent("Type")]
		public MappingType MappingType
		{
			get
			{
				return mappingType;
			}
			set
			{
				SetPropertyValue("MappingType", ref mappingType, value);
			}
		}

		#endregion
		#endregion
	}
}
