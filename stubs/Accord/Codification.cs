// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// a one-column codebook that maps string labels to integer codes 0..n-1 (in order of first appearance) and back.
using System;
using System.Collections.Generic;

namespace Accord.Statistics.Filters
{
    [Serializable]
    public class Codification
    {
        private readonly string columnName;
        private readonly List<string> symbols = new List<string>();
        private readonly Dictionary<string, int> codes = new Dictionary<string, int>(StringComparer.Ordinal);

        public Codification(string columnName, string[] values)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            this.columnName = columnName;
            foreach (var value in values)
            {
                if (value == null)
                    throw new ArgumentException("Labels must not be null.", nameof(values));
                if (!codes.ContainsKey(value))
                {
                    codes.Add(value, symbols.Count);
                    symbols.Add(value);
                }
            }
        }

        /// <summary>Name of the (single) codified column.</summary>
        public string ColumnName => columnName;

        /// <summary>Number of distinct labels known to the codebook.</summary>
        public int NumberOfSymbols => symbols.Count;

        /// <summary>Translates labels to their codes.</summary>
        public int[] Translate(string columnName, string[] values)
        {
            CheckColumn(columnName);
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            var result = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = Translate(columnName, values[i]);
            return result;
        }

        /// <summary>Translates one label to its code.</summary>
        public int Translate(string columnName, string value)
        {
            CheckColumn(columnName);
            int code;
            if (value == null || !codes.TryGetValue(value, out code))
                throw new ArgumentException("Unknown label '" + value + "' for column '" + columnName + "'.", nameof(value));
            return code;
        }

        /// <summary>Translates a code back to its label.</summary>
        public string Translate(string columnName, int code)
        {
            CheckColumn(columnName);
            if (code < 0 || code >= symbols.Count)
                throw new ArgumentOutOfRangeException(nameof(code), code,
                    "Code is not in the codebook of column '" + columnName + "' (0.." + (symbols.Count - 1) + ").");
            return symbols[code];
        }

        private void CheckColumn(string name)
        {
            if (!string.Equals(name, columnName, StringComparison.Ordinal))
                throw new ArgumentException("Unknown column '" + name + "'.", nameof(columnName));
        }
    }
}
