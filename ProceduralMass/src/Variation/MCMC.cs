/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using ILNumerics;
using System.Windows.Forms;

namespace ProceduralMass.Variation
{
    public class MCMC
    {
        public MCMC()
        {
        }
    }
}
