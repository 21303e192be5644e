/*
 * XPO entity under class ID ZL1 that links a Location to a source object. The source is identified
 * by a class ID stored in the _Source column (8 characters) and a source ID stored in the Source
 * column (12 characters). An active flag is stored in the Active column. Location.Mitarbeiter
 * reads these rows, using only those with IsActive true and a given SourceClassID.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "ZL1")]
    public class LocationMapping : _LocationMapping
    {
        #region Konstruktoren

        public LocationMapping(Session session)
            : base(session)
        {
        }

        #endregion

        #region Properties

        private bool? isActive;
        [Persistent("Active")]
        public bool? IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                SetPropertyValue(nameof(IsActive), ref isActive, value);
            }
        }

        private string sourceClassID;
        [Persistent("_Source")]
        [Size(8)]
        public string SourceClassID
        {
            get
            {
                return sourceClassID;
            }
            set
            {
                SetPropertyValue(nameof(SourceClassID), ref sourceClassID, value);
            }
        }

        private string sourceID;
        [Persistent("Source")]
        [Size(12)]
        public string SourceID
        {
            get
            {
                return sourceID;
            }
            set
            {
                SetPropertyValue(nameof(SourceID), ref sourceID, value);
            }
        }

        /// <summary>
        /// This is the reference side of the association; Location's private
        /// LocationMappingsCollection is the other side.
        /// </summary>
        private Location location;
        [Association]
        public Location Location
        {
            get
            {
                return location;
            }
            set
            {
                SetPropertyValue(nameof(Location), ref location, value);
            }
        }

        #endregion

        #region Default

        /// <summary>
        /// New mappings start with IsActive false. A mapping is therefore not counted by
        /// Location.Mitarbeiter until IsActive is set to true. The catch block rethrows unchanged,
        /// so exceptions from base.Default still propagate.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();
                IsActive = false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
