#pragma warning disable 1591

namespace ProceduralMass.Matlab {
  using System;
  using MathWorks.MATLAB.NET.Arrays;
  using MathWorks.MATLAB.NET.Utility;
  
  /// <summary>
  /// The Solver class provides a CLS compliant, MWArray interface to the M-functions
  /// contained in the files:
  /// <newpara></newpara>
  /// EigenLowest.m
  /// SolveQCQP.m
  /// SolveQP.m
  /// </summary>
  /// <remarks>
  /// @Version 0.0.0.0
  /// </remarks>
  public class Solver : IDisposable
  {
    #region Constructors

    static Solver()
    {
      // The archive is loaded only when the application-level runtime reports itself initialized.
      // If it does not, the type is never set up and no instance can be made.
      if (MWMCR.MCRAppInitialized)
      {
        System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
      
        // This is the full file path of the loaded assembly. Only its folder is kept; the steps
        // below cut off the file name.
        string path = executingAssembly.Location;

        // The folder is taken as everything before the last directory separator of the platform
        // ('\' on Windows, '/' elsewhere). For example, "C:\app\Solver.dll" has length 17 and its last
        // separator at index 6, so the next line removes 11 characters and leaves "C:\app" with no
        // trailing separator.
        int lastDelimiter = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

        // This cuts from the separator itself to the end of the string, which is path.Length -
        // lastDelimiter characters starting at lastDelimiter. The separator is dropped along with
        // the file name.
        path = path.Remove(lastDelimiter, (path.Length - lastDelimiter));

        string ctfFilePath = "Matlab.ctf";

        // This stays null unless a resource name matches in the loop below.
        System.IO.Stream embeddedCtfStream = null;
      
        string[] resourceStrings = executingAssembly.GetManifestResourceNames();
      
        foreach (string name in resourceStrings)
        {
          // Manifest resource names are usually qualified with a namespace ahead of the file name,
          // so the match uses Contains rather than equality. The first name in the returned order
          // that contains "Matlab.ctf" wins and any later match is ignored. If no name matches,
          // the stream is still null when it is handed to MWMCR below.
          if (name.Contains(ctfFilePath))
          {
            embeddedCtfStream = executingAssembly.GetManifestResourceStream(name);
            break;
          }
        }
        // mcr is static, so the runtime instance is built once per application domain, on first
        // use of Solver. Every Solver instance shares it, and every wrapper method below sends its
        // call through it.
        mcr = new MWMCR("", path, embeddedCtfStream, true);
      }
      else
      {
        // An exception thrown from a static constructor reaches callers as a
        // TypeInitializationException. The type then stays unusable for the rest of the
        // application domain, so no Solver can be created or called after this fails.
        throw new System.ApplicationException("MWArray assembly could not be initialized");
      }
    }
    
    /// <summary>
    /// Constructs a new instance of the Solver class.
    /// </summary>
    public Solver()
    {
    }

    /// <summary>
    /// Finalizes an instance of the Solver class.
    /// </summary>
    ~Solver()
    {
      // The finalizer passes false, meaning other managed objects may already have been finalized.
      // Only the flag is touched on this path.
      Dispose(false);
    }
    
    #endregion Constructors

    #region Finalize
    
    /// <summary>
    /// Frees native resources associated with the Solver class.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // The cleanup has just run, so the finalizer is taken off the queue. Otherwise it would call
      // Dispose(false) again later for no purpose.
      GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Internal dispose function
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Dispose only records that it ran; the shared runtime in mcr is left untouched. Disposing
        // one Solver therefore has no effect on calls made through any other instance. A second
        // call finds the flag already set and does nothing.
        disposed = true;
      }
    }
    #endregion Finalize

    #region Methods
    
    /// <summary>
    /// Provides a single output, 0-input interface to the EigenLowest M-function.
    /// </summary>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 0-input, 1-output interface to the EigenLowest M-function.</remarks>
    ///
    public MWArray EigenLowest()
    {
      // The empty array means no inputs are passed and a single result is returned. How the
      // function fills in the missing inputs is up to the function itself.
      return mcr.EvaluateFunction("EigenLowest", new MWArray[]{});
    }
    
    /// <summary>
    /// Provides a single output, 1-input interface to the EigenLowest M-function.
    /// </summary>
    /// <param name="X">Input argument #1</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 1-input, 1-output interface to the EigenLowest M-function.</remarks>
    ///
    public MWArray EigenLowest(MWArray X)
    {
      // X is passed as the only input and exactly one output is requested. Use the numArgsOut
      // overloads if more results are needed.
      return mcr.EvaluateFunction("EigenLowest", X);
    }
    
    /// <summary>
    /// Provides a single output, 2-input interface to the EigenLowest M-function.
    /// </summary>
    /// <param name="X">Input argument #1</param>
    /// <param name="N">Input argument #2</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 2-input, 1-output interface to the EigenLowest M-function.</remarks>
    ///
    public MWArray EigenLowest(MWArray X, MWArray N)
    {
      // X and N are passed positionally as inputs one and two. Only the first result is returned.
      return mcr.EvaluateFunction("EigenLowest", X, N);
    }
    

    /// <summary>
    /// Provides the standard 0-input interface to the EigenLowest M-function.
    /// </summary>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] EigenLowest(int numArgsOut)
    {
      // numArgsOut sets how many results come back in the array. A plain int argument binds to
      // this overload rather than to EigenLowest(MWArray), because an exact int match beats any
      // conversion to MWArray. To pass a number as the single input, wrap it in an MWArray first.
      return mcr.EvaluateFunction(numArgsOut, "EigenLowest", new MWArray[]{});
    }

    /// <summary>
    /// Provides the standard 1-input interface to the EigenLowest M-function.
    /// </summary>
    /// <param name="X">Input argument #1</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] EigenLowest(int numArgsOut, MWArray X)
    {
      // As above, the first int is always taken as the output count. EigenLowest(2, x) asks for
      // two outputs with x as the only input; it is not a two-input call.
      return mcr.EvaluateFunction(numArgsOut, "EigenLowest", X);
    }

    /// <summary>
    /// Provides the standard 2-input interface to the EigenLowest M-function.
    /// </summary>
    /// <remarks>
    /// The last two inputs must be:
    /// <para>
    /// 
    /// X
    /// 
    /// 
    /// N
    /// </para>
    /// </remarks>
    /// <param name="X">Input argument #1</param>
    /// <param name="N">Input argument #2</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] EigenLowest(int numArgsOut, MWArray X, MWArray N)
    {
      // The output count comes first and the inputs follow in the function's own order, X and then
      // N. Only position reaches the function, so swapping the two changes what it receives.
      return mcr.EvaluateFunction(numArgsOut, "EigenLowest", X, N);
    }

    /// <summary>
    /// Provides an interface for the EigenLowest function in which the input and output
    /// arguments are specified as an array of MWArrays.
    /// </summary>
    /// <remarks>
    /// This method will allocate and return by reference the output argument array.
    /// </remarks>
    /// <param name="numArgsOut">The number of output arguments to return</param>
    /// <param name="argsOut">Array of MWArray output arguments</param>
    /// <param name="argsIn">Array of MWArray input arguments</param>
    ///
    public void EigenLowest(int numArgsOut, ref MWArray[] argsOut, MWArray[] argsIn)
    {
      // argsIn is passed whole, so this form can carry any number of inputs, including more than
      // the fixed overloads offer. argsOut is replaced through the reference, so any array the
      // caller passed in is not what it holds afterwards.
      mcr.EvaluateFunction("EigenLowest", numArgsOut, ref argsOut, argsIn);
    }
    /// <summary>
    /// Provides a single output, 0-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 0-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP()
    {
      // No inputs are passed, and a single result is returned.
      return mcr.EvaluateFunction("SolveQCQP", new MWArray[]{});
    }
    
    /// <summary>
    /// Provides a single output, 1-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 1-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0)
    {
      // Each longer overload only appends inputs at the end of the list. To supply a later input,
      // every earlier one from X0 onward has to be given as well.
      return mcr.EvaluateFunction("SolveQCQP", X0);
    }
    
    /// <summary>
    /// Provides a single output, 2-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 2-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP);
    }
    
    /// <summary>
    /// Provides a single output, 3-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 3-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ);
    }
    
    /// <summary>
    /// Provides a single output, 4-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 4-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP);
    }
    
    /// <summary>
    /// Provides a single output, 5-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 5-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ);
    }
    
    /// <summary>
    /// Provides a single output, 6-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 6-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR);
    }
    
    /// <summary>
    /// Provides a single output, 7-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 7-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII);
    }
    
    /// <summary>
    /// Provides a single output, 8-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 8-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP);
    }
    
    /// <summary>
    /// Provides a single output, 9-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 9-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ);
    }
    
    /// <summary>
    /// Provides a single output, 10-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 10-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER);
    }
    
    /// <summary>
    /// Provides a single output, 11-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 11-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI);
    }
    
    /// <summary>
    /// Provides a single output, 12-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 12-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ);
    }
    
    /// <summary>
    /// Provides a single output, 13-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 13-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ, 
                             MWArray LCIR)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, 
                                  LCIR);
    }
    
    /// <summary>
    /// Provides a single output, 14-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 14-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ, 
                             MWArray LCIR, MWArray LCII)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, 
                                  LCIR, LCII);
    }
    
    /// <summary>
    /// Provides a single output, 15-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 15-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ, 
                             MWArray LCIR, MWArray LCII, MWArray LCEQ)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, 
                                  LCIR, LCII, LCEQ);
    }
    
    /// <summary>
    /// Provides a single output, 16-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <param name="LCER">Input argument #16</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 16-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ, 
                             MWArray LCIR, MWArray LCII, MWArray LCEQ, MWArray LCER)
    {
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, 
                                  LCIR, LCII, LCEQ, LCER);
    }
    
    /// <summary>
    /// Provides a single output, 17-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <param name="LCER">Input argument #16</param>
    /// <param name="LCEI">Input argument #17</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 17-input, 1-output interface to the SolveQCQP M-function.</remarks>
    ///
    public MWArray SolveQCQP(MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, MWArray QCIR, 
                             MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, MWArray LCIQ, 
                             MWArray LCIR, MWArray LCII, MWArray LCEQ, MWArray LCER, MWArray LCEI)
    {
      // Seventeen inputs is the most any fixed overload passes to SolveQCQP. A longer list has to
      // go through the array form.
      return mcr.EvaluateFunction("SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, 
                                  LCIR, LCII, LCEQ, LCER, LCEI);
    }
    

    /// <summary>
    /// Provides the standard 0-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut)
    {
      // A plain int argument binds here rather than to SolveQCQP(MWArray), because an exact int
      // match beats any conversion to MWArray. Wrap a numeric starting value before passing it as
      // X0.
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", new MWArray[]{});
    }

    /// <summary>
    /// Provides the standard 1-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0)
    {
      // The leading int is always the output count. SolveQCQP(3, x0) requests three results with
      // x0 as the only input.
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0);
    }

    /// <summary>
    /// Provides the standard 2-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last two inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP);
    }

    /// <summary>
    /// Provides the standard 3-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last three inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ);
    }

    /// <summary>
    /// Provides the standard 4-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last four inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP);
    }

    /// <summary>
    /// Provides the standard 5-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last five inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ);
    }

    /// <summary>
    /// Provides the standard 6-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last six inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR);
    }

    /// <summary>
    /// Provides the standard 7-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last seven inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII);
    }

    /// <summary>
    /// Provides the standard 8-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last eight inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP);
    }

    /// <summary>
    /// Provides the standard 9-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last nine inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ);
    }

    /// <summary>
    /// Provides the standard 10-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last ten inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER);
    }

    /// <summary>
    /// Provides the standard 11-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last eleven inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI);
    }

    /// <summary>
    /// Provides the standard 12-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last twelve inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ);
    }

    /// <summary>
    /// Provides the standard 13-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last thirteen inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// 
    /// 
    /// LCIR
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ, MWArray LCIR)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ, LCIR);
    }

    /// <summary>
    /// Provides the standard 14-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last fourteen inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// 
    /// 
    /// LCIR
    /// 
    /// 
    /// LCII
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ, MWArray LCIR, MWArray LCII)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ, LCIR, LCII);
    }

    /// <summary>
    /// Provides the standard 15-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last fifteen inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// 
    /// 
    /// LCIR
    /// 
    /// 
    /// LCII
    /// 
    /// 
    /// LCEQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ, MWArray LCIR, MWArray LCII, MWArray LCEQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ, LCIR, LCII, LCEQ);
    }

    /// <summary>
    /// Provides the standard 16-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last sixteen inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// 
    /// 
    /// LCIR
    /// 
    /// 
    /// LCII
    /// 
    /// 
    /// LCEQ
    /// 
    /// 
    /// LCER
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <param name="LCER">Input argument #16</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ, MWArray LCIR, MWArray LCII, MWArray LCEQ, MWArray LCER)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ, LCIR, LCII, LCEQ, LCER);
    }

    /// <summary>
    /// Provides the standard 17-input interface to the SolveQCQP M-function.
    /// </summary>
    /// <remarks>
    /// The last seventeen inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// QCIP
    /// 
    /// 
    /// QCIQ
    /// 
    /// 
    /// QCIR
    /// 
    /// 
    /// QCII
    /// 
    /// 
    /// QCEP
    /// 
    /// 
    /// QCEQ
    /// 
    /// 
    /// QCER
    /// 
    /// 
    /// QCEI
    /// 
    /// 
    /// LCIQ
    /// 
    /// 
    /// LCIR
    /// 
    /// 
    /// LCII
    /// 
    /// 
    /// LCEQ
    /// 
    /// 
    /// LCER
    /// 
    /// 
    /// LCEI
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="QCIP">Input argument #4</param>
    /// <param name="QCIQ">Input argument #5</param>
    /// <param name="QCIR">Input argument #6</param>
    /// <param name="QCII">Input argument #7</param>
    /// <param name="QCEP">Input argument #8</param>
    /// <param name="QCEQ">Input argument #9</param>
    /// <param name="QCER">Input argument #10</param>
    /// <param name="QCEI">Input argument #11</param>
    /// <param name="LCIQ">Input argument #12</param>
    /// <param name="LCIR">Input argument #13</param>
    /// <param name="LCII">Input argument #14</param>
    /// <param name="LCEQ">Input argument #15</param>
    /// <param name="LCER">Input argument #16</param>
    /// <param name="LCEI">Input argument #17</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQCQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray QCIP, MWArray QCIQ, 
                               MWArray QCIR, MWArray QCII, MWArray QCEP, MWArray QCEQ, MWArray QCER, MWArray QCEI, 
                               MWArray LCIQ, MWArray LCIR, MWArray LCII, MWArray LCEQ, MWArray LCER, MWArray LCEI)
    {
      // Seventeen inputs plus the output count is the widest fixed form. The order here must match
      // the function's parameter order exactly, since names are not passed.
      return mcr.EvaluateFunction(numArgsOut, "SolveQCQP", X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, 
                                  QCEI, LCIQ, LCIR, LCII, LCEQ, LCER, LCEI);
    }

    /// <summary>
    /// Provides an interface for the SolveQCQP function in which the input and output
    /// arguments are specified as an array of MWArrays.
    /// </summary>
    /// <remarks>
    /// This method will allocate and return by reference the output argument array.
    /// </remarks>
    /// <param name="numArgsOut">The number of output arguments to return</param>
    /// <param name="argsOut">Array of MWArray output arguments</param>
    /// <param name="argsIn">Array of MWArray input arguments</param>
    ///
    public void SolveQCQP(int numArgsOut, ref MWArray[] argsOut, MWArray[] argsIn)
    {
      // argsIn is handed over as given, in order, with no count check here. argsOut is reassigned
      // through the reference.
      mcr.EvaluateFunction("SolveQCQP", numArgsOut, ref argsOut, argsIn);
    }
    /// <summary>
    /// Provides a single output, 0-input interface to the SolveQP M-function.
    /// </summary>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 0-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP()
    {
      // No inputs are passed, and a single result is returned.
      return mcr.EvaluateFunction("SolveQP", new MWArray[]{});
    }
    
    /// <summary>
    /// Provides a single output, 1-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 1-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0)
    {
      // As with SolveQCQP, inputs can only be left off from the end. Supplying IQ means X0, OP and
      // OQ must also be given.
      return mcr.EvaluateFunction("SolveQP", X0);
    }
    
    /// <summary>
    /// Provides a single output, 2-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 2-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP);
    }
    
    /// <summary>
    /// Provides a single output, 3-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 3-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ);
    }
    
    /// <summary>
    /// Provides a single output, 4-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 4-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ);
    }
    
    /// <summary>
    /// Provides a single output, 5-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 5-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ, IR);
    }
    
    /// <summary>
    /// Provides a single output, 6-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 6-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ, IR, II);
    }
    
    /// <summary>
    /// Provides a single output, 7-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 7-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, MWArray EQ)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ, IR, II, EQ);
    }
    
    /// <summary>
    /// Provides a single output, 8-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <param name="ER">Input argument #8</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 8-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, MWArray EQ, 
                           MWArray ER)
    {
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ, IR, II, EQ, ER);
    }
    
    /// <summary>
    /// Provides a single output, 9-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <param name="ER">Input argument #8</param>
    /// <param name="EI">Input argument #9</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    /// <remarks>Provides the standard 9-input, 1-output interface to the SolveQP M-function.</remarks>
    ///
    public MWArray SolveQP(MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, MWArray EQ, 
                           MWArray ER, MWArray EI)
    {
      // Nine inputs is the most any fixed overload passes to SolveQP. A longer list needs the
      // array form.
      return mcr.EvaluateFunction("SolveQP", X0, OP, OQ, IQ, IR, II, EQ, ER, EI);
    }
    

    /// <summary>
    /// Provides the standard 0-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut)
    {
      // A plain int argument binds here rather than to SolveQP(MWArray), because an exact int
      // match beats any conversion to MWArray. Wrap a numeric X0 before passing it.
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", new MWArray[]{});
    }

    /// <summary>
    /// Provides the standard 1-input interface to the SolveQP M-function.
    /// </summary>
    /// <param name="X0">Input argument #1</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0)
    {
      // The leading int is the output count, not an input. SolveQP(2, x0) requests two results
      // with x0 as the only input.
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0);
    }

    /// <summary>
    /// Provides the standard 2-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last two inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP);
    }

    /// <summary>
    /// Provides the standard 3-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last three inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ);
    }

    /// <summary>
    /// Provides the standard 4-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last four inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ);
    }

    /// <summary>
    /// Provides the standard 5-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last five inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// 
    /// 
    /// IR
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ, IR);
    }

    /// <summary>
    /// Provides the standard 6-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last six inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// 
    /// 
    /// IR
    /// 
    /// 
    /// II
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ, IR, II);
    }

    /// <summary>
    /// Provides the standard 7-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last seven inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// 
    /// 
    /// IR
    /// 
    /// 
    /// II
    /// 
    /// 
    /// EQ
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, 
                             MWArray EQ)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ, IR, II, EQ);
    }

    /// <summary>
    /// Provides the standard 8-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last eight inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// 
    /// 
    /// IR
    /// 
    /// 
    /// II
    /// 
    /// 
    /// EQ
    /// 
    /// 
    /// ER
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <param name="ER">Input argument #8</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, 
                             MWArray EQ, MWArray ER)
    {
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ, IR, II, EQ, ER);
    }

    /// <summary>
    /// Provides the standard 9-input interface to the SolveQP M-function.
    /// </summary>
    /// <remarks>
    /// The last nine inputs must be:
    /// <para>
    /// 
    /// X0
    /// 
    /// 
    /// OP
    /// 
    /// 
    /// OQ
    /// 
    /// 
    /// IQ
    /// 
    /// 
    /// IR
    /// 
    /// 
    /// II
    /// 
    /// 
    /// EQ
    /// 
    /// 
    /// ER
    /// 
    /// 
    /// EI
    /// </para>
    /// </remarks>
    /// <param name="X0">Input argument #1</param>
    /// <param name="OP">Input argument #2</param>
    /// <param name="OQ">Input argument #3</param>
    /// <param name="IQ">Input argument #4</param>
    /// <param name="IR">Input argument #5</param>
    /// <param name="II">Input argument #6</param>
    /// <param name="EQ">Input argument #7</param>
    /// <param name="ER">Input argument #8</param>
    /// <param name="EI">Input argument #9</param>
    /// <param name="numArgsOut">The number of output arguments to return.</param>
    /// <returns>Array of MWArray output arguments.</returns>
    ///
    public MWArray[] SolveQP(int numArgsOut, MWArray X0, MWArray OP, MWArray OQ, MWArray IQ, MWArray IR, MWArray II, 
                             MWArray EQ, MWArray ER, MWArray EI)
    {
      // Nine inputs plus the output count is the widest fixed form. The order must follow the
      // function's parameters, X0 through EI.
      return mcr.EvaluateFunction(numArgsOut, "SolveQP", X0, OP, OQ, IQ, IR, II, EQ, ER, EI);
    }

    /// <summary>
    /// Provides an interface for the SolveQP function in which the input and output
    /// arguments are specified as an array of MWArrays.
    /// </summary>
    /// <remarks>
    /// This method will allocate and return by reference the output argument array.
    /// </remarks>
    /// <param name="numArgsOut">The number of output arguments to return</param>
    /// <param name="argsOut">Array of MWArray output arguments</param>
    /// <param name="argsIn">Array of MWArray input arguments</param>
    ///
    public void SolveQP(int numArgsOut, ref MWArray[] argsOut, MWArray[] argsIn)
    {
      // argsIn is passed in order with no count check here. argsOut is reassigned through the
      // reference.
      mcr.EvaluateFunction("SolveQP", numArgsOut, ref argsOut, argsIn);
    }
    
    /// <summary>
    /// This method will cause a MATLAB figure window to behave as a modal dialog box.
    /// The method will not return until all the figure windows associated with this
    /// component have been closed.
    /// </summary>
    /// <remarks>
    /// An example of when this method is needed is:
    /// <list type="bullet">
    /// <item>
    /// Use MATLAB to create a figure window.  The figure window will be
    /// associated with a MATLAB-based COM component.
    /// </item>
    /// <item>
    /// Write an application that instantiates and calls a method
    /// in the MATLAB-based COM component that displays the figure window.
    /// </item>
    /// <item>
    /// If the application does not call WaitForFiguresToDie() the
    /// application will continue to run until it explicitly closes
    /// the figure window.
    /// </item>
    /// </list>
    /// </remarks>
    public void WaitForFiguresToDie()
    {
      // mcr is shared by every Solver, so the wait covers figures opened through any instance, not
      // just this one. The calling thread is held for the whole wait.
      mcr.WaitForFiguresToDie();
    }


    #endregion Methods

    #region Class Members

    /// <summary>
    /// This is assigned only by the static constructor, and only on the path that runs to
    /// completion. Any instance method that runs therefore sees it set. Because it is static it
    /// outlives any single Solver and is never released by Dispose.
    /// </summary>
    private static MWMCR mcr= null;

    /// <summary>
    /// This is a per-instance flag, read only by Dispose(bool). It guards that method against
    /// running its body twice for the same object.
    /// </summary>
    private bool disposed= false;
    #endregion Class Members
  }
}

#pragma warning restore 1591
