/*
 * Non-persistent, read-only search hit that copies identity, caption and image string from a
 * source entity when it is created. It keeps no reference to that entity or its session.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;

namespace sytevel.Core.bl.XPO.Search.Model
{
    [NonPersistent()]
    public class SearchResultEntity : XPBaseEntity
    {
        private string identity;
        private string caption;
        private string imageSourceString;

        public SearchResultEntity(Session session, IEntity sourceEntity) : base(session)
        {
            Identity = sourceEntity.Identity;
            Caption = sourceEntity.DisplayCaption;
            ImageSourceString = sourceEntity.DisplayImageSourceString;
        }

        [NonPersistent()]
        public string Identity { get => identity; private set => SetPropertyValue(nameof(Identity), ref identity, value); }

        [NonPersistent()]
        public string Caption { get => caption; private set => SetPropertyValue(nameof(Caption), ref caption, value); }

        [NonPersistent()]
        public string ImageSourceString { get => imageSourceString; private set => SetPropertyValue(nameof(ImageSourceString), ref imageSourceString, value); }

        /// <summary>
        /// Both overrides hand the base class the copied values instead of computing them.
        /// </summary>
        protected override string GetCaption()
        {
            return Caption; 
        }

        protected override string GetImageSourceString()
        {
            return ImageSourceString;
        }
    }
}
