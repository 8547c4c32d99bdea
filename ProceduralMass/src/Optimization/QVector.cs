using System;
using System.Collections.Generic;

namespace ProceduralMass.Optimization
{
    /// <summary>
    /// Vector of N coefficients, one per variable; the one-dimensional twin of PSymmMatrix.
    /// </summary>
    public class QVector
    {
        internal QVector(int n)
        {
            this.N = n;
            this.Values = new Double[N];
        }

        /// <summary>
        /// Maps each name to its index; duplicate names throw from Dictionary.Add.
        /// </summary>
        internal QVector(String[] variables)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                this.Variables.Add(variables[i], i);
            }
            this.N = variables.Length;
            this.Values = new Double[N];
        }

        internal Double[] Values { get; set; }
        protected Dictionary<string, int> Variables = new Dictionary<string, int>();
        public int N { get; protected set; }

        public double this[int i]
        {
            get { return this.Values[i]; }
            set { this.Values[i] = value; }
        }

        public double this[string vari]
        {
            get { return this.Values[Variables[vari]]; }
            set { this.Values[Variables[vari]] = value; }
        }

        /// <summary>
        /// Tab separates the values, on one line like a row of PSymmMatrix; the problem files
        /// (Q.txt, LCEQ1.txt, ...) are written with it.
        /// </summary>
        public override string ToString()
        {
            return string.Join("\t", this.Values);
        }
    }
}
