using System;

namespace sytevel.Common.Core.Progress
{
    /// <summary>
    /// Progress schnittstelle, zum tracken einer länger laufenden Operation
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Gibt den aktuellen Fortschritt in Prozent zurück.
        /// </summary>
        double Progress { get; }

        /// <summary>
        /// Gibt einen boolschen Wert zurück, ob die Operation aktiv ist
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gibt eine eventuelle Fehlermeldung zurück
        /// </summary>
        Exception Exception { get; }
    }
}
