// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// the comparison a tree node applies to its parent's attribute. The member order is relied upon
// by IXREMEX (it is cast to its own ComparisonKindEntity), so do not reorder.
using System;

namespace Accord.MachineLearning.DecisionTrees
{
    [Serializable]
    public enum ComparisonKind
    {
        None,
        Equal,
        NotEqual,
        GreaterThanOrEqual,
        GreaterThan,
        LessThan,
        LessThanOrEqual
    }
}
