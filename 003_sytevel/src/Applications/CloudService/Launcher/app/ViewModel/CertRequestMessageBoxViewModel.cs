/*
 * Backs a dialog for a certificate request. It receives a CertificationRequest as its parameter,
 * shows that request's register number, and lets the user fill in contact and practice fields
 * checked by the rules built in BuildMetadata. On OK it copies those fields back into the same
 * request object and returns it as the only extended result; Cancel returns a Cancel result with
 * no data. Instances are made through Create, so the POCO framework can generate change
 * notification for the virtual properties.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.MessageBox.ViewModel;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Extensions;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model;
using System.Collections.Generic;

namespace sytevel.Applications.CloudService.Launcher.app.ViewModel
{
    [POCOViewModel]
    public class CertRequestMessageBoxViewModel : UIMessageBoxViewModel, IExtendedMessageBoxViewModel
    {
        #region Member

        private CertificationRequest certificationRequest;

        #endregion

        #region Constructors

        /// <summary>
        /// ViewModelSource builds a generated subclass that adds property-change notification to
        /// the virtual properties; a plain constructor call gives an instance without it.
        /// </summary>
        public static CertRequestMessageBoxViewModel Create()
        {
            return ViewModelSource.Create(() => new CertRequestMessageBoxViewModel());
        }

        /// <summary>
        /// Register number rules: it is required, has at least 5 characters and starts with "0". So
        /// "01234" passes, "12345" fails the first-character rule and "0123" fails the length rule.
        /// Every other field is required and must contain none of the distinguished-name illegal
        /// characters, compared ordinally.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<CertRequestMessageBoxViewModel> builder)
        {
            // Fetched once, then shared by every rule closure below.
            var illegalChars = Common.Core.Extensions.X509CertificateExtensions.GetDistinguishedNameIllegalCharacters();

            builder.Property(x => x.RegisterNo)
                .Required((p, x) => "Die Registriernummer ist ungültig.")
                .MinLength(5, (p, x) => "Die Registriernummer muss mindestens 5 Zeichen lang sein.")
                .MatchesInstanceRule((p, x) => p.Left(1) == "0", (p, x) => "Das erste Zeichen der Registriernummer muss eine 0 sein.");

            builder.Property(x => x.Organisation)
                .Required((p, x) => "Bitte geben Sie eine Praxisbezeichnung ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Die Praxisbezeichnung enthält ein ungültiges Zeichen."
                );

            builder.Property(x => x.FirstName)
                .Required((p, x) => "Bitte geben Sie einen Vornamen für den Ansprechpartner ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Der Vorname enthält ein ungültiges Zeichen."
                );

            builder.Property(x => x.LastName)
                .Required((p, x) => "Bitte geben Sie einen Nachnamen für den Ansprechpartner ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Der Nachname enthält ein ungültiges Zeichen."
                );

            builder.Property(x => x.Street)
                .Required((p, x) => "Bitte geben Sie eine Strasse für die Praxis ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Die Strasse enthält ein ungültiges Zeichen."
                );

            builder.Property(x => x.City)
                .Required((p, x) => "Bitte geben Sie einen Ort für die Praxis ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Der Ort enthält ein ungültiges Zeichen."
                );

            builder.Property(x => x.Telephone)
                .Required((p, x) => "Bitte geben Sie eine Telefonnummer für den Ansprechpartner ein.")
                .MatchesInstanceRule
                (
                    (p, x) => !p.ContainsAny(illegalChars, System.StringComparison.Ordinal),
                    (p, x) => $"Die Telefonnumer enthält ein ungültiges Zeichen."
                );
        }

        public CertRequestMessageBoxViewModel() : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Mutates the request that arrived as Parameter, so OnParameterChanged must have stored a
        /// CertificationRequest first. City maps to Locality, and RegisterNo is not copied back, so
        /// edits to it never reach the request.
        /// </summary>
        public override void OK()
        {
            List<object> results = new List<object>();

            certificationRequest.FirstName = FirstName;
            certificationRequest.LastName = LastName;
            certificationRequest.Organisation = Organisation;
            certificationRequest.Street = Street;
            certificationRequest.Locality = City;
            certificationRequest.Telephone = Telephone;

            results.Add(certificationRequest);

            ExtendedMessageBoxResult = new ExtendedMessageBoxResult(System.Windows.MessageBoxResult.OK, results);

            base.OK();
        }

        /// <summary>
        /// OK is enabled only while the validation rules report no errors.
        /// </summary>
        public bool CanOK()
        {
            if (HasErrors())
                return false;

            return true;
        }

        /// <summary>
        /// Sets the Cancel result with no data before the base class closes the dialog.
        /// </summary>
        public override void Cancel()
        {
            ExtendedMessageBoxResult = new ExtendedMessageBoxResult(System.Windows.MessageBoxResult.Cancel, null);

            base.Cancel();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read by the message box service to get the button result and, on OK, the filled request.
        /// </summary>
        public virtual ExtendedMessageBoxResult ExtendedMessageBoxResult { get; protected set; }

        public virtual string RegisterNo { get; set; }
        public virtual string Organisation { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string Street { get; set; }
        public virtual string City { get; set; }
        public virtual string Telephone { get; set; }

        #endregion

        /// <summary>
        /// Only a parameter whose runtime type is exactly CertificationRequest is taken; any other
        /// type, including a subclass, leaves the request unset.
        /// </summary>
        protected override void OnParameterChanged()
        {
            if (this.Parameter.GetType() == typeof(CertificationRequest))
            {
                certificationRequest = this.Parameter as CertificationRequest;
                RegisterNo = certificationRequest.Register;
            }
        }
    }
}
