// Stand-in for Accord.NET (not served by any registry here), written for IXREMEX from its callers:
// the description of one input column of a decision tree (discrete with values 0..range-1, or continuous).
using System;

namespace Accord.MachineLearning.DecisionTrees
{
    [Serializable]
    public enum DecisionVariableKind
    {
        Discrete,
        Continuous
    }

    [Serializable]
    public class DecisionVariable
    {
        private readonly string name;
        private readonly DecisionVariableKind nature;
        private readonly int numberOfSymbols;

        /// <summary>A discrete variable taking the integer values 0..range-1.</summary>
        public DecisionVariable(string name, int range)
        {
            if (range < 1)
                throw new ArgumentOutOfRangeException(nameof(range), range, "A discrete variable needs at least one value.");
            this.name = name;
            this.nature = DecisionVariableKind.Discrete;
            this.numberOfSymbols = range;
        }

        /// <summary>
        /// A variable of the given kind. For a discrete variable created this way the number of
        /// values is not known; the learners take it from the training data (max value + 1).
        /// </summary>
        public DecisionVariable(string name, DecisionVariableKind kind)
        {
            this.name = name;
            this.nature = kind;
            this.numberOfSymbols = 0;
        }

        public string Name => name;

        public DecisionVariableKind Nature => nature;

        /// <summary>Number of values (0..NumberOfSymbols-1) of a discrete variable; 0 when continuous or unknown.</summary>
        public int NumberOfSymbols => numberOfSymbols;

        public override string ToString()
        {
            return nature == DecisionVariableKind.Discrete && numberOfSymbols > 0
                ? name + " : Discrete [0.." + (numberOfSymbols - 1) + "]"
                : name + " : " + nature;
        }
    }
}
