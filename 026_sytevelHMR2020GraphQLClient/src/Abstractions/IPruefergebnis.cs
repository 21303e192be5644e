/*
 * Read-only result of a check: an Id, a validity flag, the returned IMeldung entries and the
 * Protokoll lines as strings.
 */
using sytevel.Common.Data.Abstractions;
using System;
using System.Collections.Generic;

namespace sytevel.HMR2020.GraphQL.Client.Abstractions
{
    public interface IPruefergebnis
    {
        Guid Id { get; }

        bool IsGueltig { get; }

        IEnumerable<IMeldung> Meldungen { get; }

        IEnumerable<string> Protokoll { get; }
    }
}
