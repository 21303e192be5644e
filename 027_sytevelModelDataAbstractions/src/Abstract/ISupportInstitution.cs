/*
 * Exposes an institution's IK and two name lines, all read-only strings.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportInstitution
	{
		string IK { get; }

		string Name1 { get; }

		string Name2 { get; }
	}
}
