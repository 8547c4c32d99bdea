/*
 * Builds one boundary outline per floor level of a building. At level n it takes every shape with
 * more than n floors, turns each into a polygon from the first points of its lines, and unions
 * them through BooleanShape; a lone polygon is kept as is with a false flag. The loop ends at the
 * first level no shape reaches, so the list index equals the floor level, and baseOnly stops after
 * level 0.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Utility.Geometry;
using System.Drawing;

namespace ProceduralMass.Variation
{
	public class UnionShape
	{
		public Mass.MassBuilding Building { get; set; }
		public List<Tuple<PointF[][], bool[]>> GetBoundaryUnion(bool baseOnly = false)
		{
			var result = new List<Tuple<PointF[][], bool[]>>();
			int count = 0;
			do
			{
				int lCount = 0;
				for (int i = 0; i < Building.Shapes.Count; i++)
				{
					if (Building.Shapes[i].Floors > count)
						lCount++;
				}
				if (lCount == 0)
					break;
				PointF[][] polygons = new PointF[lCount][];
				int j = 0;
				for (int i = 0; i < Building.Shapes.Count; i++)
				{
					if (Building.Shapes[i].Floors > count)
					{
						var lines = Building.Shapes[i].GetLines();
						polygons[j] = new PointF[lines.Count];
						for (int k = 0; k < lines.Count; k++)
						{
							polygons[j][k] = (PointF)lines[k].Point1;
						}
						j++;
					}
				}
				if (polygons.Length == 1)
					result.Add(new Tuple<PointF[][], bool[]>(polygons, new bool[]{ false }));
				else
					result.Add(BooleanShape.UnionPolygon(polygons)); 
				count++;
			} while (!baseOnly);
			return result;
		}
	}
}
