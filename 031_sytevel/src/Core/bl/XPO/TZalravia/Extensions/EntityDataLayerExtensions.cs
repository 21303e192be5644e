namespace sytevel.Common.Core.Xpo.Extensions
{
    /// <summary>
    /// The data layer behind an entity's session.
    /// </summary>
    public static class EntityDataLayerExtensions
    {
        public static T GetDataLayer<T>(this IXPSessionProvider entity) where T : class
        {
            return entity.Session.GetDataLayer<T>();
        }
    }
}
