/*
 * Entity holding a ReferenzId Guid, a Meldungsstufe, an integer Nummer and a Text.
 */
using System;
using sytevel.Common.Enumerations;

namespace sytevel.Common.Data.Abstractions
{
   public interface IMeldung : IEntity
   {
      Guid ReferenzId { get; }

      Meldungsstufe Meldungsstufe { get; }

      int Nummer { get; }

      string Text { get; }
   }
}
