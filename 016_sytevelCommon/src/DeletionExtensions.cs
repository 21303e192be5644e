/*
 * Extension methods that attach deletion rules to an object and evaluate them before a delete.
 * Rules are kept in the collection the object exposes through
 * ISupportDeletionRulesInternal.GetDeletionRules. The AddDeletionRule overloads append to that
 * collection. CanObjectBeDeleted and GetObjectDeletionRulesViolations read it and consider only
 * rules whose ExecutionContext does not exceed the object's current one. CheckObjectDeletionRules
 * instead takes the violations from the object's own GetDeletionRulesViolations member and turns a
 * non-empty result into a DeletionRuleException, while the collection helpers flatten the
 * violations of many objects into a list or a text.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Validation = sytevel.Common.Data.Validation;

namespace sytevel.Common
{
    public static class DeletionExtensions
    {
        #region Operations

        /// <summary>
        /// Prüft die Löschregeln des Objekts und löst bei Verletzungen eine <see cref="DeletionRuleException"/> aus.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static void CheckObjectDeletionRules(this ISupportCheckDeletionRules objectToCheck)
        {
            if(objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            // The result is enumerated twice, once by Any and again by string.Join below.
            var violations = objectToCheck.GetDeletionRulesViolations();

            if(violations.Any())
            {
                // Messages go one per line, and the object description, if any, follows after a
                // blank line: violations A and B plus description D give A, B, an empty line, then
                // D.
                var description = string.Join(Environment.NewLine, violations);

                var objectViolationDescription = objectToCheck.GetRuleViolationObjectDescription();
                if(!string.IsNullOrEmpty(objectViolationDescription))
                {
                    description += Environment.NewLine + Environment.NewLine + objectViolationDescription;
                }

                throw new DeletionRuleException(objectToCheck, description);
            }
        }

        /// <summary>
        /// Sieht nach ob sich das Objekt löschen läßt.
        /// </summary>
        /// <returns>True: das Objekt kann eliminiert werden. False: es sind Regeln verletzt.</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanObjectBeDeleted(this ISupportCheckDeletionRules objectToCheck)
        {
            if(objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            var canBeDeleted = false;

            // Objects without the internal rule interface, or with a null rule collection, count
            // as deletable.
            if(objectToCheck.IsInstanceOf<ISupportDeletionRulesInternal>())
            {
                var rules = ((ISupportDeletionRulesInternal)objectToCheck)?.GetDeletionRules();
                if(rules == null)
                {
                    return true;
                }

                var currentExecutionContext = objectToCheck.ExecutionContext;

                // canBeDeleted is true when at least one applicable rule fails, so the method
                // returns its negation. A rule applies when its ExecutionContext does not exceed
                // the object's current one.
                canBeDeleted = rules.Any(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid());
            }

            return !canBeDeleted;
        }

        /// <summary>
        /// Ermittelt alle Labels der Löschregel die zu einem Validierungsfehler geführt haben.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<string> GetObjectDeletionRulesViolations(this ISupportCheckDeletionRules objectToCheck)
        {
            if(objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            // Starting with an empty list means objects without the interface or without rules
            // yield no messages rather than null.
            IEnumerable<string> violations = new List<string>();

            if (objectToCheck.IsInstanceOf<ISupportDeletionRulesInternal>())
            {
                var rules = ((ISupportDeletionRulesInternal)objectToCheck).GetDeletionRules();
                if(rules == null)
                {
                    return violations;
                }

                var currentExecutionContext = objectToCheck.ExecutionContext;

                // The query is deferred: IsValid and GetMessage run each time the result is
                // enumerated, so it reflects the object's state at that moment.
                violations = rules.Where(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()).Select(rule => rule.GetMessage());
            }

            return violations;
        }

        /// <summary>
        /// Fügt eine Löschregel für das Objekt hinzu.
        /// </summary>
        public static void AddDeletionRule(this ISupportCheckDeletionRules objectToCheck, Func<bool> deletionRuleFunction, Func<string> messageFunction, ExecutionContext executionContext = ExecutionContext.Frontend)
        {
            if(objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            // Unlike the checks above, adding requires both the internal interface and an existing
            // rule collection, and either missing throws InvalidOperationException.
            if(!objectToCheck.IsInstanceOf<ISupportDeletionRulesInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{objectToCheck}' vom Typ '{objectToCheck.GetType()}' implementiert das Interface '{typeof(ISupportDeletionRulesInternal)}' nicht.");
            }

            var deletionRules = ((ISupportDeletionRulesInternal)objectToCheck).GetDeletionRules();
            if(deletionRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{objectToCheck}' vom Typ '{objectToCheck.GetType()}' hat keine Auflistung für die Löschregeln.");
            }

            // This overload pairs a bool condition with a separate message function in a
            // DeletionRule, and executionContext decides in which contexts the checks above
            // evaluate it.
            var deletionRule = new Validation.DeletionRule(deletionRuleFunction, messageFunction, executionContext);
            deletionRules.Add(deletionRule);
        }

        /// <summary>
        /// Fügt eine Löschregel für das Objekt hinzu.
        /// </summary>
        public static void AddDeletionRule(this ISupportCheckDeletionRules objectToCheck, Func<string> deletionRuleFunction, ExecutionContext executionContext = ExecutionContext.Frontend)
        {
            if(objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            if(!objectToCheck.IsInstanceOf<ISupportDeletionRulesInternal>())
            {
                throw new InvalidOperationException($"Das Objekt '{objectToCheck}' vom Typ '{objectToCheck.GetType()}' implementiert das Interface '{typeof(ISupportDeletionRulesInternal)}' nicht.");
            }

            var deletionRules = ((ISupportDeletionRulesInternal)objectToCheck).GetDeletionRules();
            if(deletionRules == null)
            {
                throw new InvalidOperationException($"Das Objekt '{objectToCheck}' vom Typ '{objectToCheck.GetType()}' hat keine Auflistung für die Löschregeln.");
            }

            // The single-function overload wraps a string-returning function in an
            // ExtendedDeletionRule.
            var deletionRule = new Validation.ExtendedDeletionRule(deletionRuleFunction, executionContext);
            deletionRules.Add(deletionRule);
        }

        public static IEnumerable<string> GetValidationErrors(this IEnumerable<ISupportCheckDeletionRules> objectsToCheck)
        {
            // The final ToList evaluates every object's violations at once, so later changes to
            // the objects do not alter the returned list. A null sequence throws
            // ArgumentNullException from the first ToList.
            return objectsToCheck.ToList().SelectMany(lv => lv.GetDeletionRulesViolations()).Select(error => error).ToList();
        }

        public static string GetValidationErrorsText(this IEnumerable<ISupportCheckDeletionRules> objectsToCheck)
        {
            var errors = objectsToCheck.ToList().SelectMany(lv => lv.GetDeletionRulesViolations()).Select(error => error).ToList();

            // Messages of all objects are separated by a blank line, and with no violations the
            // result is an empty string.
            return string.Join(Environment.NewLine + Environment.NewLine, errors);
        }

        #endregion
    }
}
