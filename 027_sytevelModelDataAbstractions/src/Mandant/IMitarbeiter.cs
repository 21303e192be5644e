using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Mandant
{
	/// <summary>
	/// Staff member of a location (IStandort.Employees) who carries out appointments
	/// (ITermin.Mitarbeiter).
	/// </summary>
	public interface IMitarbeiter :
		IEntity,
		IInput,
		ISupportBezeichnung,
		ISupportAktiv,
		ISupportPerson
	{
	}
}
