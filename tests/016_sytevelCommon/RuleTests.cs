using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using sytevel.Common;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;
using Xunit;

namespace sytevel.Tests.Rules
{
    public class RuleTests
    {
        /// <summary>An entity wired to the rule extensions the way the XPO base entity does it.</summary>
        private sealed class Patient : ISupportValidate, ISupportValidationInternal, ISupportCheckDeletionRules, ISupportDeletionRulesInternal
        {
            private readonly ConcurrentDictionary<string, IList<IValidationRule>> _validationRules = new ConcurrentDictionary<string, IList<IValidationRule>>();
            private readonly IList<IDeletionRule> _deletionRules = new List<IDeletionRule>();

            public string Name { get; set; }
            public int Alter { get; set; }
            public ExecutionContext ExecutionContext { get; set; } = ExecutionContext.NotDefined;

            public void Validate() => this.ValidateObject();
            public IEnumerable<string> GetValidationErrors(string propertyName) => this.GetPropertyValidationErrors(propertyName);
            public bool IsValid(string propertyName) => this.IsValidProperty(propertyName);
            public void CheckDeletionRules() => this.CheckObjectDeletionRules();
            public IEnumerable<string> GetDeletionRulesViolations() => this.GetObjectDeletionRulesViolations();
            public bool CanBeDeleted() => this.CanObjectBeDeleted();
            public bool IsReadOnly() => false;
            public string GetRuleViolationObjectDescription() => "Patient " + Name;
            public ConcurrentDictionary<string, IList<IValidationRule>> GetValidationRules() => _validationRules;
            public IList<IDeletionRule> GetDeletionRules() => _deletionRules;
        }

        [Fact]
        public void Validation_rule_fails_then_passes()
        {
            var patient = new Patient();
            patient.AddRequiredRule(nameof(Patient.Name));
            patient.AddValidationRule(nameof(Patient.Alter), () => patient.Alter < 0, () => "Alter darf nicht negativ sein.");
            patient.Alter = -1;

            Assert.False(patient.IsValid(nameof(Patient.Name)));
            var exception = Assert.Throws<ValidationRuleException>(() => patient.Validate());
            var lines = exception.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(4, lines.Length);
            Assert.Contains("Die Angabe eines Wertes für 'Name' ist erforderlich.", lines);
            Assert.Contains("Alter darf nicht negativ sein.", lines);
            Assert.Equal("Patient ", lines[3]);
            Assert.Equal("ValidationRuleException", exception.Data["ExceptionType"]);

            patient.Name = "Muster";
            patient.Alter = 40;
            patient.Validate();
            Assert.Empty(patient.GetValidationErrors(string.Empty));
        }

        [Fact]
        public void Rule_runs_only_when_its_context_fits_the_object()
        {
            var patient = new Patient { ExecutionContext = ExecutionContext.Frontend };
            patient.AddValidationRules(new[] { new sytevel.Common.Data.Validation.ValidationRule(nameof(Patient.Name), () => patient.Name == null, () => "Name fehlt.", ExecutionContext.Save) });

            Assert.True(patient.IsValid(string.Empty));
            patient.ExecutionContext = ExecutionContext.NotDefined;
            Assert.Equal(new[] { "Name fehlt." }, patient.GetValidationErrors(nameof(Patient.Name)));
        }

        [Fact]
        public void Deletion_rule_blocks_delete()
        {
            var patient = new Patient { Name = "Muster" };
            var hasOpenInvoices = true;
            patient.AddDeletionRule(() => hasOpenInvoices, () => "Es gibt offene Rechnungen.");
            patient.AddDeletionRule(() => string.Empty);

            Assert.False(patient.CanBeDeleted());
            var exception = Assert.Throws<DeletionRuleException>(() => patient.CheckDeletionRules());
            Assert.StartsWith("Es gibt offene Rechnungen." + Environment.NewLine + Environment.NewLine + "Patient Muster", exception.Message);

            hasOpenInvoices = false;
            Assert.True(patient.CanBeDeleted());
        }
    }
}
