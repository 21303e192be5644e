/*
 * Extension methods that register validation rules for single properties of an object and evaluate
 * them. Rules live in a dictionary from property name to a list of rules, obtained through
 * ISupportValidationInternal.GetValidationRules. The add methods create a list the first time a
 * name is used and append to it after that. The query methods filter rules by the object's
 * ExecutionContext, treat an empty property name as all properties, and report objects without the
 * internal interface or dictionary as valid. ValidateObject gathers errors through the object's
 * own GetValidationErrors member and raises a ValidationRuleException when there are any.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Validation = sytevel.Common.Data.Validation;

namespace sytevel.Common
{
    public static class ValidationExtensions
    {
        #region Operations

        /// <summary>
        /// Prüft die Validierungsregeln des Objekts und löst bei Fehlern eine <see cref="ValidationRuleException"/> aus.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static void ValidateObject(this ISupportValidate objectToValidate)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            // The messages are joined as in CheckObjectDeletionRules: one per line, with the
            // object description after a blank line.
            var errors = objectToValidate.GetValidationErrors(string.Empty);

            if(errors.Any())
            {
                var description = string.Join(Environment.NewLine, errors);

                var objectViolationDescription = objectToValidate.GetRuleViolationObjectDescription();
                if(!string.IsNullOrEmpty(objectViolationDescription))
                {
                    description += Environment.NewLine + Environment.NewLine + objectViolationDescription;
                }

                throw new ValidationRuleException(objectToValidate, description);
            }
        }

        /// <summary>
        /// Fügt eine Validierungsregel für das Objekt hinzu.
        /// </summary>
        public static void AddValidationRule(this ISupportValidate objectToValidate, string propertyName, Func<string> validationFunction, ExecutionContext executionContext = ExecutionContext.Frontend)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            if(!objectToValidate.IsInstanceOf<ISupportValidationInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' implementiert das Interface '{typeof(ISupportValidationInternal)}' nicht.");
            }

            var validationRules = ((ISupportValidationInternal)objectToValidate).GetValidationRules();
            if(validationRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' hat kein Dictionary für die Validierungsregeln.");
            }

            // Rules on the same property accumulate in its list and are never replaced.
            if(validationRules.TryGetValue(propertyName, out var rules))
            {
                // The string-returning overload wraps the function in an ExtendedValidationRule
                // keyed by propertyName.
                var validationRule = new Validation.ExtendedValidationRule(propertyName, validationFunction, executionContext);
                rules.Add(validationRule);
            }
            else
            {
                // For a new name a list is created and registered with TryAdd, and the rule is
                // appended only if TryAdd returns true; otherwise this call adds no rule.
                rules = new List<IValidationRule>();
                if(validationRules.TryAdd(propertyName, rules))
                {
                    var validationRule = new Validation.ExtendedValidationRule(propertyName, validationFunction, executionContext);
                    rules.Add(validationRule);
                }
            }
        }

        /// <summary>
        /// Fügt eine Validierungsregel für das Objekt hinzu.
        /// </summary>
        public static void AddValidationRule(this ISupportValidate objectToValidate, string propertyName, Func<bool> validationFunction, Func<string> messageFunction, ExecutionContext executionContext = ExecutionContext.Frontend)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            if(!objectToValidate.IsInstanceOf<ISupportValidationInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' implementiert das Interface '{typeof(ISupportValidationInternal)}' nicht.");
            }

            var validationRules = ((ISupportValidationInternal)objectToValidate).GetValidationRules();
            if(validationRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' hat kein Dictionary für die Validierungsregeln.");
            }

            if(validationRules.TryGetValue(propertyName, out var rules))
            {
                // This overload pairs a bool condition with a message function in a
                // ValidationRule.
                var validationRule = new Validation.ValidationRule(propertyName, validationFunction, messageFunction, executionContext);
                rules.Add(validationRule);
            }
            else
            {
                rules = new List<IValidationRule>();
                if(validationRules.TryAdd(propertyName, rules))
                {
                    var validationRule = new Validation.ValidationRule(propertyName, validationFunction, messageFunction, executionContext);
                    rules.Add(validationRule);
                }
            }
        }

        /// <summary>
        /// Fügt eine Validierungsregel für das Objekt hinzu.
        /// </summary>
        public static void AddValidationRules(this ISupportValidate objectToValidate, IEnumerable<IValidationRule> validationRules)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            // The interface is checked before the argument, so an object without
            // ISupportValidationInternal throws InvalidOperationException even when
            // validationRules is null.
            if(!objectToValidate.IsInstanceOf<ISupportValidationInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' implementiert das Interface '{typeof(ISupportValidationInternal)}' nicht.");
            }

            if(validationRules == null)
            {
                throw new ArgumentNullException(nameof(validationRules));
            }

            var objectValidationRules = ((ISupportValidationInternal)objectToValidate).GetValidationRules();
            if(objectValidationRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{objectToValidate}' vom Typ '{objectToValidate.GetType()}' hat kein Dictionary für die Validierungsregeln.");
            }

            // Each rule is filed under its own PropertyName. For example, rules for Name, Name and
            // Age end up as two entries in the Name list and one in the Age list.
            foreach(var validationRule in validationRules)
            {
                if(objectValidationRules.TryGetValue(validationRule.PropertyName, out var rules))
                {
                    rules.Add(validationRule);
                }
                else
                {
                    rules = new List<IValidationRule>();
                    if(objectValidationRules.TryAdd(validationRule.PropertyName, rules))
                    {
                        rules.Add(validationRule);
                    }
                }
            }
        }

        /// <summary>
        /// Fügt eine Validierungsregel für die angegebene Eigenschaft hinzu.
        /// </summary>
        public static void AddRequiredRule(this ISupportValidate objectToValidate, string propertyName, bool allowEmptyStrings = false, ExecutionContext executionContext = ExecutionContext.Frontend)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            // An empty name is rejected with ArgumentNullException as well, not only null.
            if(string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Type.GetProperty with only a name finds public properties. The PropertyInfo is
            // captured by the closures below, so the property is read each time the rule is
            // evaluated, not now.
            var propertyInfo = objectToValidate.GetType().GetProperty(propertyName);

            if(propertyInfo == null)
            {
                throw new InvalidOperationException($"Das Objekt vom Typ '{objectToValidate.GetType()}' hat keine Eigenschaft mit dem Namen '{propertyName}'.");
            }

            // The condition returns true when the value counts as missing: for a string property
            // without allowEmptyStrings both null and empty count, otherwise only null.
            if(propertyInfo.PropertyType == typeof(string) && !allowEmptyStrings)
            {
                AddValidationRule(objectToValidate, propertyName, () => string.IsNullOrEmpty((string)propertyInfo.GetValue(objectToValidate)), () => "Die Angabe eines Wertes für '" + propertyName + "' ist erforderlich.", executionContext);
            }
            else
            {
                // GetValue boxes a non-nullable value type, so for an int property this condition
                // is always false, while an int? property holding null makes it true.
                AddValidationRule(objectToValidate, propertyName, () => propertyInfo.GetValue(objectToValidate) == null, () => "Die Angabe eines Wertes für '" + propertyName + "' ist erforderlich.", executionContext);
            }
        }

        /// <summary>
        /// Ermittelt alle Validierungsregeln die zu einem Validierungsfehler für die angegebene Eigenschaft führen.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<string> GetPropertyValidationErrors(this ISupportValidate objectToValidate, string propertyName)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            // Only null is rejected here; an empty name is accepted and selects the rules of every
            // property below.
            if(propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            IEnumerable<string> errors = new List<string>();

            if(objectToValidate.IsInstanceOf<ISupportValidationInternal>())
            {
                var rules = ((ISupportValidationInternal)objectToValidate).GetValidationRules();
                if(rules == null)
                {
                    return errors;
                }

                var currentExecutionContext = objectToValidate.ExecutionContext;

                if(!string.IsNullOrEmpty(propertyName))
                {
                    // A property name with no registered rules yields no errors.
                    if(rules.TryGetValue(propertyName, out var propertyRules))
                    {
                        var violations = propertyRules.Where(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()).Select(rule => rule.GetMessage());
                        // Union with the empty starting list also drops duplicate messages, so two
                        // failing rules with the same text yield it once. The result stays
                        // deferred until enumerated.
                        errors = errors.Union(violations);
                    }
                }
                else
                {
                    // With an empty name, the failing rules of all properties are flattened into
                    // one sequence.
                    var violations = rules.SelectMany(entry => entry.Value.Where(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()).Select(rule => rule.GetMessage()));
                    errors = errors.Union(violations);
                }
            }

            return errors;
        }

        /// <summary>
        /// Sieht nach ob die Regeln der angegebenen Eigenschaft validiert sind.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsValidProperty(this ISupportValidate objectToValidate, string propertyName)
        {
            if(objectToValidate == null)
            {
                throw new ArgumentNullException(nameof(objectToValidate));
            }

            if(propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // isNotValid turns true once an applicable rule fails. A property without rules, or an
            // object without the interface or dictionary, is reported valid.
            var isNotValid = false;

            if(objectToValidate.IsInstanceOf<ISupportValidationInternal>())
            {
                var rules = ((ISupportValidationInternal)objectToValidate).GetValidationRules();
                if(rules == null)
                {
                    return true;
                }

                var currentExecutionContext = objectToValidate.ExecutionContext;

                if(!string.IsNullOrEmpty(propertyName))
                {
                    if(rules.TryGetValue(propertyName, out var propertyRules))
                    {
                        isNotValid = propertyRules.Any(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid());
                    }
                }
                else
                {
                    // An empty name checks every property and stops at the first failing
                    // applicable rule.
                    isNotValid = rules.Any(entry => entry.Value.Any(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()));
                }
            }

            return !isNotValid;
        }

        public static IEnumerable<string> GetValidationErrors(this IEnumerable<ISupportValidate> objectsToValidate)
        {
            // Each object's errors come from its own GetValidationErrors member with an empty
            // name. SelectMany keeps duplicates across objects, and ToList evaluates everything at
            // once.
            return objectsToValidate.ToList().SelectMany(lv => lv.GetValidationErrors(string.Empty)).Select(error => error).ToList();
        }

        public static string GetValidationErrorsText(this IEnumerable<ISupportValidate> objectsToValidate)
        {
            var errors = objectsToValidate.ToList().SelectMany(lv => lv.GetValidationErrors(string.Empty)).Select(error => error).ToList();

            // Errors are separated by blank lines, and no errors give an empty string.
            return string.Join(Environment.NewLine + Environment.NewLine, errors);
        }

        #endregion
    }
}
