/*
 * An entity that also exposes an observable string collection and a ReloadCollection operation.
 */
using System.Collections.ObjectModel;
using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo
{
    public interface IAutoCompleteContext: IEntity 
    {
        ObservableCollection<string> ValueCollection { get; }

        void ReloadCollection();
    }
}
