/*
 * Persists one classification entry of an appointment: a KTL reference stored by its identity
 * string, a duration and a default flag. The persistent ClassificationIdentity and the
 * non-persistent Classification are kept in step by two change handlers. Every read of
 * Classification re-resolves the KTL from the session, first creating a KTLContext when the
 * session holds none. BuildMetadata adds a rule that the durations of all classifications on the
 * owning Appointment may not add up to more than its Duration. A changed Duration that passes this
 * rule revalidates the Appointment.
 */
#region

using DevExpress.Xpo;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Daten.Terminplanung;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;
using System.Linq;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
  [Persistent("AppointmentClassification")]
  public class AppointmentClassification : SchedulerEntity
  {
    #region Methoden

    /// <summary>
    /// Registers an instance rule on Duration that ignores its own value argument and checks the
    /// whole sibling set, so once the total is too high it fails for whichever classification is
    /// validated. Example: durations casting to 2 and 3 on an appointment of Duration 4 sum to 5
    /// and fail; with no Appointment the rule passes.
    /// </summary>
    public static void BuildMetadata(XPMetadataBuilder<AppointmentClassification> builder)
    {
      ((PropertyMetadataBuilderGeneric<AppointmentClassification, ClassificationDuration, PropertyMetadataBuilder<AppointmentClassification, ClassificationDuration>>)builder.Property(x => x.Duration))
          .MatchesInstanceRule(
              (ClassificationDuration p, AppointmentClassification x) =>
              {
                if (x.Appointment != null)
                {
                  return !(x.Appointment.Classifications.Sum(ac => (int)ac.Duration) > x.Appointment.Duration);
                }
                else
                {
                  return true;
                }
              },
              (ClassificationDuration p, AppointmentClassification x) => string.Format("Die Gesamtdauer der Klassifikationen kann nicht höher als die Termindauer sein."));
    }

    #endregion Methoden

    private string classificationIdentity;
    private KTL classification;
    private ClassificationDuration duration;
    private bool? isDefault;
    private Appointment appointment;

    public AppointmentClassification(Session session) : base(session) { }

    [Persistent("Classification")]
    [Size(32)]
    public string ClassificationIdentity
    {
      get => classificationIdentity;
      set => SetPropertyValue(nameof(ClassificationIdentity), ref classificationIdentity, value);
    }

    /// <summary>
    /// Turns the stored identity into a KTL. The KTLContext must exist in the session before
    /// GetEntityByKey is asked for the KTL, and an empty identity clears the reference.
    /// </summary>
    protected void OnClassificationIdentityChanged()
    {
      if (!string.IsNullOrEmpty(ClassificationIdentity))
      {
        if (Session.GetEntityByKey<KTLContext>(typeof(KTLContext).FullName) == null)
        {
          new KTLContext(Session);
        }

        Classification = Session.GetEntityByKey<KTL>(ClassificationIdentity);
      }
      else
      {
        Classification = null;
      }
    }

    [EntityContext(typeof(KTLContext))]
    [NonPersistent]
    public KTL Classification
    {
      // With a non-empty identity the cached field is overwritten on every read; with an empty
      // one, whatever was last assigned through the setter is returned.
      get
      {
        if (!string.IsNullOrEmpty(ClassificationIdentity))
        {
          if (Session.GetEntityByKey<KTLContext>(typeof(KTLContext).FullName) == null)
          {
            new KTLContext(Session);
          }
          classification = Session.GetEntityByKey<KTL>(ClassificationIdentity);
        }

        return classification;
      }
      set => SetPropertyValue(nameof(Classification), ref classification, value);
    }

    /// <summary>
    /// Counterpart of OnClassificationIdentityChanged: it writes the KTL's UOID back so the
    /// persisted column follows the selection.
    /// </summary>
    protected void OnClassificationChanged()
    {
      if (Classification != null)
      {
        ClassificationIdentity = Classification.UOID;
      }
      else
      {
        ClassificationIdentity = null;
      }
    }

    [Persistent("Duration")]
    public ClassificationDuration Duration
    {
      get => duration;
      set => SetPropertyValue(nameof(Duration), ref duration, value);
    }

    [Persistent("IsDefault")]
    public bool? IsDefault
    {
      get => isDefault;
      set => SetPropertyValue(nameof(IsDefault), ref isDefault, value);
    }

    [Association]
    public Appointment Appointment
    {
      get => appointment;
      set => SetPropertyValue(nameof(Appointment), ref appointment, value);
    }

    /// <summary>
    /// Joins the KTL's UserKey with the duration's enum value, so "AB" and "2" give "AB2". The
    /// result is empty when no KTL resolves.
    /// </summary>
    public string GetClassificationCode()
    {
      string value = string.Empty;

      if (Classification != null)
      {
        value = $"{Classification.UserKey}{Duration.GetEnumValue()}";
      }

      return value;
    }

    protected override void OnLoaded()
    {
      if (IsDefault == true)
      {
        this.SetPropertyReadOnly(nameof(Classification), false);
      }
      else
      {
        this.SetPropertyReadOnly(nameof(Classification), false);
      }
      base.OnLoaded();
    }

    protected override void Default()
    {
      base.Default();

      Duration = ClassificationDuration.Z;
      IsDefault = false;
    }

    protected void OnDurationChanged()
    {
      // Revalidates the owning appointment only when the new duration passes its own rule;
      // nothing is revalidated while no Appointment is set.
      if (this.IsPropertyValid(nameof(Duration)))
      {
        this.Appointment?.Validate(true);
      }
    }

    protected override string GetCaption()
    {
      // Empty when no classification resolves.
      return $"{Classification?.UserKey}";
    }
  }
}
