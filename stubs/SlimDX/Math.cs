// Stand-in for SlimDX's math types (SlimDX is not served by any registry): only the members this project calls.
// The math is real: row vectors, D3DX conventions (p' = p * M).
using System;

namespace SlimDX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>A 4x4 matrix for row vectors: a point p maps to p * M.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Matrix { M11 = c, M12 = s, M21 = -s, M22 = c, M33 = 1, M44 = 1 };
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[,] x = a.ToArray(), y = b.ToArray(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += x[i, k] * y[k, j];
            return FromArray(r);
        }

        private float[,] ToArray()
        {
            return new float[,] { { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 } };
        }

        private static Matrix FromArray(float[,] r)
        {
            return new Matrix
            {
                M11 = r[0, 0], M12 = r[0, 1], M13 = r[0, 2], M14 = r[0, 3],
                M21 = r[1, 0], M22 = r[1, 1], M23 = r[1, 2], M24 = r[1, 3],
                M31 = r[2, 0], M32 = r[2, 1], M33 = r[2, 2], M34 = r[2, 3],
                M41 = r[3, 0], M42 = r[3, 1], M43 = r[3, 2], M44 = r[3, 3]
            };
        }
    }
}
