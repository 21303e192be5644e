using sytevel.Common.Core.CloudService.Enumerations;

namespace sytevel.Common.Core.CloudService.Interfaces
{
    /// <summary>
    /// Read-only view of the decoded licence content.
    /// </summary>
    public interface ILicenceInfo
    {
        string LicenceFile { get; }

        /// <summary>
        /// Name des Anwenders innerhalb der Lizenz.
        /// </summary>
        string Registration { get; }

        /// <summary>
        /// Anzahl der gleichzeitigen Anwender, für die diese Lizenz codiert wurde.
        /// </summary>
        int ConcurrentUsers { get; }

        /// <summary>
        /// Den Umgebung-Typ stellt den Typen bzw. die Bestellart des Cloud-Service dar.
        /// <remarks>
        /// Diese EnvironmentType ist im Lizenzfile codiert. Standardmäßig ist das PayONCE.
        /// </remarks>
        /// </summary>
        EnvironmentType EnvironmentType { get; }

        /// <summary>
        /// Distinguishes the licensed product line, SYREVAN or XDOC.
        /// </summary>
        LicenceType LicenceType { get; }

        /// <summary>
        /// Name der Firma innerhalb der Lizenz.
        /// </summary>
        string Company { get; }

        /// <summary>
        /// Anzahl der Firmenn innerhalb der Lizenz.
        /// </summary>
        int Companies { get; }

        /// <summary>
        /// Die Seriennummer.
        /// </summary>
        string SerialFull { get; }

        /// <summary>
        ///  Name der Programmversion bzw. Module-Name innerhalb der Lizenz.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Code der Programmversion innerhalb der Lizenz.
        /// </summary>
        int ProductCode { get; }

        /// <summary>
        /// Raw licence fields, exposed as strings.
        /// </summary>
        string Name { get; }
        string ExtraInfoBits { get; }

        /// <summary>
        /// Freigeschaltete Module und Optionen innerhalb der Lizenz.
        /// </summary>
        /// <remarks>
        /// Diese Module und Optionen sind im Lizenzfile codiert.
        /// </remarks>
        string ModulesAndOptions { get; }
    }
}
