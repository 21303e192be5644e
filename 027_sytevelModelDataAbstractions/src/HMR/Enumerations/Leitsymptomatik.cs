/*
 * Lists keine and the letters x, c, b and a, numbered 0 to 4 in that order.
 */
namespace sytevel.Model.Data.Abstractions.HMR.Enumerations
{
	public enum Leitsymptomatik
	{
		keine,
		x,
		c,
		b,
		a,
	}
}
