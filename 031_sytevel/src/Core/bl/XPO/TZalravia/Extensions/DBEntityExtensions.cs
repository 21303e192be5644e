/*
 * Provides entity extension methods for three jobs: resolving and storing object references kept
 * as three holders (the cached object, its ClassID and its UOID), looking up location data through
 * the TZalravia data layer, and registering and checking deletion rules for each location. The
 * rules live in a concurrent dictionary keyed by location identity, which each object hands out
 * through GetLocationDeletionRules. AddLocatioDeletionRule writes to that dictionary.
 * GetObjectLocationDeletionRulesViolations reads it and keeps only rules whose execution context
 * fits the object's current one, and CheckObjectLocationDeletionRules turns any violations into an
 * exception.
 */
namespace sytevel.Core.bl.XPO.TZalravia.Extensions {
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;

  using DevExpress.Xpo;

  using sytevel.Common.Data.Abstractions;
  using sytevel.Common.Data.Enumerations;
  using sytevel.Common.Data.Validation;
  using sytevel.Common.Core.Xpo;
  using sytevel.Common.Core.Xpo.Extensions;
  using sytevel.Common.SYREVAN.TZalravia.DB;

  using sytevel.Core.bl.XPO.TZalravia.Database;
  using sytevel.Core.bl.XPO.TZalravia.DB;


  /// <summary>   Extensionklasse bzw. erweiterungentitäts. </summary>
  public static class DBEntityExtensions {
    public static string GetLocationUserKeyById<T>(this T entity, string locationIdentity) where T : DB.DBEntity {
      // The lookup result is dereferenced directly, so if GetEntityByKey yields null this throws
      // NullReferenceException.
      return XpoExtensions.GetEntityByKey<Location>(entity.Session, locationIdentity, false).UserKey;
    }

    /// <summary>
    /// Loads the object only when nothing is cached and both IDs are non-empty, by mapping the
    /// class ID to a type and fetching that key from the entity's session. Otherwise it returns the
    /// cached holder as is, which may be null. The loaded object is not written back into
    /// propertyValueHolder, so later calls repeat the lookup.
    /// </summary>
    public static T GetPropertyValue<T>(this T entity, ref T propertyValueHolder, ref string propertyClassIDValueHolder, ref string propertyIDValueHolder ) where T : DB.DBEntity {
      T result = default(T);
	    try {
        if (propertyValueHolder == null && !string.IsNullOrEmpty(propertyClassIDValueHolder) && !string.IsNullOrEmpty(propertyIDValueHolder)) {
          Type entityClassType = ((sytevel.Common.Core.Xpo.IEntity)entity).GetDataLayer<TZalraviaDataLayer>().GetClassType(propertyClassIDValueHolder);
          // The `as` cast gives null, rather than throwing, when the loaded object is not a T.
          result = entity.Session.GetObjectByKey(entityClassType, propertyIDValueHolder) as T;
        } else {
          result = propertyValueHolder;
        }
      } catch (Exception) {
	      throw;
	    }
	    return result;
    }

    public static void SetPropertyValue<T>(this T entity, string propertyName, ref T propertyValueHolder, ref string propertyClassIDValueHolder, ref string propertyIDValueHolder, T value ) where T : DB.DBEntity {
      try {
        // Both sides are cast to object so the comparison checks reference identity. An update
        // also happens when the same instance is assigned again but its UOID no longer matches the
        // stored ID: with a stored ID of "1" and UOID now "2", the ID is refreshed to "2" and a
        // change is raised. Assigning null over null changes nothing.
        if ((object)propertyValueHolder != (object)value || (propertyValueHolder != null && propertyIDValueHolder != propertyValueHolder.UOID)) {
          propertyValueHolder = value;
          if (propertyValueHolder != null) {
            propertyClassIDValueHolder = propertyValueHolder.ClassID;
            propertyIDValueHolder = propertyValueHolder.UOID;
          } else {
            // Clearing both IDs keeps GetPropertyValue from reloading the previous object.
            propertyClassIDValueHolder = null;
            propertyIDValueHolder = null;
          }
          ((XPBaseEntity)entity).RaisePropertyChanged(propertyName);
        }
      } catch (Exception) {
        throw;
      }
    }

    public static UnitOfWork GetLocationUnitOfWork(this ITZalraviaEntity enttiy, string locationIdentiy) {
      // The entity must also be an IEntity, or this cast throws InvalidCastException.
      return ((sytevel.Common.Core.Xpo.IEntity)enttiy).GetDataLayer<TZalraviaDataLayer>().GetDefaultLocationUnitOfWorkById(locationIdentiy);
    }

    /// <summary>   Fügt die spezielle Lokationslöschregel für ein Objekt hinzu. </summary>
    /// <param name="objectToCheck">                  Der Auslöser dieser Methode. </param>
    /// <param name="locationIdentity">               Identitaetsvariable des Standortes. </param>
    /// <param name="deletionRuleFunction">           Löschregelfunktion. </param>
    /// <param name="messageFunction">                Nachrichtenfunktion. </param>
    /// <param name="executionContext">               (optional) Kontext der Ausführung. </param>
    public static void AddLocatioDeletionRule(this ISupportLocationDeletionsRules objectToCheck, string locationIdentity, Func<bool> deletionRuleFunction, Func<string> messageFunction, ExecutionContext executionContext = ExecutionContext.Service) {
      if (objectToCheck == null) {
        throw new ArgumentNullException(nameof(objectToCheck));
      }
      if (!objectToCheck.IsInstanceOf(typeof(ISupportLocationDeletionsRules))) {
        throw new InvalidOperationException(string.Format("Das Objekt '{0}' vom Typ '{1}' implementiert das Interface '{2}' nicht.", objectToCheck, objectToCheck.GetType(), typeof(ISupportLocationDeletionsRules)));
      }
      // The object owns this dictionary. A null value is an error here, whereas
      // GetObjectLocationDeletionRulesViolations treats null as "no violations".
      ConcurrentDictionary<string, IList<IDeletionRule>> rules = objectToCheck.GetLocationDeletionRules();
      if (rules == null) {
        throw new InvalidOperationException(string.Format("Das Objekt '{0}' vom Typ '{1}' hat keine Auflistung für die Löschregeln.", objectToCheck, objectToCheck.GetType()));
      }
      IList<IDeletionRule> ruleList;
      // A location that already has a list gets the rule appended. For a location seen for the
      // first time, a new list is created and the rule goes in only if TryAdd stored that list.
      if (rules.TryGetValue(locationIdentity, out ruleList)) {
        // The rule pairs a validity check with a message function and the execution context in
        // which it applies.
        DeletionRule rule = new DeletionRule(deletionRuleFunction, messageFunction, executionContext) {  };
        ruleList.Add(rule);
      } else {
        ruleList = new List<IDeletionRule>();
        if (rules.TryAdd(locationIdentity, ruleList)) {
          DeletionRule rule = new DeletionRule(deletionRuleFunction, messageFunction, executionContext) {  };
          ruleList.Add(rule);
        }
      }
    }

    /// <summary>   Fügt die spezielle Lokationslöschregel für ein Objekt hinzu. </summary>
    /// <param name="objectToCheck">                  Der Auslöser dieser Methode. </param>
    /// <param name="locationIdentity">               Identitaetsvariable des Standortes. </param>
    /// <param name="deletionRuleFunction">           Löschregelfunktion. </param>
    /// <param name="executionContext">               (optional) Kontext der Ausführung. </param>
    public static void AddLocatioDeletionRule(this ISupportLocationDeletionsRules objectToCheck, string locationIdentity, Func<string> deletionRuleFunction, ExecutionContext executionContext = ExecutionContext.Service) {
      if (objectToCheck == null) {
        throw new ArgumentNullException(nameof(objectToCheck));
      }
      if (!objectToCheck.IsInstanceOf(typeof(ISupportLocationDeletionsRules))) {
        throw new InvalidOperationException(string.Format("Das Objekt '{0}' vom Typ '{1}' implementiert das Interface '{2}' nicht.", objectToCheck, objectToCheck.GetType(), typeof(ISupportLocationDeletionsRules)));
      }
      ConcurrentDictionary<string, IList<IDeletionRule>> rules = objectToCheck.GetLocationDeletionRules();
      if (rules == null) {
        throw new InvalidOperationException(string.Format("Das Objekt '{0}' vom Typ '{1}' hat keine Auflistung für die Löschregeln.", objectToCheck, objectToCheck.GetType()));
      }
      IList<IDeletionRule> ruleList;
      if (rules.TryGetValue(locationIdentity, out ruleList)) {
        ExtendedDeletionRule rule = new ExtendedDeletionRule(deletionRuleFunction, executionContext) {  };
        ruleList.Add(rule);
      } else {
        ruleList = new List<IDeletionRule>();
        if (rules.TryAdd(locationIdentity, ruleList)) {
          ExtendedDeletionRule rule = new ExtendedDeletionRule(deletionRuleFunction, executionContext) {  };
          ruleList.Add(rule);
        }
      }
    }

    /// <summary>   Überprüft alle XPO Löschregeln vor dem DBCore Ausführen des Löschvorgangs. </summary>
    /// <param name="objectToCheck">                  Der Auslöser dieser Methode ist eine Löschoperation. </param>
    /// <param name="locationIdentity">               Standortidentität. </param>
    /// <exception cref="ArgumentNullException">      Thrown when objectToCheck parameter is <c>null</c>. </exception>
    /// <exception cref="InvalidOperationException">  Wenn die Operation nicht zugelassen ist! Thrown when the requested operation is invalid. </exception>
    internal static void CheckObjectLocationDeletionRules(this ISupportLocationDeletionsRules objectToCheck, string locationIdentity) {
      // Returns silently when there are no violations. Otherwise it throws one exception whose
      // message is every violation message joined by newlines.
      if (objectToCheck == null) {
        throw new ArgumentNullException(nameof(objectToCheck));
      }
      // The sequence is lazy, so Any() and string.Join each evaluate the rules, and IsValid and
      // GetMessage may run twice.
      IEnumerable<string> error = objectToCheck.GetObjectLocationDeletionRulesViolations(locationIdentity);
      if (error.Any()) {
        throw new InvalidOperationException(string.Join(Environment.NewLine, error));
      }
    }

    /// <summary>
    /// A rule counts as violated when its ExecutionContext is less than or equal to the object's
    /// current context and IsValid() returns false. For example, a location holding one valid rule
    /// and one invalid rule, both with context at or below the current one, yields one message. A
    /// null or empty location checks the rules of every location.
    /// </summary>
    internal static IEnumerable<string> GetObjectLocationDeletionRulesViolations(this ISupportLocationDeletionsRules objectToCheck, string locationIdentity) {
      if (objectToCheck == null) {
        throw new ArgumentNullException(nameof(objectToCheck));
      }
      IEnumerable<string> violations = new List<string>();
      // If this check fails, the empty list is returned.
      if (objectToCheck.IsInstanceOf(typeof(ISupportLocationDeletionsRules))) {
        var rules = objectToCheck.GetLocationDeletionRules();
        if (rules == null) {
          return violations;
        }
        // The object must also implement ISupportExecutionContext, or this cast throws
        // InvalidCastException.
        var currentExecutionContext = ((ISupportExecutionContext)objectToCheck).ExecutionContext;
        if (!string.IsNullOrEmpty(locationIdentity)) {
          IList<IDeletionRule> ruleLists;
          // A location with no entry yields no violations.
          if (rules.TryGetValue(locationIdentity, out ruleLists)) {
            violations = ruleLists.Where(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()).Select(rule => rule.GetMessage());
          }
        } else {
          violations = rules.SelectMany(entry => (entry.Value).Where(rule => rule.ExecutionContext <= currentExecutionContext && !rule.IsValid()).Select(rule => rule.GetMessage()));
        }
      }
      return violations;
    }

  }
}
