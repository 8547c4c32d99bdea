// Stand-in for the MATLAB Runtime's .NET arrays: placeholder, to be completed.
using System;

namespace MathWorks.MATLAB.NET.Arrays
{
    public class MWArray
    {
        public virtual MWArray this[params int[] indices] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    }
    public class MWNumericArray : MWArray
    {
        public MWNumericArray() { }
        public MWNumericArray(Array realData, bool makeDouble, bool rowMajorData) { }
        public MWNumericArray(double scalar) { }
        public MWNumericArray(int scalar) { }
        public double ToScalarDouble() { throw new NotImplementedException(); }
        public int ToScalarInteger() { throw new NotImplementedException(); }
    }
    public class MWCellArray : MWArray
    {
        public MWCellArray(int rows, int cols) { }
    }
}
namespace MathWorks.MATLAB.NET.Utility
{
    using MathWorks.MATLAB.NET.Arrays;
    public class MWMCR
    {
        public static bool MCRAppInitialized { get { return true; } }
        public MWMCR(string componentId, string path, System.IO.Stream embeddedCtf, bool b) { }
        public MWArray EvaluateFunction(string name, params MWArray[] args) { throw new NotImplementedException(); }
        public MWArray[] EvaluateFunction(int numArgsOut, string name, params MWArray[] args) { throw new NotImplementedException(); }
        public void EvaluateFunction(string name, int numArgsOut, ref MWArray[] argsOut, MWArray[] argsIn) { throw new NotImplementedException(); }
        public void WaitForFiguresToDie() { }
    }
}
