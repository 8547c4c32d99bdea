// Stand-in for the MATLAB Runtime's .NET arrays (MathWorks.MATLAB.NET.Arrays in MWArray.dll, not served by any
// registry): numeric and cell arrays as MATLAB holds them, two-dimensional, stored column by column and indexed
// from 1 (one linear index or a row and a column). A one-dimensional .NET array becomes a 1 x n row.
using System;
using System.Globalization;
using System.Text;

namespace MathWorks.MATLAB.NET.Arrays
{
    public abstract class MWArray
    {
        internal int Rows;
        internal int Columns;

        public abstract MWArray this[params int[] indices] { get; set; }

        /// <summary>
        /// Column-major offset of a 1-based linear index or of a 1-based (row, column) pair.
        /// </summary>
        internal int Offset(int[] indices)
        {
            if (indices.Length == 1)
            {
                return indices[0] - 1;
            }
            return (indices[0] - 1) + (indices[1] - 1) * Rows;
        }

        /// <summary>
        /// Appends an Octave expression that rebuilds this array.
        /// </summary>
        internal abstract void WriteOctave(StringBuilder sb);

        /// <summary>
        /// Reads one array written by mw_put (see MWMCR): "N rows cols isint32 values..." or "C rows cols" followed
        /// by its elements, column by column.
        /// </summary>
        internal static MWArray Read(string[] tokens, ref int pos)
        {
            string kind = tokens[pos++];
            int rows = int.Parse(tokens[pos++], CultureInfo.InvariantCulture);
            int cols = int.Parse(tokens[pos++], CultureInfo.InvariantCulture);
            if (kind == "C")
            {
                var cell = new MWCellArray(rows, cols);
                for (int i = 0; i < rows * cols; i++)
                {
                    cell.Cells[i] = Read(tokens, ref pos);
                }
                return cell;
            }

            bool isInt32 = tokens[pos++] == "1";
            var data = new double[rows * cols];
            for (int i = 0; i < data.Length; i++)
            {
                string t = tokens[pos++];
                data[i] = t == "Inf" ? double.PositiveInfinity : t == "-Inf" ? double.NegativeInfinity
                    : t == "NaN" ? double.NaN : double.Parse(t, CultureInfo.InvariantCulture);
            }
            return new MWNumericArray(rows, cols, data, isInt32);
        }
    }

    public class MWNumericArray : MWArray
    {
        internal double[] Data;
        internal bool IsInt32;

        internal MWNumericArray(int rows, int cols, double[] data, bool isInt32)
        {
            Rows = rows;
            Columns = cols;
            Data = data;
            IsInt32 = isInt32;
        }

        /// <summary>
        /// An empty 0 x 0 double array.
        /// </summary>
        public MWNumericArray() : this(0, 0, new double[0], false) { }

        public MWNumericArray(double scalar) : this(1, 1, new double[] { scalar }, false) { }

        /// <summary>
        /// A double scalar holding the integer.
        /// </summary>
        public MWNumericArray(int scalar) : this(1, 1, new double[] { scalar }, false) { }

        /// <summary>
        /// realData is a 1-D array (a 1 x n row) or a 2-D array. With rowMajorData, realData[i, j] is element
        /// (i+1, j+1); without it the elements, in .NET order, fill the array column by column. makeDouble false
        /// keeps an int array as int32; everything else becomes double.
        /// </summary>
        public MWNumericArray(Array realData, bool makeDouble, bool rowMajorData)
        {
            Rows = realData.Rank == 1 ? 1 : realData.GetLength(0);
            Columns = realData.Rank == 1 ? realData.Length : realData.GetLength(1);
            IsInt32 = !makeDouble && realData.GetType().GetElementType() == typeof(int);
            Data = new double[realData.Length];
            int k = 0;
            foreach (object v in realData)
            {
                int at = rowMajorData ? (k / Columns) + (k % Columns) * Rows : k;
                Data[at] = Convert.ToDouble(v);
                k++;
            }
        }

        public override MWArray this[params int[] indices]
        {
            get { return new MWNumericArray(1, 1, new double[] { Data[Offset(indices)] }, IsInt32); }
            set { Data[Offset(indices)] = ((MWNumericArray)value).Data[0]; }
        }

        public double ToScalarDouble()
        {
            return Data[0];
        }

        public int ToScalarInteger()
        {
            return (int)Data[0];
        }

        internal override void WriteOctave(StringBuilder sb)
        {
            sb.Append(IsInt32 ? "int32(" : "double(");
            if (Data.Length == 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "zeros({0},{1})", Rows, Columns);
            }
            else
            {
                sb.Append("reshape([");
                foreach (double d in Data)
                {
                    sb.Append(double.IsNaN(d) ? "NaN" : double.IsPositiveInfinity(d) ? "Inf"
                        : double.IsNegativeInfinity(d) ? "-Inf" : d.ToString("R", CultureInfo.InvariantCulture));
                    sb.Append(' ');
                }
                sb.AppendFormat(CultureInfo.InvariantCulture, "],{0},{1})", Rows, Columns);
            }
            sb.Append(')');
        }
    }

    public class MWCellArray : MWArray
    {
        internal MWArray[] Cells;

        /// <summary>
        /// Every cell starts as an empty numeric array.
        /// </summary>
        public MWCellArray(int rows, int cols)
        {
            Rows = rows;
            Columns = cols;
            Cells = new MWArray[rows * cols];
            for (int i = 0; i < Cells.Length; i++)
            {
                Cells[i] = new MWNumericArray();
            }
        }

        /// <summary>
        /// Gets or sets the content of a cell.
        /// </summary>
        public override MWArray this[params int[] indices]
        {
            get { return Cells[Offset(indices)]; }
            set { Cells[Offset(indices)] = value; }
        }

        internal override void WriteOctave(StringBuilder sb)
        {
            if (Cells.Length == 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "cell({0},{1})", Rows, Columns);
                return;
            }
            sb.Append("reshape({");
            for (int i = 0; i < Cells.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                Cells[i].WriteOctave(sb);
            }
            sb.AppendFormat(CultureInfo.InvariantCulture, "}},{0},{1})", Rows, Columns);
        }
    }
}
