using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Common;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Collections;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Tests.CommonCore.Model
{
    // Entities and contexts as the suite's data model declares them on the 015 bases.

    [Persistent("Kunde")]
    public class Kunde : DBEntity
    {
        private readonly List<string> nameChanges = new List<string>();
        private string name;
        private string firma;
        private string ort;
        private string plz;
        private int anzahl;
        private bool isInactive;
        private bool gesperrt;
        private Kunde vermittler;
        private Bundesland land;

        public Kunde(Session session) : base(session)
        {
        }

        public static void BuildMetadata(XPMetadataBuilder<Kunde> builder)
        {
            builder.Property(x => x.Name)
                .Required(when: (p, x) => !string.IsNullOrEmpty(p) || !string.IsNullOrEmpty(x.Firma), message: (p, x) => "Bitte geben Sie einen Namen oder eine Firma an.");
            builder.Property(x => x.Plz)
                .MatchesRegularExpression("[0-9]{5}", RegexOptions.None, (p, x) => $"Die Postleitzahl '{p}' ist ungültig.");
            builder.Property(x => x.Anzahl)
                .MatchesInstanceRule((p, x) => p >= 0, (p, x) => "Die Anzahl darf nicht negativ sein.");
        }

        [Size(100), DBFullTextSearchIndex]
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }

        [ValidationGroup(nameof(Name))]
        public string Firma { get => firma; set => SetPropertyValue(nameof(Firma), ref firma, value); }

        public string Ort { get => ort; set => SetPropertyValue(nameof(Ort), ref ort, value); }

        public string Plz { get => plz; set => SetPropertyValue(nameof(Plz), ref plz, value); }

        public int Anzahl { get => anzahl; set => SetPropertyValue(nameof(Anzahl), ref anzahl, value); }

        public bool IsInactive { get => isInactive; set => SetPropertyValue(nameof(IsInactive), ref isInactive, value); }

        public bool Gesperrt { get => gesperrt; set => SetPropertyValue(nameof(Gesperrt), ref gesperrt, value); }

        [ValueConverter(typeof(EnumStringValueConverter<Bundesland>))]
        [Size(2)]
        public Bundesland Land { get => land; set => SetPropertyValue(nameof(Land), ref land, value); }

        [NonPersistent]
        [EntityContext(typeof(KundeContext))]
        public Kunde Vermittler { get => vermittler; set => SetPropertyValue(nameof(Vermittler), ref vermittler, value); }

        [NonPersistent]
        public IList<string> NameChanges => nameChanges;

        protected void OnNameChanged(object oldValue, object newValue)
        {
            nameChanges.Add($"{oldValue}->{newValue}");
        }

        protected override void OnBuildValidationRules()
        {
            this.AddValidationRule(nameof(Anzahl), () => Anzahl > 100, () => "Mehr als 100 sind nicht erlaubt.");
        }

        protected override void OnBuildDeletionRules()
        {
            this.AddDeletionRule(() => Gesperrt, () => "Der Kunde ist gesperrt.");
        }

        protected override string GetCaption() => Name;
    }

    /// <summary>All customers, "Ort" ascending, then "Name" descending.</summary>
    [NonPersistent]
    public class KundeContext : EntityContext<Kunde>
    {
        public KundeContext(Session session) : base(session)
        {
        }

        protected override void Default()
        {
            DefaultSorting = "Ort;Name DESC";
        }
    }

    /// <summary>Customers living where the source customer lives.</summary>
    [NonPersistent]
    public class NachbarContext : FilteredEntityContext<Kunde>
    {
        public NachbarContext(Session session) : base(session)
        {
        }

        protected override void OnUpdateFilter()
        {
            FilterCriteria = CriteriaOperator.Parse("Ort = ?", ((Kunde)ContextSourceEntity).Ort);
        }
    }

    /// <summary>The customers of the session as a binding list.</summary>
    [NonPersistent]
    public class KundenListeContext : NonPersistentEntityContext<Kunde>
    {
        public KundenListeContext(Session session) : base(session)
        {
            Collection = new EntityBindingList<Kunde>(new XPCollection<Kunde>(session));
        }
    }

    [NonPersistent]
    public abstract class Stammdatum : DBEntity
    {
        protected Stammdatum(Session session) : base(session)
        {
        }
    }

    /// <summary>Lives in the in-memory data layer only.</summary>
    [InMemoryEntity]
    [Persistent("Diagnose")]
    public class Diagnose : Stammdatum
    {
        private string code;

        public Diagnose(Session session) : base(session)
        {
        }

        public string Code { get => code; set => SetPropertyValue(nameof(Code), ref code, value); }
    }
}
