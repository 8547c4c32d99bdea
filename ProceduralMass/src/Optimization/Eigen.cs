/*
 * Wraps the compiled MATLAB Solver's EigenLowest call: the PSymmMatrix values go in as an
 * MWNumericArray with a count, and two outputs come back, the eigenvector matrix and the
 * eigenvalues. Both are copied into float arrays using MATLAB's 1-based indexing, and each call
 * builds its own Solver.
 */
using MathWorks.MATLAB.NET.Arrays;

namespace ProceduralMass.Optimization
{
    public static class Eigen
    {
        /// <summary>
        /// find eigenvectors and eigenvalues of the matrix
        /// </summary>
        public static void CalEigen(PSymmMatrix matrix, out float[][] vectors, out float[] values)
        {
            ProceduralMass.Matlab.Solver solver = new ProceduralMass.Matlab.Solver();

            MWNumericArray mat = new MWNumericArray(matrix.Values, true, true);
            // The count is 0 here, while the loop reads N vectors and N values, so the result must
            // hold that many.
            MWNumericArray num = new MWNumericArray(0);

            MWArray[] res = solver.EigenLowest(2, mat, num);

            vectors = new float[matrix.N][];
            values = new float[matrix.N];
            for (int i = 0; i < matrix.N; i++)
            {
                vectors[i] = new float[matrix.N];
                for (int j = 0; j < matrix.N; j++)
                {
                    // This overload reads the result the same way as the n-count overload. So
                    // vectors[i] here is column i + 1 of the returned matrix.
                    vectors[i][j] = (float)(((MWNumericArray)res[0][j + 1, i + 1]).ToScalarDouble());
                }
                values[i] = (float)(((MWNumericArray)res[1][i + 1]).ToScalarDouble());
            }
        }

        /// <summary>
        /// find eigenvectors with the n smallest eigenvalues
        /// </summary>
        public static void CalEigen(PSymmMatrix matrix, int n, out float[][] vectors, out float[] values)
        {
            ProceduralMass.Matlab.Solver solver = new ProceduralMass.Matlab.Solver();

            MWNumericArray mat = new MWNumericArray(matrix.Values, true, true);
            // Only n columns are read, each of length N, so n must not exceed what the solver
            // returns; values are narrowed from double to float.
            MWNumericArray num = new MWNumericArray(n);

            MWArray[] res = solver.EigenLowest(2, mat, num);

            vectors = new float[n][];
            values = new float[n];
            for (int i = 0; i < n; i++)
            {
                vectors[i] = new float[matrix.N];
                for (int j = 0; j < matrix.N; j++)
                {
                    vectors[i][j] = (float)(((MWNumericArray)res[0][j + 1, i + 1]).ToScalarDouble());
                }
                // Eigenvalues are read by linear 1-based index, so values[i] pairs with
                // vectors[i].
                values[i] = (float)(((MWNumericArray)res[1][i + 1]).ToScalarDouble());
            }
        }
    }
}
