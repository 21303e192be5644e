/*
 * A WCF duplex client for the cached service contract IAbrechnungsdienstCachedService, built on
 * the shared cached-object base client. The two static Create factories wrap a new
 * ConsoleCallbackHandler in an InstanceContext to receive callbacks. They construct the client and
 * pass it to RegisterClient before returning it; the public constructors skip that registration.
 * GetDictionary supplies the XPO metadata for the model, and GetBenutzerTyp resolves the current
 * user's role from group lists in the client settings.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo.Metadata;

using sytevel.Common.Abrechnungsdienst.Contract;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.DirectoryServices;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service.Model;
using sytevel.Config.Client.Abrechnungsdienst;

namespace sytevel.Client.Abrechnungsdienst
{
    public class AbrechnungsdienstServiceClient : Client.Core.Xpo.Service.CachedObjectDuplexServiceClient<IAbrechnungsdienstCachedService>
    {
        /// <summary>
        /// Cached role of the current user; written only by GetBenutzerTyp, which treats Unbekannt
        /// as not yet resolved.
        /// </summary>
        private BenutzerTyp benutzerTyp;

        public static AbrechnungsdienstServiceClient Create(string endpoint)
        {
            // The endpoint string goes to the base constructor's confName parameter, so it names
            // an endpoint configuration entry.
            var ServiceClient = new AbrechnungsdienstServiceClient(new InstanceContext(new ConsoleCallbackHandler()), endpoint);
            RegisterClient(ServiceClient);
            return ServiceClient;
        }

        public static AbrechnungsdienstServiceClient Create(Binding binding, EndpointAddress remoteAddress)
        {
            var ServiceClient = new AbrechnungsdienstServiceClient(new InstanceContext(new ConsoleCallbackHandler()), binding, remoteAddress);
            RegisterClient(ServiceClient);
            return ServiceClient;
        }
        
        public AbrechnungsdienstServiceClient(InstanceContext callbackInstance, string confName)
            : base(callbackInstance, confName)
        { }

        public AbrechnungsdienstServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        { }

        protected override XPDictionary GetDictionary()
        {
            return XPReflectionDictionary.GetDictionary(typeof(Company), true);
        }

        /// <summary>
        /// The role is resolved once and cached; Unbekannt means it has not been resolved yet.
        /// Operator group membership is checked second and overrides Mitarbeiter. A user in neither
        /// group stays Unbekannt, so the directory is queried again on every call.
        /// </summary>
        public BenutzerTyp GetBenutzerTyp()
        {
            if (benutzerTyp == BenutzerTyp.Unbekannt)
            {
                var tmpSettings = new Settings();
                string principle = $"{Environment.UserDomainName}\\{Environment.UserName}";
                // Both settings hold semicolon-separated group names; empty entries are dropped,
                // so "A;;B;" yields A and B, and an empty setting yields no groups.
                string[] allowedGroupsOperators = tmpSettings.AbrechnungsdienstOperatorenGruppen.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] allowedGroupsMitarbeiter = tmpSettings.AbrechnungsdienstMitarbeiterGruppen.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                // Both membership checks run on each unresolved call, so every such call makes two
                // directory helper calls.
                if (ActiveDirectoryHelper.IsMemberOfAny(principle, allowedGroupsMitarbeiter))
                {
                    benutzerTyp = BenutzerTyp.Mitarbeiter;
                }

                if (ActiveDirectoryHelper.IsMemberOfAny(principle, allowedGroupsOperators))
                {
                    benutzerTyp = BenutzerTyp.Operator;
                }
            }

            return benutzerTyp;
        }
    }
}
