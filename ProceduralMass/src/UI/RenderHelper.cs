/*
 * Draws fixed-size pixel markers at a position that IGraphics.PointToScreen converts to screen
 * coordinates. Each method converts the point first, then offsets in screen units, so marker size
 * does not depend on that conversion.
 */
using System;
using System.Drawing;

namespace ProceduralMass.UI
{
  public static class RenderHelper
  {
    public static void RenderCross( IGraphics g, Pen pen, PointF pos )
    {
      var p = g.PointToScreen( pos );
      g.Graphics.DrawLine( pen, p.X - 8.0f, p.Y, p.X + 8.0f, p.Y );
      g.Graphics.DrawLine( pen, p.X, p.Y - 8.0f, p.X, p.Y + 8.0f );
    }
    public static void RenderAncherPoint( IGraphics g, Pen pen, PointF pos )
    {
      var p = g.PointToScreen( pos );
      // A 12x12 square centred on the point.
      g.Graphics.DrawRectangle( pen, p.X - 6.0f, p.Y - 6.0f, 12.0f, 12.0f );
    }

    public static void RenderArrow( IGraphics g, Pen pen, PointF pos, float dir )
    {
      var p0 = g.PointToScreen( pos );
      // dir is in radians; the shaft runs 16 pixels from the point.
      var p1 = new PointF( p0.X + (float)Math.Cos( dir ) * 16.0f, p0.Y + (float)Math.Sin( dir ) * 16.0f );
      var p2 = new PointF( p0.X + (float)Math.Cos( dir ) *  8.0f, p0.Y + (float)Math.Sin( dir ) *  8.0f );

      // The head lines go from the tip to points 4 pixels either side of the shaft's midpoint; for
      // dir 0 that is (x+8, y±4).
      var pa = new PointF( p2.X - (float)Math.Sin( dir ) *  4.0f, p2.Y + (float)Math.Cos( dir ) *  4.0f );
      var pb = new PointF( p2.X + (float)Math.Sin( dir ) *  4.0f, p2.Y - (float)Math.Cos( dir ) *  4.0f );
      g.Graphics.DrawLine( pen, p0.X, p0.Y, p1.X, p1.Y );
      g.Graphics.DrawLine( pen, p1.X, p1.Y, pa.X, pa.Y );
      g.Graphics.DrawLine( pen, p1.X, p1.Y, pb.X, pb.Y );
    }
  }
}
