/*
 * Exposes the prescription header: person and address data, identifier strings such as KIK, VSNR,
 * Status, BSNR and LANR, a nullable Unfalltag and the Datum.
 */
using System;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface ISupportRezeptkopf :
		ISupportPerson,
		ISupportAdresse
	{
		string KIK { get; }

		string VSNR { get; }

		string Status { get; }

		string BSNR { get; }

		string LANR { get; } // 9-stellig

		DateTime? Unfalltag { get; }

		string SVNR { get; }

		string MSNR { get; }

		string BNR { get; } // Betriebsstättennnummer

		string BKZ { get; } // Begründungsnummer

		string Aktenzeichen { get; }

		DateTime Datum { get; } // Datum der Verordnung
	}
}
