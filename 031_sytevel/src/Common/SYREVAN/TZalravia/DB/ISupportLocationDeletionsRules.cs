/*
 * Combines several deletion-rule, read-only, execution-context and rule-violation description
 * interfaces, and adds one method that returns deletion rules grouped in a concurrent dictionary
 * keyed by string. The attributes hide the interface from designers and editor completion.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.SYREVAN.TZalravia.DB
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public interface ISupportLocationDeletionsRules : ISupportDeletionRulesInternal, ISupportCheckDeletionRules, ISupportIsReadOnly, ISupportExecutionContext,
        ISupportRuleViolationObjectDescription
    {
        ConcurrentDictionary<string, IList<IDeletionRule>> GetLocationDeletionRules();
    }
}
