/*
 * Implementers must supply their ICD code strings and a TZalraviaDataLayer, each through a method.
 */
using sytevel.Core.bl.XPO.TZalravia.Database;
using System.Collections.Generic;

namespace sytevel.Service.SYREVAN.Abstractions
{
    public interface ISupportICD
    {
        IEnumerable<string> GetICDCodes();
        TZalraviaDataLayer GetDataLayer();
    }
}
