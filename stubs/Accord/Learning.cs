// Stand-in for Accord.NET decision tree learning, written for IXREMEX from its callers: C4.5 (gain ratio,
// thresholds on continuous and value splits on discrete columns) and ID3 (information gain, discrete only).
using System;
using System.Linq;

namespace Accord.MachineLearning.DecisionTrees.Learning
{
    public class C45Learning
    {
        private readonly DecisionTree tree;

        public C45Learning(DecisionTree tree) { this.tree = tree; }

        /// <summary>Empty leaves get their parent's majority class.</summary>
        public DecisionTree Learn(double[][] inputs, int[] outputs) => new Grower(tree, inputs, outputs, true, false).Grow();
    }

    public class ID3Learning
    {
        private readonly DecisionTree tree;

        public ID3Learning(DecisionTree tree) { this.tree = tree; }

        /// <summary>When set, leaves no sample reached have no Output, so Decide gives -1 there.</summary>
        public bool Rejection { get; set; } = true;

        /// <summary>
        /// Accord's ID3Learning throws ArgumentOutOfRangeException when an input lies outside its
        /// column's symbol range. This stub checks no value: out-of-range values are scored as one
        /// extra group, and that group gets no branch of its own.
        /// </summary>
        public DecisionTree Learn(int[][] inputs, int[] outputs) =>
            new Grower(tree, inputs.Select(r => r.Select(v => (double)v).ToArray()).ToArray(), outputs, false, Rejection).Grow();
    }

    internal sealed class Grower
    {
        private readonly DecisionTree tree;
        private readonly double[][] x;
        private readonly int[] y;
        private readonly int classes;
        private readonly int[] symbols; // values 0..n-1 of each discrete column; -1 for continuous ones
        private readonly bool gainRatio, rejection;

        public Grower(DecisionTree tree, double[][] x, int[] y, bool gainRatio, bool rejection)
        {
            this.tree = tree;
            this.x = x;
            this.y = y;
            this.gainRatio = gainRatio;
            this.rejection = rejection;
            classes = System.Math.Max(tree.numberOfClasses, y.Length == 0 ? 0 : y.Max() + 1);
            symbols = tree.attributes.Select((a, j) => a.Nature == DecisionVariableKind.Continuous ? -1
                : a.numberOfSymbols > 0 ? a.numberOfSymbols : x.Length == 0 ? 0 : System.Math.Max(0, (int)x.Max(r => r[j]) + 1)).ToArray();
        }

        public DecisionTree Grow()
        {
            tree.Root = new DecisionNode();
            Split(tree.Root, Enumerable.Range(0, x.Length).ToArray(), new bool[symbols.Length], null);
            return tree;
        }

        private void Split(DecisionNode node, int[] rows, bool[] used, int? parentMajority)
        {
            if (rows.Length == 0)
            {
                node.Output = rejection ? null : parentMajority;
                return;
            }
            var counts = Counts(rows);
            int majority = Array.IndexOf(counts, counts.Max()), best = -1;
            double entropy = Entropy(counts), threshold = 0, bestGain = 0, bestRatio = 0;
            if (counts[majority] < rows.Length)
            {
                // (gain, split information, threshold) of each usable column
                var candidates = Enumerable.Range(0, symbols.Length)
                    .Select(j => symbols[j] < 0 ? Threshold(j, rows, counts, entropy) : used[j] ? null : Values(j, rows, entropy))
                    .ToArray();
                var useful = candidates.Where(c => c != null && c[0] > 1e-10).ToArray();
                // C4.5 takes the best gain ratio among the columns of at least average gain; ID3 the best gain.
                double average = useful.Length == 0 ? 0 : useful.Average(c => c[0]);
                for (int j = 0; j < candidates.Length; j++)
                {
                    var c = candidates[j];
                    if (c == null || c[0] <= 1e-10 || gainRatio && c[0] < average - 1e-12) continue;
                    double ratio = gainRatio && c[1] > 0 ? c[0] / c[1] : 0;
                    if (best < 0 || ratio > bestRatio + 1e-12 || System.Math.Abs(ratio - bestRatio) <= 1e-12 && c[0] > bestGain + 1e-12)
                    {
                        best = j;
                        bestGain = c[0];
                        bestRatio = ratio;
                        threshold = c[2];
                    }
                }
            }
            if (best < 0)
            {
                node.Output = majority;
                return;
            }

            node.Branches.AttributeIndex = best;
            if (symbols[best] < 0)
            {
                // continuous columns may be tested again further down
                foreach (var kind in new[] { ComparisonKind.LessThanOrEqual, ComparisonKind.GreaterThan })
                {
                    var child = new DecisionNode { Comparison = kind, Value = threshold };
                    node.Branches.Add(child);
                    Split(child, rows.Where(r => x[r][best] <= threshold == (kind == ComparisonKind.LessThanOrEqual)).ToArray(), used, majority);
                }
            }
            else
            {
                used = (bool[])used.Clone();
                used[best] = true;
                for (int v = 0; v < symbols[best]; v++)
                {
                    var child = new DecisionNode { Comparison = ComparisonKind.Equal, Value = v };
                    node.Branches.Add(child);
                    Split(child, rows.Where(r => Symbol(r, best) == v).ToArray(), used, majority);
                }
            }
        }

        private double[] Threshold(int j, int[] rows, int[] counts, double entropy)
        {
            var sorted = rows.OrderBy(r => x[r][j]).ToArray();
            var left = new int[classes];
            double[] best = null;
            for (int i = 0; i < sorted.Length - 1; i++)
            {
                left[y[sorted[i]]]++;
                double a = x[sorted[i]][j], b = x[sorted[i + 1]][j];
                if (a == b) continue;
                double n = sorted.Length, share = (i + 1) / n;
                double gain = entropy - share * Entropy(left) - (1 - share) * Entropy(counts.Select((c, k) => c - left[k]).ToArray());
                if (best == null || gain > best[0] + 1e-12)
                {
                    double middle = a + (b - a) / 2;
                    best = new[] { gain, Entropy(new[] { i + 1, sorted.Length - i - 1 }), middle >= a && middle < b ? middle : a };
                }
            }
            return best;
        }

        private double[] Values(int j, int[] rows, double entropy)
        {
            // one group per value, and one for values outside 0..n-1
            var groups = rows.GroupBy(r => Symbol(r, j)).ToArray();
            if (groups.Length < 2) return null;
            double n = rows.Length;
            return new[]
            {
                entropy - groups.Sum(g => g.Count() / n * Entropy(Counts(g.ToArray()))),
                Entropy(groups.Select(g => g.Count()).ToArray()),
                0,
            };
        }

        private int Symbol(int row, int j)
        {
            double v = x[row][j];
            return v >= 0 && v < symbols[j] && v == System.Math.Floor(v) ? (int)v : symbols[j];
        }

        private int[] Counts(int[] rows)
        {
            var counts = new int[classes];
            foreach (var r in rows) counts[y[r]]++;
            return counts;
        }

        private static double Entropy(int[] counts)
        {
            double total = counts.Sum(), h = 0;
            foreach (var c in counts)
                if (c > 0) h -= c / total * System.Math.Log(c / total, 2);
            return h;
        }
    }
}
