/*
 * Gives instance access to the static Settings values, one property per setting, so every instance
 * reads and writes the same shared state. Each getter returns the stored value directly, and each
 * setter first swaps an out-of-range value for a fixed fallback and then stores it. The float
 * settings treat zero and negative numbers as out of range, while the two digit counts only reject
 * negative numbers.
 */
namespace ProceduralMass.Common
{
    /// <summary>
    /// Instance wrapper around the global settings, clamping invalid values to defaults.
    /// </summary>
    public class SettingsInstance
    {
        public float NumericThreshold
        {
            get
            {
                return Settings.NumericThreshold;
            }
            set
            {
                // A zero or negative threshold is replaced by 0.0001 rather than rejected, so
                // assigning -3 stores 0.0001 in the shared settings.
                if (value <= 0)
                    value = 0.0001f;
                Settings.NumericThreshold = value;
            }
        }

        public float NumericAngleThreshold
        {
            get
            {
                return Settings.NumericAngleThreshold;
            }
            set
            {
                // Same pattern with a fallback of 0.01. The setter never throws, so a caller
                // cannot tell a replaced value from the one it passed.
                if (value <= 0)
                    value = 0.01f;
                Settings.NumericAngleThreshold = value;
            }
        }

        public float MouseThreshold
        {
            get
            {
                return Settings.MouseThreshold;
            }
            set
            {
                if (value <= 0)
                    value = 5f;
                Settings.MouseThreshold = value;
            }
        }

        public float SnapThreshold
        {
            get
            {
                return Settings.SnapThreshold;
            }
            set
            {
                // The mouse and snap thresholds share the fallback 5, while GridSize and
                // SnapDirectionThreshold fall back to 0.1.
                if (value <= 0)
                    value = 5f;
                Settings.SnapThreshold = value;
            }
        }

        public float GridSize
        {
            get
            {
                return Settings.GridSize;
            }
            set
            {
                if (value <= 0)
                    value = 0.1f;
                Settings.GridSize = value;
            }
        }

        public float MouseRotationSize
        {
            get
            {
                return Settings.MouseRotationSize;
            }
            set
            {
                if (value <= 0)
                    value = 20f;
                Settings.MouseRotationSize = value;
            }
        }

        public float SnapDirectionThreshold
        {
            get
            {
                return Settings.SnapDirectionThreshold;
            }
            set
            {
                if (value <= 0)
                    value = 0.1f;
                Settings.SnapDirectionThreshold = value;
            }
        }

        public int RoundMoreDigits
        {
            get
            {
                return Settings.RoundMoreDigits;
            }
            set
            {
                // Unlike the float settings, zero passes here and only a negative count is
                // replaced, so 0 stays 0 but -2 becomes 1.
                if (value < 0)
                    value = 1;
                Settings.RoundMoreDigits = value;
            }
        }

        public int RoundAngleMoreDigits
        {
            get
            {
                return Settings.RoundAngleMoreDigits;
            }
            set
            {
                // The angle digit count falls back to 3 instead of 1 when a negative value is
                // assigned.
                if (value < 0)
                    value = 3;
                Settings.RoundAngleMoreDigits = value;
            }
        }

        public float GraphVertexSize
        {
            get
            {
                return Settings.GraphVertexSize;
            }
            set
            {
                if (value <= 0)
                    value = 0.2f;
                Settings.GraphVertexSize = value;
            }
        }

        public float DefaultRefImageZoom
        {
            get
            {
                return Settings.DefaultRefImageZoom;
            }
            set
            {
                if (value <= 0)
                    value = 0.01f;
                Settings.DefaultRefImageZoom = value;
            }
        }
    }
}
