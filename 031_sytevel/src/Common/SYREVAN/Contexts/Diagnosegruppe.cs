/*
 * Loads diagnosis groups from the HMR2020 service into in-memory rows and offers them as a
 * read-only, sorted list whose filter follows the prescription it is attached to.
 * LoadEntitiesAsync builds one Diagnosegruppe per received item, plus a fixed "9999" / "Keine
 * Angabe" row with an empty Buch, and commits them in one in-memory unit of work.
 * DiagnosegruppeContext starts with a placeholder filter; OnUpdateFilter then replaces it with a
 * Buch filter chosen from the source entity's Heilmittelbereich and Verordnungsbesonderheit. Every
 * Buch filter also accepts an empty Buch, so the default row stays selectable whichever filter is
 * active.
 */
using NLog;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

using sytevel;

using sytevel.Common.Data;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

using sytevel.Common.Data.Abstractions;

using sytevel.Service.SYREVAN.Abstractions;

using sytevel.Model.Data.Abstractions.Kartei.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.Database;

using sytevel.HMR2020.GraphQL.Client;
using sytevel.HMR2020.GraphQL.Client.Abstractions;

namespace sytevel.Common.SYREVAN.Contexts
{
    /// <summary>
    /// Rows of this type come from LoadEntitiesAsync below; Buch carries the catalogue code that
    /// OnUpdateFilter compares against, and Kennung and Bezeichnung give the default sort order.
    /// </summary>
    [InMemoryEntity]
    [Persistent()]
    public class Diagnosegruppe : DBEntity
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The empty body adds no metadata rules, so the entity keeps only the mappings declared by
        /// its attributes.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<Diagnosegruppe> builder)
        {
        }

        public Diagnosegruppe(Session session) : base(session) { }

        /// <summary>
        /// Diagnosekennung
        /// </summary>
        /// <value>String</value>
        [Persistent()]
        [Size(10)]
        public String Kennung
        {
            get { return this._kennung; }
            // SetPropertyValue assigns the field and lets the session track the change, so the
            // value is part of the commit in LoadEntitiesAsync.
            set { SetPropertyValue<String>(nameof(Kennung), ref this._kennung, value); }
        }
        private String _kennung;

        /// <summary>
        /// DiagnoseBezeichnung
        /// </summary>
        /// <value>String</value>
        [Persistent()]
        [Size(200)]
        public String Bezeichnung
        {
            get { return this._bezeichnung; }
            set { SetPropertyValue<String>(nameof(Bezeichnung), ref this._bezeichnung, value); }
        }
        private String _bezeichnung;

        /// <summary>
        /// Buch
        /// </summary>
        /// <value>String</value>
        [Persistent()]
        [Size(10)]
        public String Buch
        {
            get { return this._buch; }
            set { SetPropertyValue<String>(nameof(Buch), ref this._buch, value); }
        }
        private String _buch;

    }

    /// <summary>
    /// Liste der Diagnosegruppen für die auszuführende HMR
    /// </summary>
    [NonPersistent()]
    public class DiagnosegruppeContext : InMemoryFilteredEntityContext<Diagnosegruppe>
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region cTor
        public DiagnosegruppeContext(Session session) : base(session)
        {
            // Users cannot add entries, so the list holds only the rows created by
            // LoadEntitiesAsync.
            this.AllowNew = false;

            this.ContextType = typeof(Diagnosegruppe);

            // This filter stays in effect until OnUpdateFilter assigns a new one.
            this.FilterCriteria = CriteriaOperator.Parse("Identity = ?", String.Empty);

            this.DefaultSorting = "Kennung; Bezeichnung ASC";
        }
        #endregion cTor

        #region updateFilter
        /// <summary>
        /// Picks the Buch code from the source prescription and always pairs it with an empty Buch,
        /// so the "Keine Angabe" default row stays visible.
        /// </summary>
        protected override void OnUpdateFilter()
        {
            // The "== true" comparison sends a null source entity, or one that is not an
            // IHeilmittelverordnung, to the else branch.
            if (this.ContextSourceEntity?.IsInstanceOf<IHeilmittelverordnung>() == true)
            { 
                IHeilmittelverordnung hmrKennzeichen = ((IHeilmittelverordnung)this.ContextSourceEntity!);

                _logger.Trace("OnUpdateFilter: '{0}', FilterCriteria: '{1}', HeilmittelBereich: '{2}'", base.GetType(), base.FilterCriteria, hmrKennzeichen.HeilmittelBereich);

                // Dental cases are tested before the plain area cases, which they would also
                // match. For example, Physiotherapie with DentalPrescription gives "ZP", not "P".
                if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Physiotherapie && hmrKennzeichen.Verordnungsbesonderheit == CareSpecifics.DentalPrescription)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "ZP", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Logopaedie && hmrKennzeichen.Verordnungsbesonderheit == CareSpecifics.DentalPrescription)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "ZL", String.Empty);
                }
                else if (hmrKennzeichen.Verordnungsbesonderheit == CareSpecifics.DentalPrescription)
                {
                    // A dental prescription in any area other than Physiotherapie or Logopaedie
                    // falls here and gets "KEINES".
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "KEINES", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Physiotherapie)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "P", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Ergotherapie)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "E", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Logopaedie)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "L", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Podologie)
                {
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "PO", String.Empty);
                }
                else if (hmrKennzeichen.HeilmittelBereich == Heilmittelbereich.Ernaehrungstherapie)
                {
                    // An area not listed here, without the dental flag, matches no branch and
                    // leaves FilterCriteria unchanged from its earlier value.
                    this.FilterCriteria = CriteriaOperator.Parse("Buch = ? OR Buch = ?", "ET", String.Empty);
                }
            }
            else
            {
                // A null filter removes all restriction, so every loaded row is shown.
                this.FilterCriteria = null;
            }

            _logger.Trace("OnUpdateFilter: '{0}', FilterCriteria: '{1}'", base.GetType(), base.FilterCriteria);
        }
        #endregion updateFilter

        #region load
        /// <summary>
        /// Fetches the groups with the account info of the default data layer and writes them,
        /// together with the default row, to a new in-memory unit of work. The rows become
        /// available only at CommitChangesAsync.
        /// </summary>
        public static async Task LoadEntitiesAsync()
        {
            using (XPUnitOfWork destinationUnitOfWork = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
            {
                // ConfigureAwait(false) lets the rest run off the caller's context; the code after
                // it uses only the local unit of work.
                IEnumerable<IDiagnosegruppe> diagnosegruppeListe = await HMR2020Client.GetDiagnosegruppenAsync(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo).ConfigureAwait(false);

                // The empty Buch lets this row pass every filter that OnUpdateFilter sets.
                Diagnosegruppe defaultDiagnose = new Diagnosegruppe(destinationUnitOfWork);
                defaultDiagnose.Kennung = "9999";
                defaultDiagnose.Bezeichnung = "Keine Angabe";
                defaultDiagnose.Buch = String.Empty;

                // Items are copied as they are, with no duplicate check, so each received item
                // becomes its own row.
                foreach (IDiagnosegruppe diag in diagnosegruppeListe)
                {
                    Diagnosegruppe zalraviaDiagnosegruppe = new Diagnosegruppe(destinationUnitOfWork);
                    zalraviaDiagnosegruppe.Kennung = diag.Kennung;
                    zalraviaDiagnosegruppe.Bezeichnung = diag.Bezeichnung;
                    zalraviaDiagnosegruppe.Buch = diag.Buch;
                }
                // If the service call throws, execution never reaches this line and nothing from
                // this call is committed.
                await destinationUnitOfWork.CommitChangesAsync();
                _logger.Trace("DiagnosegruppeContext Entities loaded");
            }
        }
        #endregion load
    }
}
