/*
 * Selects the text form that IEntity.ToString(StringFormat) returns for an entity.
 */
namespace sytevel.Common.Core.Xpo.Enumerations
{
    public enum StringFormat
    {
        DisplayCaption = 0,

        ObjectTypeAndIdentity = 1,
    }
}
