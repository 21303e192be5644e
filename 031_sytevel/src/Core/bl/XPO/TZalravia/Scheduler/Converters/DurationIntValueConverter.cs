using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters
{
    /// <summary>
    /// Die Funktion dividiert den ursprünglichen Durationwert durch 5 und speichert diesen in einem Integer ab.
    /// Anschliessend wird dieser Durationwert beim Auslesen der DB wieder mit 5 multipliziert, wodurch der ursprüngliche Wert wieder hergestellt wird.
    /// </summary>
    public class DurationIntValueConverter : ValueConverter
    {
        /// <summary>
        /// Ermittelt den Datenbanktypen für das Feld.
        /// </summary>
        public override Type StorageType
        {
            get { return typeof(int); }
        }

        /// <summary>
        /// Wird beim Speichern aufgerufen. 
        /// Ermittelt den StorageType automatisch und ermittelt ihn in den benötigte Typen um.
        /// Dividiert den Wert durch 5.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertToStorageType(object value)
        {
            int? myValue = null;

            if (value == null) return null;
            if (value is int) myValue = (int)value;

            // Integer division truncates, so only multiples of 5 survive a round trip: 47 is
            // stored as 9 and loads as 45. A non-int value gives null.
            return myValue / 5;
        }

        /// <summary>
        /// Wird nach dem Laden aufgerufen, um den Wert in das Objekt zu schreiben. 
        /// Ermittelt den StorageType automatisch und ermittelt ihn in den benötigte Typen um.
        /// Multipliziert mit 5.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFromStorageType(object value)
        {
            int? storageDate = null;
            int? result = null;

            if ((value != null) && (value is int)) storageDate = (int)value;

            // Non-int or null storage values load as null. Example: a stored 12 loads as 60.
            if (storageDate != null) result = storageDate * 5;

            return result;
        }
    }
}
