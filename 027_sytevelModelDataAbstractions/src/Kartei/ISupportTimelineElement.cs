/*
 * Lets an element name its timeline column; the TimelineColumn enum, numbered 0 to 2, is declared
 * here in the nested Enumerations namespace.
 */
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface ISupportTimelineElement
	{
		TimelineColumn TimelineColumn { get; }
	}

	namespace Enumerations
	{
		// Spaltenbelegung in der Timeline
		public enum TimelineColumn
		{
			Left = 0,
			Middle = 1,
			Right = 2
		}
	}
}
