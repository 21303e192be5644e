/*
 * Describes an entity that ties an IKarteikarte Patient to a period from Von to Bis.
 */
using System;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface IBefreiung : IEntity, IInput
	{
		IKarteikarte Patient { get; }

		DateTime Von { get; }

		DateTime Bis { get; }
	}
}
