/*
 * Holds an N-by-N matrix of doubles that its setters keep symmetric by writing both mirrored cells
 * for any off-diagonal pair. Cells are addressed by position or, when the matrix is built from
 * names, by variable names mapped to positions in array order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ProceduralMass.Optimization
{
    public class PSymmMatrix
    {
        internal PSymmMatrix(int n)
        {
            this.N = n;
            this.Values = new Double[N, N];
        }

        /// <summary>
        /// Each name gets its array index, so names[k] addresses row and column k. A repeated name
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        internal PSymmMatrix(String[] variables)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                this.Variables.Add(variables[i], i);
            }
            this.N = variables.Length;
            this.Values = new Double[N, N];
        }

        internal Double[,] Values { get; set; }
        protected Dictionary<string, int> Variables = new Dictionary<string, int>();
        public int N { get; protected set; }

        public double this[int i, int j]
        {
            get { return this.Values[i, j]; }
            // Setting [0,2] to 5 also sets [2,0] to 5; a diagonal cell has no mirror.
            set { if (i != j) { this.Values[i, j] = this.Values[j, i] = value; } else { this.Values[i, j] = value; } }
        }

        public double this[string vari, string varj]
        {
            get { return this.Values[Variables[vari], Variables[varj]]; }
            set { if (vari != varj) { this.Values[Variables[vari], Variables[varj]] = this.Values[Variables[varj], Variables[vari]] = value; } else { this.Values[Variables[vari], Variables[varj]] = value; } }
        }

        public override string ToString()
        {
            // Cells within a row are tab-separated and rows are newline-separated, with no
            // trailing newline; N of 0 yields an empty string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.N; i++)
            {
                for (int j = 0; j < this.N; j++)
                {
                    sb.Append(this.Values[i, j]);
                    if (j < N - 1)
                    { sb.Append('\t'); }
                    else if (i < N - 1)
                    { sb.Append('\n'); }
                }
            }
            return sb.ToString();
        }
    } 
}
