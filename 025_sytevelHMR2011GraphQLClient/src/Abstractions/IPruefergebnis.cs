/*
 * Read-only view of a check result with a Guid id, a validity flag, and nullable sequences of
 * messages and text protocol lines.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;

namespace sytevel.HMR2011.GraphQL.Client.Abstractions
{
    public interface IPruefergebnis
    {
        Guid Id { get; }
        Boolean IsGueltig { get; }
        IEnumerable<IMeldung>? Meldungen { get; }
        IEnumerable<String>? Protokoll { get; }
    }
}
