using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace sytevel.Common.Core.Validation
{
    /// <summary>
    /// interface für Validierung.
    /// </summary>
    public interface IXPNotifyDataErrorInfo : INotifyDataErrorInfo
    {
        /// <summary>
        /// Gibt die Sammlung der ValidationErrorInfos zurück.
        /// </summary>
        ConcurrentDictionary<string, List<ValidationErrorInfo>> GetValidationErrors();

        /// <summary>
        /// Löst das OnErrorsChanged-Ereignis aus.
        /// </summary>
        void RaisePropertyErrorsChanged(string propertyName);
    }
}
