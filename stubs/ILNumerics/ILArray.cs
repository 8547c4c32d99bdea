// Stand-in for ILNumerics (not served by any registry): a column-major numeric array with the members
// Variation/SMACOF.cs calls. As in ILNumerics, a .NET array's buffer is taken as column-major storage, so a
// row-major double[r, c] becomes the c x r array.
using System;

namespace ILNumerics
{
    public class ILArray<T>
    {
        internal readonly int Rows;
        internal readonly int Columns;
        internal readonly double[] Data;

        internal ILArray(int rows, int columns, double[] data)
        {
            Rows = rows;
            Columns = columns;
            Data = data;
        }

        public static explicit operator ILArray<T>(T[,] array)
        {
            double[] data = new double[array.Length];
            Buffer.BlockCopy(array, 0, data, 0, array.Length * sizeof(double));
            return new ILArray<T>(array.GetLength(1), array.GetLength(0), data);
        }

        public static ILArray<T> operator *(ILArray<T> a, double factor)
        {
            double[] data = new double[a.Data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = a.Data[i] * factor;
            }
            return new ILArray<T>(a.Rows, a.Columns, data);
        }

        /// <summary>The elements in column-major order.</summary>
        public T[] ToArray()
        {
            T[] result = new T[Data.Length];
            Buffer.BlockCopy(Data, 0, result, 0, Data.Length * sizeof(double));
            return result;
        }
    }

    public static class ILMath
    {
        public static ILArray<double> multiply(ILArray<double> a, ILArray<double> b)
        {
            if (a.Columns != b.Rows)
            {
                throw new ArgumentException("Inner matrix dimensions must agree.");
            }
            double[] data = new double[a.Rows * b.Columns];
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < b.Columns; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < a.Columns; k++)
                    {
                        sum += a.Data[k * a.Rows + i] * b.Data[j * b.Rows + k];
                    }
                    data[j * a.Rows + i] = sum;
                }
            return new ILArray<double>(a.Rows, b.Columns, data);
        }
    }
}
