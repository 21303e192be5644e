/*
 * Extends XPO's Advantage provider so that each command it creates lengthens its own timeout while
 * the server reports progress. It also registers this provider and its factory with XPO under the
 * key AdvantageExtended.
 */
using System;
using System.Data;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsConnectionProvider : AdvantageConnectionProvider
    {
        public const string XpoProviderTypeString = "AdvantageExtended";
        public static IDataStore CreateProviderFromString(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            IDbConnection connection = new AdsConnection(connectionString);
            // The connection is handed back to the caller, who disposes of it on disconnect; the
            // provider only uses it.
            objectsToDisposeOnDisconnect = new IDisposable[] { connection };
            return CreateProviderFromConnection(connection, autoCreateOption);
        }
        public static IDataStore CreateProviderFromConnection(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            return new AdsConnectionProvider(connection, autoCreateOption);
        }
        /// <summary>
        /// Runs once, before the first use of the type; calling the empty Register method is enough
        /// to trigger it and make the key resolvable from XPO connection strings.
        /// </summary>
        static AdsConnectionProvider()
        {            
            DataStoreBase.RegisterDataStoreProvider(XpoProviderTypeString,new DataStoreCreationFromStringDelegate(CreateProviderFromString));
            DataStoreBase.RegisterFactory(new AdsProviderFactory());
        }
        public static void Register() { }
        public AdsConnectionProvider(IDbConnection connection, AutoCreateOption autoCreateOption) : base(connection, autoCreateOption) { }
        public override IDbCommand CreateCommand()
        {
            AdsCommand cmd = base.CreateCommand() as AdsCommand;
            cmd.ProgressMessage += (object s, AdsInfoMessageEventArgs e) => { OnProgressMessage(s, e); };
            return cmd;
        }

        /// <summary>
        /// Adds 5 seconds to the command timeout on each progress message, so a query that keeps
        /// reporting progress is not cut off; 10 messages give 50 extra seconds.
        /// </summary>
        protected void OnProgressMessage(object sender, AdsInfoMessageEventArgs e)
        {
            if (sender.GetType() == typeof(AdsCommand))
            {
                (sender as AdsCommand).CommandTimeout += 5;
            }
        }
    }
}
