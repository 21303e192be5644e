/*
 * Declares a comparison-operator enum and the IAdsDataLayer contract. That contract adds
 * Advantage-specific read-only properties to IDBDataLayer, and the internal extension methods can
 * derive their values from the connection.
 */
using System.Linq.Expressions;
using System.Security;

using Advantage.Data.Provider;

using DevExpress.Xpo;

using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Extensions.Internal;

namespace sytevel.Service.Core.Xpo.Ads
{
    #region Enums

    public enum CompareType
    {
        Equal,
        NotEqual,
        LessThan,
        LessOrEqual,
        GreaterThan,
        GreaterOrEqual
    }

    #endregion

    /// <summary>
    /// The version properties are plain ints; the matching extension methods give 0 when no
    /// AdsConnection exists.
    /// </summary>
    public interface IAdsDataLayer : IDBDataLayer
    {
        string                DataDictionary { get; }
        SecureString          UserID         { get; }
        AdsServerType         ServerType     { get; }
        int                   DDVersionMajor { get; }
        int                   DDVersionMinor { get; }
    }
}
