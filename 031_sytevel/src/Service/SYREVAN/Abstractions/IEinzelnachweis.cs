/*
 * Read-only contract that pairs a date with a text.
 */
using System;

namespace sytevel.Service.SYREVAN.Abstractions
{
    public interface IEinzelnachweis
    {

        #region Public Properties

        DateTime Datum { get; }

        string Begruendung { get; }

        #endregion Public Properties
    }
}
