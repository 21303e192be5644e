/*
 * Copies an entity's identity, runtime type, caption and image source string once, in the
 * constructor, so later changes to the entity do not show in the link.
 */
namespace sytevel.Common.Core.Xpo.Search
{
	using System;

	public class EntityLink
	{
		public EntityLink(IEntity entity)
		{
			ExceptionFactory.ThrowIfArgumentIsNull(entity, nameof(entity));

			this.Identity = entity.Identity;
			// The runtime type is stored, so a subclass records its own type rather than IEntity.
			this.Type = entity.GetType();
			this.Caption = entity.DisplayCaption;
			this.ImageSourceString = entity.DisplayImageSourceString;
		}

		public string Identity { get; private set; }

		public Type Type { get; private set; }

		public string Caption { get; private set; }

		public string ImageSourceString { get; private set; }
	}
}
