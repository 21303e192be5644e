namespace sytevel.Common.Core.Enumerations
{
    /// <summary>
    /// http://www.pinvoke.net/default.aspx/advapi32.logonuser
    /// </summary>
    public enum LogonType
    {
        /// <summary>
        /// Interactive
        /// Diese Anmeldung dient für Benutzer, die interaktiv an der Konsole des Computers angemeldet sind. 
        /// Ihre Anmeldeinformationen können mit Hilfe von msgina.dll überprüft werden.
        /// </summary>
        Interactive = 2,

        /// <summary>
        /// Network
        /// Diese Anmeldung dient für Server, die Klartext-Kennwörter von Benutzern prüfen.
        /// Die Anmeldeinformationen werden dabei nicht zwischengespeichert.
        /// </summary>
        Network = 3,

        /// <summary>
        /// Batch
        /// Diese Anmeldung dient für Batch-Server, auf denen Prozesse ohne direkten Benutzereingriff ausgeführt werden
        /// (z.B. Ausführung von zeitgesteuerten Aufgaben). 
        /// </summary>
        Batch = 4,

        /// <summary>
        /// Service
        /// Diese Anmeldung wird von jeder Datei verwendet , die als Dienst ausgeführt wird.
        /// </summary>
        Service = 5,

        /// <summary>
        /// Unlock
        /// Von WinLogon für Anmeldesitzungen entsperren verwendet.
        /// </summary>
        Unlock = 7,

        /// <summary>
        /// NetworkCleartext
        /// Wie Network, jedoch behält der Authentifizierungsanbieter die Anmeldeinformationen,
        /// sodass sie für Verbindungen zu anderen Servern verwendet werden können.
        /// </summary>
        NetworkCleartext = 8,

        /// <summary>
        /// NewCredentials
        /// Erstellt eine neue Anmeldesitzung mit derselben Identität wie der ursprüngliche Benutzer. 
        /// Die neuen Anmeldeinformationen gelten nur für ausgehende Netzwerkverbindungen. 
        /// </summary>
        NewCredentials = 9
    }
}
