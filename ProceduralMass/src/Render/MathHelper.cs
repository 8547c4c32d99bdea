using System;

namespace ProceduralMass.Render
{
    public static class MathHelper
    {
        /// <summary>
        /// π as a float, for angle arithmetic in floats.
        /// </summary>
        public const float PI = (float)Math.PI;
    }
}
