namespace sytevel.Common.Authorization;

/// <summary>
/// Role IDs are fixed GUIDs that role claims are compared against. IsMemberOfRole(Guid) uses
/// Guid.ToString(), which gives lowercase "D" form, such as "24bb8644-9b01-4da8-9147-e91a882f386d".
/// Because that comparison ignores case, claims written in uppercase also match. Changing any GUID
/// stops it matching existing role claims. ApiDefaults and ScopeDefaults both use "app" and
/// "syrevan" but are separate constants, so editing one leaves the other unchanged. Policy names
/// come from nameof, so renaming a constant also changes its string value, and anything registered
/// under the old literal will no longer be found. The OriginToken claim type is the literal
/// "OriginToken", and GetOriginToken parses that claim's value as a JWT of its own.
/// </summary>
public static class AuthorizationDefaults
{
    /// <summary>Standard-Rollen mit festen IDs</summary>
    public static class RoleDefaults
    {
        /// <summary>Benutzer</summary>
        public static readonly Guid Benutzer = Guid.Parse("24BB8644-9B01-4DA8-9147-E91A882F386D");
        /// <summary>Administratoren</summary>
        public static readonly Guid Administratoren = Guid.Parse("A5CB5B67-F663-4B6D-9188-32B67D9DB969");
        /// <summary>Betriebsleiter</summary>
        public static readonly Guid Betriebsleiter = Guid.Parse("E23379BE-6D5E-44A4-9513-02F095592386");
        /// <summary>Abrechnungsdienst - Service</summary>
        public static readonly Guid AbrechnungsdienstService = Guid.Parse("F3A6B460-9470-43B2-902A-BD4A105BEF73");
        /// <summary>Abrechnungsdienst - Benutzer</summary>
        public static readonly Guid AbrechnungsdienstBenutzer = Guid.Parse("9E4AEDDF-20B7-42D0-A1E4-D9BD15F3B507");
        /// <summary>Abrechnungsdienst - Operatoren</summary>
        public static readonly Guid AbrechnungsdienstOperatoren = Guid.Parse("5C8F53EF-C7E6-4259-8097-C9DBE2B89548");
        /// <summary>Abrechnungsdienst - Mitarbeiter</summary>
        public static readonly Guid AbrechnungsdienstMitarbeiter = Guid.Parse("701F094E-53CA-4251-A13C-960BCB192CF2");
        /// <summary>KundenBenutzer auf Datenaustausch-System</summary>
        public static readonly Guid KundenBenutzer = Guid.Parse("15538222-CC4C-4FAC-9DDD-A2A2D15AC706");
        /// <summary>DatenaustauschBenutzer auf Datenaustausch-System</summary>
        public static readonly Guid DatenaustauschBenutzer = Guid.Parse("DE5ABB7A-8ACD-4C0E-BC1D-4E15E24C0B7F");
        /// <summary>RegistrierkassenGatewayBenutzer auf Datenaustausch-System</summary>
        public static readonly Guid RegistrierkassenGateway = Guid.Parse("AB65FF13-73F6-4890-8810-5CCDC1240F28");
    }

    /// <summary>Werte, die für Anwendungen (APIs) verwendet werden können</summary>
    public static class ApiDefaults
    {
        /// <summary>Desktopanwendung</summary>
        public const string App = "app";
        /// <summary>Mobile Anwendung</summary>
        public const string Mobil = "mobil";
        /// <summary>Serverfarm Technik</summary>
        public const string Syrevan = "syrevan";
    }

    /// <summary>Benutzerdefinierte Claimtypen</summary>
    public static class ClaimDefaults
    {
        /// <summary>Wird bei der Autorisierung von FileLager.Api verwendet.</summary>
        public const string OriginToken = nameof(OriginToken);

        /// <summary>Werte, die die Authorisierung von Cloud Service Anfragen verwendet.</summary>
        public static class CloudService
        {
            /// <summary>Wird für das Pfadmapping der NAS verwendet.</summary>
            public const string BasisOrdner = "home_directory";
            /// <summary>Lizenz des CloudServices</summary>
            public const string Lizenz = "license";
            /// <summary>Konfigurationsdatei des CloudServices</summary>
            public const string Konfigurationsdatei = "settings_file";
        }
    }

    /// <summary>Policies</summary>
    public static class PolicyDefaults
    {
        /// <summary>Policy für einfache Benutzer</summary>
        public const string UserPolicy = nameof(UserPolicy);
        /// <summary>Policy für Sachbearbeiter</summary>
        public const string ManagerPolicy = nameof(ManagerPolicy);
        /// <summary>Policy für Administratoren</summary>
        public const string AdminPolicy = nameof(AdminPolicy);
        /// <summary>Policy für Lesezugriff</summary>
        public const string ReadOnlyPolicy = nameof(ReadOnlyPolicy);
    }

    /// <summary>Scopes</summary>
    public static class ScopeDefaults
    {
        /// <summary>Desktopanwendung</summary>
        public const string App = "app";
        /// <summary>Cloud Services</summary>
        public const string CloudService = "cloud_service";
        /// <summary>Serverfarm Technik</summary>
        public const string Syrevan = "syrevan";
    }

    /// <summary>Tokentypen</summary>
    public static class TokenDefaults
    {
        /// <summary>Access-Token</summary>
        public const string AccessToken = "access_token";
        /// <summary>ID-Token</summary>
        public const string IdToken = "id_token";
    }
}
