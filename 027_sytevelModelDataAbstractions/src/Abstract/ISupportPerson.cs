/*
 * Exposes a person's Name and Vorname, a nullable Geburtsdatum and a Geschlecht value.
 */
using System;
using sytevel.Model.Data.Abstractions.Abstract.Enumerations;

namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportPerson
	{
		string Name { get; }

		string Vorname { get; }

		DateTime? Geburtsdatum { get; }

		Geschlecht Geschlecht { get; }
	}
}
