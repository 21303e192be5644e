/*
 * A search hit that is never stored: it points at one target entity through an EntityLink and can
 * hold further links. Its caption and image come from the target, and both are empty strings when
 * no target is set.
 */
namespace sytevel.Common.Core.Xpo.Search
{
	using DevExpress.Xpo;
	using System.Collections.Generic;

	[NonPersistent]
	public class SearchResultEntity : DBEntity
	{
		private EntityLink target;
		private List<EntityLink> additionalTargets;

		public SearchResultEntity(Session session)
			: base(session)
		{
		}

		[NonPersistent]
		public EntityLink Target
		{
			get
			{
				return this.target;
			}
			set
			{
				this.SetPropertyValue(nameof(this.Target), ref this.target, value);
			}
		}

		[NonPersistent]
		public List<EntityLink> AdditionalTargets
		{
			get
			{
				// The list is created on first read, so the getter never returns null and callers
				// can add to it directly.
				if (this.additionalTargets == null)
				{
					this.additionalTargets = new List<EntityLink>();
				}

				return this.additionalTargets;
			}
		}

		protected override string GetCaption()
		{
			if (this.Target != null)
			{
				return this.Target.Caption;
			}

			return string.Empty;
		}

		protected override string GetImageSourceString()
		{
			if (this.Target != null)
			{
				return this.Target.ImageSourceString;
			}

			return string.Empty;
		}
	}
}
