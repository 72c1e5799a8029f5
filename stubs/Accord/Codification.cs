// Stand-in for Accord.NET, written for IXREMEX from its callers: a one-column codebook (labels to codes
// 0..n-1 in order of first appearance, and back) and Matrix.DistinctCount.
using System;
using System.Collections.Generic;

namespace Accord.Statistics.Filters
{
    [Serializable]
    public class Codification
    {
        private readonly string columnName;
        private readonly List<string> symbols = new List<string>();
        private readonly Dictionary<string, int> codes = new Dictionary<string, int>();

        public Codification(string columnName, string[] values)
        {
            this.columnName = columnName;
            foreach (var value in values)
                if (!codes.ContainsKey(value))
                {
                    codes.Add(value, symbols.Count);
                    symbols.Add(value);
                }
        }

        /// <summary>
        /// columnName is ignored here; Accord picks the column by this name.
        /// </summary>
        public int[] Translate(string columnName, string[] values) => Array.ConvertAll(values, v => codes[v]);

        public string Translate(string columnName, int code) => symbols[code];
    }
}

namespace Accord.Math
{
    public static class Matrix
    {
        public static int DistinctCount<T>(T[] values) => new HashSet<T>(values).Count;
    }
}
