namespace ProceduralMass.Common
{
    public static class Settings
    {
        static Settings()
        {
            // Tolerance for comparing lengths and coordinates as equal.
            NumericThreshold = 0.0001f;
            NumericAngleThreshold = 0.01f;//approximately 0.5 degree
            // MouseThreshold and SnapThreshold share one value, so manual and automatic snapping
            // react at the same distance.
            MouseThreshold = 5.0f;
            SnapThreshold = 5.0f;
            GridSize = 0.1f;
            MouseRotationSize = 20;

            SnapDirectionThreshold = 0.1f;
            RoundMoreDigits = 1;
            RoundAngleMoreDigits = 3;

            GraphVertexSize = 0.2f;
            DefaultRefImageZoom = 0.01f;
        }

        /// <summary>
        /// NumericThreshold
        /// </summary>
        public static float NumericThreshold { get; set; }

        /// <summary>
        /// NumericAngleThreshold
        /// </summary>
        public static float NumericAngleThreshold { get; set; }

        /// <summary>
        /// the approximate threshold of snapping by mouse
        /// </summary>
        public static float MouseThreshold { get; set; }

        /// <summary>
        /// the approximate threshold of snapping automatically
        /// </summary>
        public static float SnapThreshold { get; set; }

        /// <summary>
        /// grid size
        /// </summary>
        public static float GridSize { get; set; }

        /// <summary>
        /// the size of mouse rotation
        /// </summary>
        public static float MouseRotationSize { get; set; }

        /// <summary>
        /// the angle threshold of snapping direction work
        /// </summary>
        public static float SnapDirectionThreshold { get; set; }
        public static int RoundMoreDigits { get; set; }
        public static int RoundAngleMoreDigits { get; set; }

        public static float DefaultRefImageZoom { get; set; }
        public static float GraphVertexSize { get; set; }
    }
}
