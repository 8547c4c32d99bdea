// Stand-in for the MATLAB Runtime's component runtime (MathWorks.MATLAB.NET.Utility.MWMCR in MWArray.dll, not
// served by any registry). There is no compiled archive: each function call is handed to Octave (octave-cli), which
// runs the M-function of that name from the component's folder on the input arrays and writes back the outputs.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using MathWorks.MATLAB.NET.Arrays;

namespace MathWorks.MATLAB.NET.Utility
{
    public class MWMCR
    {
        // Octave prologue: mw_put writes an array in the form MWArray.Read takes back.
        private const string Prologue = @"1;
function mw_put(fid, v)
  if iscell(v)
    fprintf(fid, 'C %d %d\n', rows(v), columns(v));
    for k = 1:numel(v)
      mw_put(fid, v{k});
    end
  else
    fprintf(fid, 'N %d %d %d\n', rows(v), columns(v), isa(v, 'int32'));
    fprintf(fid, '%.17g\n', double(v(:)));
  end
end
";

        private readonly string path;

        /// <summary>
        /// The stand-in runtime needs no start-up, so it is always ready.
        /// </summary>
        public static bool MCRAppInitialized { get { return true; } }

        /// <summary>
        /// path is the folder holding the component's M-files; the archive stream is not needed.
        /// </summary>
        public MWMCR(string componentId, string path, Stream embeddedCtf, bool b)
        {
            this.path = path;
        }

        public MWArray EvaluateFunction(string name, params MWArray[] args)
        {
            return EvaluateFunction(1, name, args)[0];
        }

        public void EvaluateFunction(string name, int numArgsOut, ref MWArray[] argsOut, MWArray[] argsIn)
        {
            argsOut = EvaluateFunction(numArgsOut, name, argsIn);
        }

        public MWArray[] EvaluateFunction(int numArgsOut, string name, params MWArray[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mwmcr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string outFile = Path.Combine(dir, "out.txt");
                var sb = new StringBuilder(Prologue);
                sb.AppendFormat("addpath({0});\nargs = {{", Quote(path));
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    args[i].WriteOctave(sb);
                }
                sb.Append("};\n");
                if (numArgsOut > 0)
                {
                    sb.AppendFormat("out = cell(1, {0});\n[out{{:}}] = feval({1}, args{{:}});\n", numArgsOut, Quote(name));
                }
                else
                {
                    sb.AppendFormat("out = {{}};\nfeval({0}, args{{:}});\n", Quote(name));
                }
                sb.AppendFormat("fid = fopen({0}, 'w');\nfor k = 1:numel(out)\n  mw_put(fid, out{{k}});\nend\nfclose(fid);\n", Quote(outFile));
                string script = Path.Combine(dir, "mwcall.m");
                File.WriteAllText(script, sb.ToString());

                var info = new ProcessStartInfo("octave-cli", "--norc --quiet --no-window-system \"" + script + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                Process process;
                try
                {
                    process = Process.Start(info);
                }
                catch (Win32Exception e)
                {
                    throw new InvalidOperationException("The MATLAB stand-in needs Octave: octave-cli was not found "
                        + "(install it with: apt-get install --no-install-recommends octave).", e);
                }
                using (process)
                {
                    var stderr = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException(string.Format("Octave failed in {0}: {1}", name, stderr.Result.Trim()));
                    }
                }

                string[] tokens = File.ReadAllText(outFile).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                var result = new MWArray[numArgsOut];
                int pos = 0;
                for (int i = 0; i < numArgsOut; i++)
                {
                    result[i] = MWArray.Read(tokens, ref pos);
                }
                return result;
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// octave-cli runs without a window system, so no figure is ever open.
        /// </summary>
        public void WaitForFiguresToDie()
        {
        }

        private static string Quote(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }
    }
}
