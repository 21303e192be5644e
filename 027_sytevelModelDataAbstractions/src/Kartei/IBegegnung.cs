/*
 * Describes one encounter as an entity on the timeline, linking the patient card, a Verordnung and
 * its ILeistung list, timed by Beginn, Dauer and a nullable Ende.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface IBegegnung : IEntity, IInput, ISupportTimelineElement
	{
		IKarteikarte Patient { get; }

		Guid BehandlerId { get; } // Mitarbeiter

		DateTime Beginn { get; }

		TimeSpan Dauer { get; }

		DateTime? Ende { get; }

		IList<ILeistung> Leistungen { get; }

		IVerordnung Verordnung { get; }

		string Bemerkung { get; }

		string Leistungserbringergruppe { get; }
	}
}
