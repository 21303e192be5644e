/*
 * Runs the CreateCompany verb. It collects a company's register number, institution number,
 * address, prices, interval and terms from the command line. All fifteen values go to the
 * service's CreateCompany operation in declaration order. Only Register is required.
 */
using NLog;
using System;
using CommandLine;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("CreateCompany", false)]
	public class CreateCompanyOptions : CommonOptions
	{
		/// <summary>
		/// Each property carries both a positional index and a named switch. The Value indexes run
		/// from 0 to 14 in the same order as the service parameters.
		/// </summary>
		[Value(0)]
		[Option('r', "Register", Required = true, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Value(1)]
		[Option('i', "InstitutionNo", Required = false, HelpText = "Institutionskennzeichen")]
		public String InstitutionNo { get; set; }

		[Value(2)]
		[Option('c', "Caption", Required = false, HelpText = "Bezeichnung")]
		public String Caption { get; set; }

		/// <summary>
		/// When left unset, this holds 0, which is AccountType.None.
		/// </summary>
		[Value(3)]
		[Option('a', "AccountType", Required = false, HelpText = "AccountTyp (A/B)")]
		public AccountType AccountType { get; set; }

		[Value(4)]
		[Option('d', "DebitAccount", Required = false, HelpText = "Kundennummer")]
		public String DebitAccount { get; set; }

		[Value(5)]
		[Option('s', "Street", Required = false, HelpText = "Straße")]
		public String Street { get; set; }

		[Value(6)]
		[Option('z', "Zip", Required = false, HelpText = "Postleitzahl")]
		public String Zip { get; set; }

		[Value(7)]
		[Option('l', "City", Required = false, HelpText = "Ort")]
		public String City { get; set; }

		[Value(8)]
		[Option('m', "EMail", Required = false, HelpText = "E-Mail")]
		public String EMail { get; set; }

		/// <summary>
		/// BasicCharge, PricePerItem and Interval are value types. When omitted they stay 0 and are
		/// sent as 0 rather than as an absent value.
		/// </summary>
		[Value(9)]
		[Option('b', "BasicCharge", Required = false, HelpText = "Basispreis (Bsp: 75.00)")]
		public Decimal BasicCharge { get; set; }

		[Value(10)]
		[Option('p', "PricePerItem", Required = false, HelpText = "Preis pro Verordnung (Bsp: 0.75)")]
		public Decimal PricePerItem { get; set; }

		[Value(11)]
		[Option('v', "Interval", Required = false, HelpText = "Abrechnungsintervall")]
		public Int32 Interval { get; set; }

		[Value(12)]
		[Option('y', "PaymentTerm", Required = false, HelpText = "Zahlungskonditionen")]
		public String PaymentTerm { get; set; }

		/// <summary>
		/// When omitted, this stays DateTime.MinValue, because the type is not nullable.
		/// </summary>
		[Value(13)]
		[Option('x', "PredecessorExpiration", Required = false, HelpText = "Letzte Abrechnung beim bisherigen Rechenzentrum. (dd.MM.yyyy)")]
		public DateTime PredecessorExpiration { get; set; }

		[Value(14)]
		[Option('t', "CalendarType", Required = false, HelpText = "Kalendertyp (M/E/ME)")]
		public String CalendarType { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().CreateCompany(Register, InstitutionNo, Caption,
					AccountType, DebitAccount, Street, Zip, City, EMail,
					BasicCharge, PricePerItem, Interval, PaymentTerm, PredecessorExpiration,
					CalendarType);
			}
		}
	}
}
