using DevExpress.Xpo;
using sytevel.Client.Core.Xpo.Service;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
    /// <summary>
    /// Client für den Objektdienst. Die XPO-Standardeinstellungen werden so gesetzt, dass alle Objekte über den Dienst geladen und gespeichert werden.
    /// </summary>
    public abstract class TZalraviaObjectServiceClient<TServiceInterface> : ObjectServiceClient<TServiceInterface>
        where TServiceInterface : class, ITZalraviaObjectService
    {
        public TZalraviaObjectServiceClient(string confName)
            : base(confName)
        {
            // Both constructors clear the default data layer and session before installing the
            // object layer, so new sessions built from the defaults route every load and save
            // through this client rather than a local connection.
            XpoDefault.DataLayer = null;
            XpoDefault.Session = null;
            XpoDefault.ObjectLayer = new SerializableObjectLayerClient(this);
        }

        /// <summary>
        /// Same default setup as the configuration-name constructor; keep the two in step.
        /// </summary>
        public TZalraviaObjectServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            XpoDefault.DataLayer = null;
            XpoDefault.Session = null;
            XpoDefault.ObjectLayer = new SerializableObjectLayerClient(this);
        }
    }
}
