/*
 * Groups Verordnungstyp values into fixed lookup arrays and answers membership questions with
 * them. Examples are whether a type is GKV, GUV, private or Rehasport, whether a co-payment
 * applies, which TA version string it maps to, and whether the payer's IK is used. Composite
 * checks reuse the single-set checks.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using sytevel.Common.Attributes;
using sytevel.Common.Enumerations;

namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
  public static class VerordnungstypExtensions
  {
    /// <summary>
    /// The arrays hold nullable values so that SingleOrDefault returns null exactly when the type
    /// is absent, which the checks below rely on.
    /// </summary>
    private static readonly Verordnungstyp?[] gkvHeilmittel = [Verordnungstyp.PhysiotherapieGKV, Verordnungstyp.ErgotherapieGKV, Verordnungstyp.LogopaedieGKV, Verordnungstyp.PodologieGKV, Verordnungstyp.ZahnarztGKV, Verordnungstyp.ErnaehrungstherapieGKV, Verordnungstyp.Muster13, Verordnungstyp.Muster14, Verordnungstyp.Muster16, Verordnungstyp.Muster18, Verordnungstyp.MusterZA];
    private static readonly Verordnungstyp?[] v13TA = [Verordnungstyp.Muster13, Verordnungstyp.Muster14, Verordnungstyp.Muster16, Verordnungstyp.Muster18, Verordnungstyp.MusterZA];
    private static readonly Verordnungstyp?[] v14TA = [Verordnungstyp.PhysiotherapieGKV, Verordnungstyp.ErgotherapieGKV, Verordnungstyp.LogopaedieGKV, Verordnungstyp.PodologieGKV, Verordnungstyp.ZahnarztGKV, Verordnungstyp.ErnaehrungstherapieGKV];
    /// <summary>
    /// This is the same array instance as gkvHeilmittel, so co-payment covers exactly the GKV
    /// remedy types and the Muster forms.
    /// </summary>
    private static readonly Verordnungstyp?[] zuzahlungspflichtig = gkvHeilmittel;
    private static readonly Verordnungstyp?[] guvHeilmittel = [Verordnungstyp.PhysiotherapieGUV, Verordnungstyp.ErgotherapieGUV];
    private static readonly Verordnungstyp?[] privatHeilmittel = [Verordnungstyp.Privat, Verordnungstyp.Beihilfe];
    private static readonly Verordnungstyp?[] selbstzahler = [Verordnungstyp.Selbstzahler];
    private static readonly Verordnungstyp?[] rehasport = { Verordnungstyp.RehasportGKV };
    private static readonly Verordnungstyp?[] grv = { Verordnungstyp.RehasportGRV };
    /// <summary>
    /// Unlike gkvHeilmittel, this set also contains RehasportGKV.
    /// </summary>
    private static readonly Verordnungstyp?[] gkv = [Verordnungstyp.PhysiotherapieGKV, Verordnungstyp.ErgotherapieGKV, Verordnungstyp.PodologieGKV, Verordnungstyp.ErnaehrungstherapieGKV, Verordnungstyp.LogopaedieGKV, Verordnungstyp.ZahnarztGKV, Verordnungstyp.RehasportGKV, Verordnungstyp.Muster13, Verordnungstyp.Muster14, Verordnungstyp.Muster16, Verordnungstyp.Muster18, Verordnungstyp.MusterZA];

    /// <summary>
    /// SingleOrDefault would throw if a type appeared twice in an array. Each array lists every
    /// value only once.
    /// </summary>
    public static bool IsZuzahlungspflichtig(this Verordnungstyp typ) => zuzahlungspflichtig.SingleOrDefault(e => e == typ) is not null;

    /// <summary>
    /// Returns "13" for the Muster forms, "14" for the GKV remedy types, and "00" for everything
    /// else, such as Privat or the GUV types.
    /// </summary>
    public static string GetVersionTA(this Verordnungstyp typ)
    {
      #region Version 13
      if (v13TA.SingleOrDefault(e => e == typ) is not null) return "13";
      #endregion
      #region Version 14
      if (v14TA.SingleOrDefault(e => e == typ) is not null) return "14";
      #endregion

      // The default value covers the GUV, Rehasport, private and self-payer types.
      return "00";
    }

    /// <summary>
    /// This is true for GKV remedies, GUV remedies and RehasportGKV, unless the type is also a
    /// self-payer, private or Beihilfe type. For example, PhysiotherapieGUV gives true and Privat
    /// gives false.
    /// </summary>
    public static bool UseRechnungsempfaengerIK(this Verordnungstyp typ) => (IsHeilmittelGKV(typ) || IsHeilmittelGUV(typ) || IsRehasport(typ)) && (!IsAuftragPrivat(typ) && !IsHeilmittelPrivat(typ));

    public static bool IsGKV(this Verordnungstyp typ) => gkv.SingleOrDefault(e => e == typ) is not null;

    public static bool IsHeilmittelGKV(this Verordnungstyp typ) => gkvHeilmittel.SingleOrDefault(e => e == typ) is not null;

    public static bool IsHeilmittelGUV(this Verordnungstyp typ) => guvHeilmittel.SingleOrDefault(e => e == typ) is not null;

    public static bool IsHeilmittelPrivat(this Verordnungstyp typ) => privatHeilmittel.SingleOrDefault(e => e == typ) is not null;

    public static bool IsRehasport(this Verordnungstyp typ) => rehasport.SingleOrDefault(e => e == typ) is not null;

    public static bool IsGRV(this Verordnungstyp typ) => grv.SingleOrDefault(e => e == typ) is not null;

    /// <summary>
    /// GUV here means only the two GUV remedy types.
    /// </summary>
    public static bool IsGUV(this Verordnungstyp typ) => IsHeilmittelGUV(typ);

    public static bool IsAuftragPrivat(this Verordnungstyp typ) => selbstzahler.SingleOrDefault(i => i == typ) is not null;

    /// <summary>
    /// Self-payer, Privat and Beihilfe all count as private.
    /// </summary>
    public static bool IsPrivat(this Verordnungstyp typ) => IsAuftragPrivat(typ) || IsHeilmittelPrivat(typ);
  }
}
