/*
 * Holds one target value for a shape index and line index, read from a tab-separated text line.
 */
using System;

namespace ProceduralMass.Variation
{
	public class VariationGoal
	{
		public int Shape { get; set; }
		public int Line { get; set; }
		public float Goal { get; set; }

		/// <summary>
		/// Expects fields in shape, line, goal order; fewer than three fields or non-numeric text
		/// makes the parse throw.
		/// </summary>
		public static VariationGoal Parse(string value)
		{
			var parts = value.Split('\t');
			var goal = new VariationGoal()
			{
				Shape = int.Parse(parts[0]),
				Line = int.Parse(parts[1]),
				Goal = float.Parse(parts[2])
			};

			return goal;
		}
	}
}
