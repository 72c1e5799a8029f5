// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// only the Matrix.DistinctCount helper that DecisionTreeCreator uses to count result classes.
using System;
using System.Collections.Generic;

namespace Accord.Math
{
    public static class Matrix
    {
        /// <summary>Number of distinct values in the array (null counts as one value).</summary>
        public static int DistinctCount<T>(T[] values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            return new HashSet<T>(values).Count;
        }
    }
}
