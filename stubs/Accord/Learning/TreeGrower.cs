// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// the shared top-down induction used by C45Learning and ID3Learning (entropy, information gain,
// gain ratio, threshold search for continuous columns, value splits for discrete columns).
using System;
using System.Collections.Generic;

namespace Accord.MachineLearning.DecisionTrees.Learning
{
    internal sealed class TreeGrower
    {
        private const double MinimumGain = 1e-10;

        private readonly DecisionTree tree;
        private readonly double[][] inputs;
        private readonly int[] outputs;
        private readonly int classes;
        private readonly int[] symbols;      // values per discrete column (0 for continuous)
        private readonly bool useGainRatio;  // C4.5 criterion; otherwise ID3 information gain
        private readonly bool rejection;     // empty leaves get Output = null instead of the parent's majority
        private readonly int maxHeight;      // 0 = unlimited

        private struct Pending
        {
            public DecisionNode Node;
            public int[] Rows;
            public bool[] UsedDiscrete;
            public int Depth;
            public int? ParentMajority;
        }

        private struct Candidate
        {
            public int Attribute;
            public double Gain;
            public double SplitInfo;
            public double Threshold;
        }

        public TreeGrower(DecisionTree tree, double[][] inputs, int[] outputs, bool allowContinuous,
                          bool useGainRatio, bool rejection, int maxHeight)
        {
            if (tree == null)
                throw new ArgumentNullException(nameof(tree));
            if (inputs == null)
                throw new ArgumentNullException(nameof(inputs));
            if (outputs == null)
                throw new ArgumentNullException(nameof(outputs));
            if (inputs.Length != outputs.Length)
                throw new ArgumentException("There are " + inputs.Length + " input rows but " + outputs.Length + " outputs.", nameof(outputs));

            this.tree = tree;
            this.inputs = inputs;
            this.outputs = outputs;
            this.useGainRatio = useGainRatio;
            this.rejection = rejection;
            this.maxHeight = maxHeight;

            var attributes = tree.Attributes;
            int columns = attributes.Length;

            int maxClass = tree.NumberOfClasses - 1;
            for (int i = 0; i < outputs.Length; i++)
            {
                if (outputs[i] < 0)
                    throw new ArgumentOutOfRangeException(nameof(outputs), outputs[i], "Class labels must be 0 or greater.");
                if (outputs[i] > maxClass)
                    maxClass = outputs[i];
            }
            classes = maxClass + 1;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] == null || inputs[i].Length != columns)
                    throw new ArgumentException("Input row " + i + " does not have " + columns + " values.", nameof(inputs));
                for (int j = 0; j < columns; j++)
                    if (double.IsNaN(inputs[i][j]))
                        throw new ArgumentException("Input row " + i + ", column " + j + " is NaN.", nameof(inputs));
            }

            symbols = new int[columns];
            for (int j = 0; j < columns; j++)
            {
                if (attributes[j].Nature == DecisionVariableKind.Continuous)
                {
                    if (!allowContinuous)
                        throw new ArgumentException("Column " + j + " ('" + attributes[j].Name + "') is continuous; this learner handles discrete columns only.", nameof(tree));
                    continue;
                }

                int count = attributes[j].NumberOfSymbols;
                if (count <= 0)
                {
                    // Range not given: take it from the data (largest non-negative integer value + 1).
                    for (int i = 0; i < inputs.Length; i++)
                    {
                        double x = inputs[i][j];
                        if (x >= 0 && x == System.Math.Floor(x) && x < int.MaxValue && x + 1 > count)
                            count = (int)x + 1;
                    }
                }
                symbols[j] = count;
            }
        }

        public DecisionTree Grow()
        {
            var root = new DecisionNode();
            tree.Root = root;

            var rows = new int[inputs.Length];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = i;

            var work = new Stack<Pending>();
            work.Push(new Pending { Node = root, Rows = rows, UsedDiscrete = new bool[symbols.Length], Depth = 0, ParentMajority = null });

            while (work.Count > 0)
            {
                var item = work.Pop();
                Split(item, work);
            }

            return tree;
        }

        private void Split(Pending item, Stack<Pending> work)
        {
            var node = item.Node;
            var rows = item.Rows;

            if (rows.Length == 0)
            {
                node.Output = rejection ? null : item.ParentMajority;
                return;
            }

            var counts = new int[classes];
            foreach (int r in rows)
                counts[outputs[r]]++;
            int majority = ArgMax(counts);

            if (counts[majority] == rows.Length || (maxHeight > 0 && item.Depth >= maxHeight))
            {
                node.Output = majority;
                return;
            }

            double entropy = Entropy(counts, rows.Length);

            var candidates = new List<Candidate>();
            for (int j = 0; j < symbols.Length; j++)
            {
                Candidate c;
                bool ok;
                if (IsContinuous(j))
                    ok = EvaluateContinuous(j, rows, counts, entropy, out c);
                else if (!item.UsedDiscrete[j])
                    ok = EvaluateDiscrete(j, rows, entropy, out c);
                else
                    continue;
                if (ok && c.Gain > MinimumGain)
                    candidates.Add(c);
            }

            if (candidates.Count == 0)
            {
                node.Output = majority;
                return;
            }

            var best = Choose(candidates);
            int attribute = best.Attribute;
            node.Branches.AttributeIndex = attribute;

            if (IsContinuous(attribute))
            {
                var left = new List<int>();
                var right = new List<int>();
                foreach (int r in rows)
                    (inputs[r][attribute] <= best.Threshold ? left : right).Add(r);

                var le = new DecisionNode { Comparison = ComparisonKind.LessThanOrEqual, Value = best.Threshold };
                var gt = new DecisionNode { Comparison = ComparisonKind.GreaterThan, Value = best.Threshold };
                node.Branches.Add(le);
                node.Branches.Add(gt);

                // Continuous columns may be tested again further down.
                work.Push(new Pending { Node = gt, Rows = right.ToArray(), UsedDiscrete = item.UsedDiscrete, Depth = item.Depth + 1, ParentMajority = majority });
                work.Push(new Pending { Node = le, Rows = left.ToArray(), UsedDiscrete = item.UsedDiscrete, Depth = item.Depth + 1, ParentMajority = majority });
            }
            else
            {
                int count = symbols[attribute];
                var parts = new List<int>[count];
                for (int v = 0; v < count; v++)
                    parts[v] = new List<int>();
                foreach (int r in rows)
                {
                    int v = SymbolOf(inputs[r][attribute], count);
                    if (v < count)
                        parts[v].Add(r); // values outside 0..count-1 follow no branch
                }

                var used = (bool[])item.UsedDiscrete.Clone();
                used[attribute] = true;

                var children = new DecisionNode[count];
                for (int v = 0; v < count; v++)
                {
                    children[v] = new DecisionNode { Comparison = ComparisonKind.Equal, Value = v };
                    node.Branches.Add(children[v]);
                }
                for (int v = count - 1; v >= 0; v--)
                    work.Push(new Pending { Node = children[v], Rows = parts[v].ToArray(), UsedDiscrete = used, Depth = item.Depth + 1, ParentMajority = majority });
            }
        }

        private Candidate Choose(List<Candidate> candidates)
        {
            if (!useGainRatio)
            {
                var bestGain = candidates[0];
                foreach (var c in candidates)
                    if (c.Gain > bestGain.Gain + 1e-12)
                        bestGain = c;
                return bestGain;
            }

            // C4.5: highest gain ratio among the candidates whose gain is at least average
            // (guards against tiny split-info splits); information gain breaks ties.
            double average = 0;
            foreach (var c in candidates)
                average += c.Gain;
            average /= candidates.Count;

            bool found = false;
            Candidate best = default(Candidate);
            double bestRatio = double.NegativeInfinity;
            foreach (var c in candidates)
            {
                if (c.Gain < average - 1e-12)
                    continue;
                double ratio = c.SplitInfo > 0 ? c.Gain / c.SplitInfo : 0;
                if (!found || ratio > bestRatio + 1e-12 || (System.Math.Abs(ratio - bestRatio) <= 1e-12 && c.Gain > best.Gain + 1e-12))
                {
                    found = true;
                    best = c;
                    bestRatio = ratio;
                }
            }
            return best;
        }

        private bool EvaluateContinuous(int attribute, int[] rows, int[] counts, double entropy, out Candidate result)
        {
            result = new Candidate { Attribute = attribute };
            int n = rows.Length;
            if (n < 2)
                return false;

            var keys = new double[n];
            var sorted = (int[])rows.Clone();
            for (int i = 0; i < n; i++)
                keys[i] = inputs[sorted[i]][attribute];
            Array.Sort(keys, sorted);

            var left = new int[classes];
            var right = new int[classes];
            bool found = false;
            double bestGain = double.NegativeInfinity;
            int bestLeft = 0;

            for (int i = 0; i < n - 1; i++)
            {
                left[outputs[sorted[i]]]++;
                if (keys[i] == keys[i + 1])
                    continue;

                int nl = i + 1, nr = n - nl;
                for (int k = 0; k < classes; k++)
                    right[k] = counts[k] - left[k];

                double gain = entropy - ((double)nl / n) * Entropy(left, nl) - ((double)nr / n) * Entropy(right, nr);
                if (!found || gain > bestGain + 1e-12)
                {
                    found = true;
                    bestGain = gain;
                    bestLeft = nl;
                    double a = keys[i], b = keys[i + 1];
                    double mid = a + (b - a) / 2;
                    if (!(mid >= a && mid < b))
                        mid = a; // adjacent doubles: keep "a <= t < b"
                    result.Threshold = mid;
                }
            }

            if (!found)
                return false;

            result.Gain = bestGain;
            result.SplitInfo = Entropy(new[] { bestLeft, n - bestLeft }, n);
            return true;
        }

        private bool EvaluateDiscrete(int attribute, int[] rows, double entropy, out Candidate result)
        {
            result = new Candidate { Attribute = attribute };
            int count = symbols[attribute];
            if (count < 1)
                return false;

            // One group per value 0..count-1, plus one for values outside that range.
            var groups = new int[count + 1][];
            var sizes = new int[count + 1];
            foreach (int r in rows)
            {
                int v = SymbolOf(inputs[r][attribute], count);
                if (groups[v] == null)
                    groups[v] = new int[classes];
                groups[v][outputs[r]]++;
                sizes[v]++;
            }

            int n = rows.Length, nonEmpty = 0;
            double remainder = 0;
            for (int v = 0; v <= count; v++)
            {
                if (sizes[v] == 0)
                    continue;
                nonEmpty++;
                remainder += ((double)sizes[v] / n) * Entropy(groups[v], sizes[v]);
            }
            if (nonEmpty < 2)
                return false;

            result.Gain = entropy - remainder;
            result.SplitInfo = Entropy(sizes, n);
            return true;
        }

        private bool IsContinuous(int attribute)
        {
            return tree.Attributes[attribute].Nature == DecisionVariableKind.Continuous;
        }

        private static int SymbolOf(double x, int count)
        {
            return x >= 0 && x < count && x == System.Math.Floor(x) ? (int)x : count;
        }

        internal static double Entropy(int[] counts, int total)
        {
            if (total <= 0)
                return 0;
            double h = 0;
            foreach (int c in counts)
            {
                if (c <= 0)
                    continue;
                double p = (double)c / total;
                h -= p * System.Math.Log(p, 2);
            }
            return h;
        }

        private static int ArgMax(int[] counts)
        {
            int best = 0;
            for (int k = 1; k < counts.Length; k++)
                if (counts[k] > counts[best])
                    best = k;
            return best;
        }
    }
}
