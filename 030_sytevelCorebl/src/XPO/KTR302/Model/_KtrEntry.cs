/*
 * Maps one row of the KTR302 table to an XPO object. The five key columns appear twice: once in
 * the KtrEntryKey struct marked as key, and again as separate properties, three of which are enums
 * converted through EnumStringValueConverter. The other properties hold names, address and contact
 * data, routing flags with their IK numbers, validity dates and import details. Every setter goes
 * through SetPropertyValue, so the session sees each change. The class is abstract and marked
 * NonPersistent, so it has no table of its own and its columns belong to a derived class.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using System;

namespace sytevel.Core.bl.XPO.KTR302.Model
{
    [NonPersistent]
    public abstract class _KtrEntry : XPLiteEntity
    {
        #region Schlüssel

        /// <summary>
        /// The key struct is a private field, so it needs Persistent explicitly to be mapped.
        /// </summary>
        [Key, Persistent]
        KtrEntryKey ktrEntryKey;

        /// <summary>
        /// Key exposes the struct read-only; the PersistentAlias lets queries name Key in place of
        /// the stored field.
        /// </summary>
        [PersistentAlias("ktrEntryKey")]
        public KtrEntryKey Key
        {
            get { return ktrEntryKey; }
        }

        #endregion Schlüssel

        /// <summary>
        /// BLAND is also the column of the key struct's Bundesland field; setting this property
        /// changes only bundesland, not the key struct in memory.
        /// </summary>
        Bundesland bundesland;
        [Persistent("BLAND")]
        [ValueConverter(typeof(EnumStringValueConverter<Bundesland>))]
        public Bundesland Bundesland
        {
            get { return bundesland; }
            set { SetPropertyValue<Bundesland>(nameof(Bundesland), ref bundesland, value); }
        }

        KV_Bezirk kvbezirk;
        /// <summary>
        /// Same column name as the key's four-character KV_Bezirk field.
        /// </summary>
        [Persistent("KVBEZIRK")]
        [ValueConverter(typeof(EnumStringValueConverter<KV_Bezirk>))]
        public KV_Bezirk KV_Bezirk
        {
            get { return kvbezirk; }
            set { SetPropertyValue<KV_Bezirk>(nameof(KV_Bezirk), ref kvbezirk, value); }
        }

        Abrechnungscode abrechnungscode;
        /// <summary>
        /// Same column name as the key's two-character Abrechnungscode field.
        /// </summary>
        [Persistent("ABRCODE")]
        [ValueConverter(typeof(EnumStringValueConverter<Abrechnungscode>))]
        public Abrechnungscode Abrechnungscode
        {
            get { return abrechnungscode; }
            set { SetPropertyValue<Abrechnungscode>(nameof(Abrechnungscode), ref abrechnungscode, value); }
        }

        string medium;
        /// <summary>
        /// Size(1) limits the column to one character, matching the key's Medium field.
        /// </summary>
        [Size(1), Persistent("MEDIUM")]
        public string Medium
        {
            get { return medium; }
            set { SetPropertyValue<string>(nameof(Medium), ref medium, value); }
        }

        string ik;
        /// <summary>
        /// Nine characters wide, like the IK_KTR, IK_Netz, IK_DAV, IK_Papier and IK_Organisation
        /// columns below.
        /// </summary>
        [Size(9), Persistent("IK")]
        public string IK
        {
            get { return ik; }
            set { SetPropertyValue<string>(nameof(IK), ref ik, value); }
        }

        string kurzbezeichnung;
        [Size(30), Persistent("KURZBEZ")]
        public string Kurzbezeichnung
        {
            get { return kurzbezeichnung; }
            set { SetPropertyValue<string>(nameof(Kurzbezeichnung), ref kurzbezeichnung, value); }
        }

        /// <summary>
        /// IsKTR, IsNetz, IsDAV and IsPapier each have a matching IK column further down; IsVKRP
        /// has none.
        /// </summary>
        bool isVKRP;
        [Persistent("ISVKRP")]
        public bool IsVKRP
        {
            get { return isVKRP; }
            set { SetPropertyValue<bool>(nameof(IsVKRP), ref isVKRP, value); }
        }

        bool isKTR;
        [Persistent("ISKTR")]
        public bool IsKTR
        {
            get { return isKTR; }
            set { SetPropertyValue<bool>(nameof(IsKTR), ref isKTR, value); }
        }

        bool isNetz;
        [Persistent("ISNETZ")]
        public bool IsNetz
        {
            get { return isNetz; }
            set { SetPropertyValue<bool>(nameof(IsNetz), ref isNetz, value); }
        }

        bool isDAV;
        [Persistent("ISDAV")]
        public bool IsDAV
        {
            get { return isDAV; }
            set { SetPropertyValue<bool>(nameof(IsDAV), ref isDAV, value); }
        }

        bool isPapier;
        [Persistent("ISPAPIER")]
        public bool IsPapier
        {
            get { return isPapier; }
            set { SetPropertyValue<bool>(nameof(IsPapier), ref isPapier, value); }
        }

        /// <summary>
        /// Both validity bounds are nullable and stored in date columns, so a null stores no bound
        /// and a time of day isn't part of the column type.
        /// </summary>
        DateTime? gueltigVon;
        [DbType("date"), Persistent("GUELTIGVON")]
        public DateTime? GueltigVon
        {
            get { return gueltigVon; }
            set { SetPropertyValue<DateTime?>(nameof(GueltigVon), ref gueltigVon, value); }
        }

        DateTime? gueltigBis;
        [DbType("date"), Persistent("GUELTIGBIS")]
        public DateTime? GueltigBis
        {
            get { return gueltigBis; }
            set { SetPropertyValue<DateTime?>(nameof(GueltigBis), ref gueltigBis, value); }
        }

        string ik_KTR;
        [Size(9), Persistent("IK_KTR")]
        public string IK_KTR
        {
            get { return ik_KTR; }
            set { SetPropertyValue<string>(nameof(IK_KTR), ref ik_KTR, value); }
        }

        string ik_Netz;
        [Size(9), Persistent("IK_NETZ")]
        public string IK_Netz
        {
            get { return ik_Netz; }
            set { SetPropertyValue<string>(nameof(IK_Netz), ref ik_Netz, value); }
        }

        string ik_DAV;
        [Size(9), Persistent("IK_DAV")]
        public string IK_DAV
        {
            get { return ik_DAV; }
            set { SetPropertyValue<string>(nameof(IK_DAV), ref ik_DAV, value); }
        }

        string ik_Papier;
        [Size(9), Persistent("IK_PAPIER")]
        public string IK_Papier
        {
            get { return ik_Papier; }
            set { SetPropertyValue<string>(nameof(IK_Papier), ref ik_Papier, value); }
        }

        /// <summary>
        /// Name1 to Name4 have widths 40, 60, 30 and 30.
        /// </summary>
        string name1;
        [Size(40), Persistent("NAME_1")]
        public string Name1
        {
            get { return name1; }
            set { SetPropertyValue<string>(nameof(Name1), ref name1, value); }
        }

        string name2;
        [Size(60), Persistent("NAME_2")]
        public string Name2
        {
            get { return name2; }
            set { SetPropertyValue<string>(nameof(Name2), ref name2, value); }
        }

        string name3;
        [Size(30), Persistent("NAME_3")]
        public string Name3
        {
            get { return name3; }
            set { SetPropertyValue<string>(nameof(Name3), ref name3, value); }
        }

        string name4;
        [Size(30), Persistent("NAME_4")]
        public string Name4
        {
            get { return name4; }
            set { SetPropertyValue<string>(nameof(Name4), ref name4, value); }
        }

        string strasse;
        [Size(30), Persistent("STRASSE")]
        public string Strasse
        {
            get { return strasse; }
            set { SetPropertyValue<string>(nameof(Strasse), ref strasse, value); }
        }

        /// <summary>
        /// Five characters wide.
        /// </summary>
        string plz;
        [Size(5), Persistent("PLZ")]
        public string PLZ
        {
            get { return plz; }
            set { SetPropertyValue<string>(nameof(PLZ), ref plz, value); }
        }

        string ort;
        [Size(25), Persistent("ORT")]
        public string Ort
        {
            get { return ort; }
            set { SetPropertyValue<string>(nameof(Ort), ref ort, value); }
        }

        string person;
        [Size(30), Persistent("PERSON")]
        public string Person
        {
            get { return person; }
            set { SetPropertyValue<string>(nameof(Person), ref person, value); }
        }

        string aufgabe;
        [Size(70), Persistent("AUFGABE")]
        public string Aufgabe
        {
            get { return aufgabe; }
            set { SetPropertyValue<string>(nameof(Aufgabe), ref aufgabe, value); }
        }

        string telefon;
        [Size(15), Persistent("TELEFON")]
        public string Telefon
        {
            get { return telefon; }
            set { SetPropertyValue<string>(nameof(Telefon), ref telefon, value); }
        }

        string telefax;
        [Size(15), Persistent("TELEFAX")]
        public string Telefax
        {
            get { return telefax; }
            set { SetPropertyValue<string>(nameof(Telefax), ref telefax, value); }
        }

        string datei;
        [Size(12), Persistent("DATEI")]
        public string Datei
        {
            get { return datei; }
            set { SetPropertyValue<string>(nameof(Datei), ref datei, value); }
        }

        string ik_Organisation;
        [Size(9), Persistent("IK_ORG")]
        public string IK_Organisation
        {
            get { return ik_Organisation; }
            set { SetPropertyValue<string>(nameof(IK_Organisation), ref ik_Organisation, value); }
        }

        string lfdNr;
        [Size(5), Persistent("LFDNR")]
        public string LfdNr
        {
            get { return lfdNr; }
            set { SetPropertyValue<string>(nameof(LfdNr), ref lfdNr, value); }
        }

        /// <summary>
        /// Datum is a date column, while Uhrzeit keeps the time separately as text of up to five
        /// characters.
        /// </summary>
        DateTime? datum;
        [Persistent("DATUM"), DbType("date")]
        public DateTime? Datum
        {
            get { return datum; }
            set { SetPropertyValue<DateTime?>(nameof(Datum), ref datum, value); }
        }

        string uhrzeit;
        [Size(5), Persistent("UHRZEIT")]
        public string Uhrzeit
        {
            get { return uhrzeit; }
            set { SetPropertyValue<string>(nameof(Uhrzeit), ref uhrzeit, value); }
        }

        string logDatei;
        [Size(11), Persistent("LOGDATEI")]
        public string LogDatei
        {
            get { return logDatei; }
            set { SetPropertyValue<string>(nameof(LogDatei), ref logDatei, value); }
        }

        string intern;
        [Size(9), Persistent("INTERN")]
        public string Intern
        {
            get { return intern; }
            set { SetPropertyValue<string>(nameof(Intern), ref intern, value); }
        }

        /// <summary>
        /// At 200 characters this is the widest text column in the entity.
        /// </summary>
        string eMail;
        [Size(200), Persistent("EMAIL")]
        public string EMail
        {
            get { return eMail; }
            set { SetPropertyValue<string>(nameof(EMail), ref eMail, value); }
        }

        /// <summary>
        /// Nullable date column, like GueltigVon and GueltigBis.
        /// </summary>
        DateTime? importDate;
        [DbType("date"), Persistent("IMPORTDATE")]
        public DateTime? ImportDate
        {
            get { return importDate; }
            set { SetPropertyValue<DateTime?>(nameof(ImportDate), ref importDate, value); }
        }

        /// <summary>
        /// XPO creates objects through a constructor that takes a Session; derived classes pass
        /// theirs on to XPLiteEntity.
        /// </summary>
        public _KtrEntry(Session session) : base(session) { }
    }
}
