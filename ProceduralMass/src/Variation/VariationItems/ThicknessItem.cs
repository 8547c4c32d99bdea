/*
 * Turns the building's floor outlines into thickness limits for the optimizer. For selected
 * floors, GenerateExpression takes the union boundary and lets FindPairs find opposite edges with
 * solid area between them. BoundaryExpression then maps each edge back to a shape and a line.
 * Every distinct pair adds two entries to Expressions, one with a maximum and one with a minimum,
 * plus a segment in VisualLines or TowerLines. The geometry helpers work in a frame along an edge
 * direction, where a point's along coordinate is x·cos+y·sin and its offset across is
 * −x·sin+y·cos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.VariationItems
{
  public class ThicknessItem : VariationItem
  {
    public float ThicknessMin
    {
      get;
      set;
    }
    public float ThicknessMax
    {
      get;
      set;
    }

    /// <summary>
    /// This is the floor index from which pairs use TowerMin and TowerMax. The constructor's
    /// int.MaxValue puts no floor in that range.
    /// </summary>
    public int TowerStart
    {
      get;
      set;
    }
    public float TowerMin
    {
      get;
      set;
    }
    public float TowerMax
    {
      get;
      set;
    }

    private UnionShape UnionShape = new UnionShape();
    private BoundaryExpression BoundaryExpression = new BoundaryExpression();
    /// <summary>
    /// Rebuilt by each GenerateExpression call, with one segment per kept pair across the middle of
    /// the edges' overlap.
    /// </summary>
    public List<MassLine> VisualLines = new List<MassLine>();
    public List<MassLine> TowerLines = new List<MassLine>();

    public ThicknessItem()
    {
      TowerStart = int.MaxValue;
    }

    public void GenerateExpression()
    {
      UnionShape.Building = Building;
      var boundaries = UnionShape.GetBoundaryUnion(false);

      BoundaryExpression.Building = Building;
      VisualLines.Clear();
      TowerLines.Clear();
      var boundaryLines = new List<Tuple<BoundaryExpression.LineInfo[], bool>>();
      for (int i = 0; i < boundaries.Count; i++)
      {
        // Only floor index i is examined when some shape has Floors equal to i + 1.
        if (Building.Shapes.Any(ms => ms.Floors == i + 1))
        {
          BoundaryExpression.Boundary = boundaries[i];
          BoundaryExpression.HasExternalShape = false;
          BoundaryExpression.AnalyseBoundary();
          // Each pair holds (ring, edge) indices, which BoundaryExpression.Infos turns into the
          // shape index and line number behind that edge.
          var pairs = FindPairs(boundaries[i]);
          foreach (var pair in pairs)
          {
            var lis0 = BoundaryExpression.Infos[pair[0].Item1].LineInfos[pair[0].Item2];
            var lis1 = BoundaryExpression.Infos[pair[1].Item1].LineInfos[pair[1].Item2];
            if (lis0.Shape != lis1.Shape || lis0.Line != lis1.Line)
            {
              BoundaryExpression.LineInfo[] lis = new BoundaryExpression.LineInfo[2];
              // Sorting by shape then line, together with the tower flag, gives each pair one key.
              // A pair seen on several floors is therefore kept once, with the segment from the
              // lowest of those floors.
              if (lis0.Shape < lis1.Shape || (lis0.Shape == lis1.Shape && lis0.Line < lis1.Line))
              {
                lis[0] = lis0;
                lis[1] = lis1;
              }
              else
              {
                lis[0] = lis1;
                lis[1] = lis0;
              }
              bool isTower = i >= TowerStart;
              if (!boundaryLines.Any(p => p.Item2 == isTower && p.Item1[0].Shape == lis[0].Shape && p.Item1[0].Line == lis[0].Line && p.Item1[1].Shape == lis[1].Shape && p.Item1[1].Line == lis[1].Line))
              {
                boundaryLines.Add(new Tuple<BoundaryExpression.LineInfo[], bool>(lis, isTower));
                var line1 = new MassLine((MassPoint)boundaries[i].Item1[pair[0].Item1][pair[0].Item2], (MassPoint)boundaries[i].Item1[pair[0].Item1][(pair[0].Item2 + 1) % boundaries[i].Item1[pair[0].Item1].Length]);
                var line2 = new MassLine((MassPoint)boundaries[i].Item1[pair[1].Item1][pair[1].Item2], (MassPoint)boundaries[i].Item1[pair[1].Item1][(pair[1].Item2 + 1) % boundaries[i].Item1[pair[1].Item1].Length]);

                // In line1's frame, min1 and max1 are line1's ends and min2 and max2 are line2's,
                // negated because line2 runs the other way. For (0,0)–(10,0) and (8,5)–(2,5) the
                // overlap is 2 to 8 and mid is 5, so the segment is (5,0)–(5,5).
                float min1 = line1.Point1.X * (float)Math.Cos(line1.Dir) + line1.Point1.Y * (float)Math.Sin(line1.Dir);
                float max1 = line1.Point2.X * (float)Math.Cos(line1.Dir) + line1.Point2.Y * (float)Math.Sin(line1.Dir);
                float min2 = -(line2.Point1.X * (float)Math.Cos(line2.Dir) + line2.Point1.Y * (float)Math.Sin(line2.Dir));
                float max2 = -(line2.Point2.X * (float)Math.Cos(line2.Dir) + line2.Point2.Y * (float)Math.Sin(line2.Dir));

                float mid = (Math.Max(min1, max2) + Math.Min(max1, min2)) / 2;
                var line = new MassLine(PointOnLine(mid, line1), PointOnLine(-mid, line2));
                if (i < TowerStart)
                {
                  VisualLines.Add(line);
                }
                else
                {
                  TowerLines.Add(line);
                }
              }
            }
          }
        }
      }

      // Both lists grow in step, so entry k of Expressions uses the indices in entry k of
      // VariableIndices.
      if (Expressions == null)
      {
        Expressions = new List<QuadraticConstraint>();
      }
      Expressions.Clear();

      if (VariableIndices == null)
      {
        VariableIndices = new List<int[]>();
      }
      VariableIndices.Clear();

      foreach (var lis in boundaryLines)
      {
        QuadraticExpression exp;
        // Each shape owns four consecutive variables starting at its index × 4. Between two lines
        // of one shape the thickness is a single variable: 3 for an even line number, 2 for an odd
        // one.
        if (lis.Item1[0].Shape == lis.Item1[1].Shape)
        {
          exp = new QuadraticExpression(4);
          for (int i = 0; i < 4; i++)
          {
            exp.VariableIndices[i] = lis.Item1[0].Shape * 4 + i;
          }
          exp.Expression.Q[(lis.Item1[0].Line % 2 == 0) ? 3 : 2] = 1;
        }
        else
        {
          // The coefficients form n·(p1 − p0) plus half of one size variable from each shape. Here
          // n = (−sin, cos) comes from the first line info at its shape's rotation, and p0 and p1
          // are variables 0 and 1 of each shape.
          exp = new QuadraticExpression(8);
          for (int i = 0; i < 4; i++)
          {
            exp.VariableIndices[i] = lis.Item1[0].Shape * 4 + i;
            exp.VariableIndices[4 + i] = lis.Item1[1].Shape * 4 + i;
          }
          var ms = Building.Shapes[lis.Item1[0].Shape];
          double cos = lis.Item1[0].Cos(ms.Rotation);
          double sin = lis.Item1[0].Sin(ms.Rotation);
          exp.Expression.Q[0] = sin;
          exp.Expression.Q[1] = -cos;
          exp.Expression.Q[4] = -sin;
          exp.Expression.Q[5] = cos;
          exp.Expression.Q[(lis.Item1[0].Line % 2 == 0) ? 3 : 2] = 0.5;
          exp.Expression.Q[(lis.Item1[1].Line % 2 == 0) ? 7 : 6] = 0.5;
        }
        // R holds the negated maximum, and the negated expression holds the minimum in R. Tower
        // pairs take the tower limits.
        exp.Expression.R = -(lis.Item2 ? TowerMax : ThicknessMax);
        exp.Expression.IsEquality = false;
        Expressions.Add(exp.Expression);
        VariableIndices.Add(exp.VariableIndices);

        var negativeExp = -exp;
        negativeExp.Expression.R = lis.Item2 ? TowerMin : ThicknessMin;
        negativeExp.Expression.IsEquality = false;
        Expressions.Add(negativeExp.Expression);
        VariableIndices.Add(negativeExp.VariableIndices);
      }
    }

    /// <summary>
    /// Returns the (ring, edge) indices of edge pairs that are antiparallel within the angle
    /// threshold and face each other with a positive gap. Their extents must overlap along the
    /// direction, and somewhere the rectangle between them, at least as long as the gap, must lie
    /// wholly inside the boundary. Edge j of a ring runs from point j to the next point, wrapping
    /// to point 0.
    /// </summary>
    public static List<Tuple<int, int>[]> FindPairs(Tuple<PointF[][], bool[]> boundary)
    {
      var pairs = new List<Tuple<int, int>[]>();
      float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
      var lines = new List<MassLine>();
      var ids = new List<Tuple<int, int>>();
      for (int i = 0; i < boundary.Item1.Length; i++)
      {
        for (int j = 0; j < boundary.Item1[i].Length; j++)
        {
          lines.Add(new MassLine(boundary.Item1[i][j], boundary.Item1[i][(j + 1) % boundary.Item1[i].Length]));
          ids.Add(new Tuple<int, int>(i, j));
          if (minX > boundary.Item1[i][j].X) minX = boundary.Item1[i][j].X;
          if (maxX < boundary.Item1[i][j].X) maxX = boundary.Item1[i][j].X;
          if (minY > boundary.Item1[i][j].Y) minY = boundary.Item1[i][j].Y;
          if (maxY < boundary.Item1[i][j].Y) maxY = boundary.Item1[i][j].Y;
        }
      }

      for (int i = 0; i < lines.Count; i++)
      {
        for (int j = i + 1; j < lines.Count; j++)
        {
          float dirDif = Math.Abs(lines[i].Dir - lines[j].Dir);
          if (Math.Abs(dirDif - Math.PI) <= Settings.NumericAngleThreshold)
          {
            // dist is line j's offset along line i's left normal. Because the lines are
            // antiparallel, a positive value also puts line i on line j's left.
            float dist = -(lines[j].Point1.X - lines[i].Point1.X) * (float)Math.Sin(lines[i].Dir) + (lines[j].Point1.Y - lines[i].Point1.Y) * (float)Math.Cos(lines[i].Dir);
            if (dist > Settings.NumericThreshold)
            {
              float min1 = lines[i].Point1.X * (float)Math.Cos(lines[i].Dir) + lines[i].Point1.Y * (float)Math.Sin(lines[i].Dir);
              float max1 = lines[i].Point2.X * (float)Math.Cos(lines[i].Dir) + lines[i].Point2.Y * (float)Math.Sin(lines[i].Dir);
              float min2 = -(lines[j].Point1.X * (float)Math.Cos(lines[j].Dir) + lines[j].Point1.Y * (float)Math.Sin(lines[j].Dir));
              float max2 = -(lines[j].Point2.X * (float)Math.Cos(lines[j].Dir) + lines[j].Point2.Y * (float)Math.Sin(lines[j].Dir));
              // In line i's frame, max2 and min2 are line j's low and high ends. An overlap that
              // is reversed within the threshold collapses to its midpoint.
              if (!(min1 > min2 + Settings.NumericThreshold || max2 > max1 - Settings.NumericThreshold))
              {
                float minOverlap = Math.Max(min1, max2);
                float maxOverlap = Math.Min(max1, min2);
                if (minOverlap > maxOverlap)
                {
                  maxOverlap = minOverlap = (minOverlap + maxOverlap) / 2;
                }

                // Each gap between consecutive positions that reaches into the overlap and is at
                // least dist long is tested as a rectangle between the lines. The pair is kept
                // once subtracting the boundary from that rectangle leaves nothing.
                var importantPosList = FindImportantPos(boundary, lines[i], lines[j]);
                bool found = false;
                int k;
                for (k = 0; k < importantPosList.Count - 1; k++)
                {
                  if (importantPosList[k + 1] < minOverlap + Settings.NumericThreshold)
                  {
                    continue;
                  }
                  if (importantPosList[k] > maxOverlap - Settings.NumericThreshold)
                  {
                    break;
                  }
                  if (importantPosList[k + 1] - importantPosList[k] >= dist - Settings.NumericThreshold)
                  {
                    var pts = new PointF[4];
                    pts[0] = PointOnLine(importantPosList[k], lines[i]);
                    pts[1] = PointOnLine(importantPosList[k + 1], lines[i]);
                    pts[2] = PointOnLine(-importantPosList[k + 1], lines[j]);
                    pts[3] = PointOnLine(-importantPosList[k], lines[j]);
                    var testPoly = new Tuple<PointF[][], bool[]>(new PointF[][] { pts }, new bool[] { false });
                    var remainingPolygon = BooleanShape.DifferencePolygon(testPoly, boundary);
                    if (remainingPolygon.Item1.Length == 0)
                    {
                      found = true;
                      break;
                    }
                  }
                }
                if (found)
                {
                  var pair = new Tuple<int, int>[] { ids[i], ids[j] };
                  pairs.Add(pair);
                }
              }
            }
          }
        }
      }
      return pairs;
    }

    /// <summary>
    /// Collects, sorted, the along coordinates where the boundary meets the strip between offsets
    /// l1 and l2. These are vertices inside the strip, line vertices at the ends of edges that
    /// enter or cross it, and points where edges cross l1 or l2. Edges staying on or below l1, or
    /// on or above l2, add nothing. Each ring is walked as closed, starting with the edge from its
    /// last vertex. A vertex can be listed twice, but the zero-length gap fails FindPairs' length
    /// test because dist exceeds the threshold.
    /// </summary>
    private static List<float> FindImportantPos(Tuple<PointF[][], bool[]> boundary, MassLine line1, MassLine line2)
    {
      List<float> ans = new List<float>();
      float dir = line1.Dir;
      float l1 = -line1.Point1.X * (float)Math.Sin(dir) + line1.Point1.Y * (float)Math.Cos(dir);
      float l2 = -line2.Point1.X * (float)Math.Sin(dir) + line2.Point1.Y * (float)Math.Cos(dir);

      for (int i = 0; i < boundary.Item1.Length; i++)
      {
        int lastResult = IsInsideParallelLines(boundary.Item1[i].Last(), dir, l1, l2);
        PointF lastPoint = boundary.Item1[i].Last();
        for (int j = 0; j < boundary.Item1[i].Length; j++)
        {
          int currResult = IsInsideParallelLines(boundary.Item1[i][j], dir, l1, l2);
          PointF currPoint = boundary.Item1[i][j];
          switch (currResult)
          {
            case 0:
              ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
              switch (lastResult)
              {
                case -1:
                case 1:
                  ans.Add(lastPoint.X * (float)Math.Cos(dir) + lastPoint.Y * (float)Math.Sin(dir));
                  break;
                case -2:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  break;
                case 2:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  break;
              }
              break;
            case -1:
              switch (lastResult)
              {
                case 0:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  break;
                case 1:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  ans.Add(lastPoint.X * (float)Math.Cos(dir) + lastPoint.Y * (float)Math.Sin(dir));
                  break;
                case 2:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  break;
              }
              break;
            case 1:
              switch (lastResult)
              {
                case 0:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  break;
                case -1:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  ans.Add(lastPoint.X * (float)Math.Cos(dir) + lastPoint.Y * (float)Math.Sin(dir));
                  break;
                case -2:
                  ans.Add(currPoint.X * (float)Math.Cos(dir) + currPoint.Y * (float)Math.Sin(dir));
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  break;
              }
              break;
            case -2:
              switch (lastResult)
              {
                case 0:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  break;
                case 1:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  ans.Add(lastPoint.X * (float)Math.Cos(dir) + lastPoint.Y * (float)Math.Sin(dir));
                  break;
                case 2:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  break;
              }
              break;
            case 2:
              switch (lastResult)
              {
                case 0:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  break;
                case -1:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  ans.Add(lastPoint.X * (float)Math.Cos(dir) + lastPoint.Y * (float)Math.Sin(dir));
                  break;
                case -2:
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l1));
                  ans.Add(IntersectLine(lastPoint, currPoint, dir, l2));
                  break;
              }
              break;
          }
          lastResult = currResult;
          lastPoint = currPoint;
        }
      }

      ans.Sort();
      return ans;
    }

    /// <summary>
    /// Points within the threshold of l1 or l2 count as on that line (−1 or 1) before the side
    /// tests. Otherwise −2 means below l1, 2 above l2 and 0 between. l1 &lt; l2 holds because
    /// FindPairs requires a positive dist.
    /// </summary>
    private static int IsInsideParallelLines(PointF pt, float dir, float l1, float l2)
    {
      float dist = -pt.X * (float)Math.Sin(dir) + pt.Y * (float)Math.Cos(dir);
      if (Math.Abs(dist - l1) < Settings.NumericThreshold)
      {
        return -1;
      }
      if (Math.Abs(dist - l2) < Settings.NumericThreshold)
      {
        return 1;
      }
      if (dist < l1)
      {
        return -2;
      }
      if (dist > l2)
      {
        return 2;
      }
      return 0;
    }
    /// <summary>
    /// Interpolates the along coordinate linearly in the offset. Offsets 0 and 10 with along
    /// coordinates 0 and 4 and l = 5 give r = 0.5 and a result of 2. Callers pass endpoints
    /// classified on different sides, so the offsets differ.
    /// </summary>
    private static float IntersectLine(PointF pt1, PointF pt2, float dir, float l)
    {
      float dist1 = -pt1.X * (float)Math.Sin(dir) + pt1.Y * (float)Math.Cos(dir);
      float dist2 = -pt2.X * (float)Math.Sin(dir) + pt2.Y * (float)Math.Cos(dir);
      float par1 = pt1.X * (float)Math.Cos(dir) + pt1.Y * (float)Math.Sin(dir);
      float par2 = pt2.X * (float)Math.Cos(dir) + pt2.Y * (float)Math.Sin(dir);
      float r = (l - dist1) / (dist2 - dist1);
      float ans = par1 * (1 - r) + par2 * r;
      return ans;
    }

    /// <summary>
    /// Returns the point on the line's infinite extension whose along coordinate in the line's own
    /// direction is pos. For the second, reversed line of a pair, callers pass −pos.
    /// </summary>
    public static PointF PointOnLine(float pos, MassLine line)
    {
      float par = line.Point1.X * (float)Math.Cos(line.Dir) + line.Point1.Y * (float)Math.Sin(line.Dir);
      float x = line.Point1.X + (pos - par) * (float)Math.Cos(line.Dir);
      float y = line.Point1.Y + (pos - par) * (float)Math.Sin(line.Dir);
      return new PointF(x, y);
    }
  }
}
