/*
 * Defines an equilateral-triangle mass whose local shape is a unit triangle, scaled uniformly by
 * its side length and placed by the base class's transform. Every world-space operation (bounding
 * box, 2D fill and outline, anchors, edge lines) maps the three unit vertices through
 * TransformPoint. Create3DRendering writes one facade per edge, a top cap and per-floor outline
 * loops into caller-supplied streams. Dragging an anchor either resizes the triangle about its
 * origin or, in secondary order, pivots it around a vertex recorded by OnDragBegin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.UI;
using ProceduralMass.Editor;
using ProceduralMass.Utility;

using SlimDX;


namespace ProceduralMass.Mass.Shape
{
    public class MassEquilateralTriangle: MassShape
    {
        /// <summary>
        /// World position of the vertex held fixed during a secondary drag; OnDragBegin sets it and
        /// OnDragSecondary reads it.
        /// </summary>
        PointF ptn1;

        /// <summary>
        /// Unit triangle with side 1: base vertices 0 and 1 at x = ±0.5 on the local x axis, apex 2
        /// at height √3/2, so the local origin is the base midpoint.
        /// </summary>
        float[] Xs = { -0.5f, 0.5f, 0 };
        float[] Ys = { 0, 0, (float)Math.Sqrt(3) / 2 };

        public MassEquilateralTriangle() : base( true )
        {
            AbstractShape = new MassAbstractTriangle();
            AbstractShape.UpdateShape( this );
        }

        protected internal override int FacadeNumber
        {
            get { return 3; }
        }

        public override void UpdateStatistic()
        {

            MassPoint[] ancherPoints = new MassPoint[3];

            for (int i = 0; i < 3; i++)
            {
                // Transformed corners give the world-space bounding box; with rotation, any corner
                // may supply a minimum or maximum.
                ancherPoints[i] = TransformPoint( new MassPoint(Xs[i], Ys[i] ) );

            }

            XMin = Math.Min( Math.Min( ancherPoints[0].X, ancherPoints[1].X ), ancherPoints[2].X );
            XMax = Math.Max( Math.Max( ancherPoints[0].X, ancherPoints[1].X ), ancherPoints[2].X );
            YMin = Math.Min( Math.Min( ancherPoints[0].Y, ancherPoints[1].Y ), ancherPoints[2].Y );
            YMax = Math.Max( Math.Max( ancherPoints[0].Y, ancherPoints[1].Y ), ancherPoints[2].Y );

        }


        public override void Create3DRendering( DataStream dsPos, DataStream dsNormal, DataStream dsCol, DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos )
        {
            // Index count is derived from bytes written since this position.
            int lastPos = (int)dsIndex.Position;

            
            //outer facades
            int i, j;
            for ( i = 0; i < 3; i++ )
            {
                // Wraps vertex 2 back to 0 so the third facade closes the triangle.
                j = ( i + 1 ) % 3;
                CreateFacade( new Vector2( Xs[i], Ys[i] ), new Vector2( Xs[j], Ys[j] ), dsPos, dsNormal, dsCol, dsIndex, ref currentIndex );

            }

            //top
            for ( i = 0; i < 3; i++ )
            {
                dsPos.Write( GetVector4( Xs[i], Ys[i], 1 ) );
                dsNormal.Write( new Vector3( 0, 0, -1 ) );
                // Colour channels are scaled from 0–255 to 0–1.
                dsCol.Write( new Vector4(Color.R / 255f, Color.G / 255f, Color.B / 255f, Color.A / 255f ) );

            }



            // Writes Floors + 1 outline loops at evenly spaced heights, e.g. Floors 2 gives z = 0,
            // 0.5 and 1.
            for ( int step = 0; step <= Floors; step++)
            {
                float z = (1f / Floors) * step;

                for ( i = 0; i < 3; i++ )
                {
                    dsVerticesPos.Write( GetVector4( Xs[i], Ys[i], z ) );
                }

                // Repeats the first vertex so each loop is a closed outline of 4 vertices.
                dsVerticesPos.Write( GetVector4( Xs[0], Ys[0], z ) );

                LineVerticesNum = 4;

            }

            

            //top
            dsIndex.WriteRange( new uint[] { currentIndex, currentIndex + 1, currentIndex + 2 } );

            currentIndex += 3;
            // Indices are 4-byte uints, so bytes written divided by 4 gives the index count.
            IndexNum = ((int)(dsIndex.Position) - lastPos) / 4;
        }

        public override void Render2D(IGraphics g, Brush b)
        {
           
            PointF[] points = new PointF[3];
            for ( int i = 0; i < 3; i++ )
            {
                points[i] = TransformPoint( new MassPoint( Xs[i], Ys[i] ) );
            }
            g.FillPolygon( b, points );
        }

        public override void Render2D( IGraphics g, Pen pen )
        {
          
            for ( int i = 0; i < 3; i++ )
            {
                int j = ( i + 1 ) % 3;
                g.DrawLine( pen, TransformPoint( new MassPoint( Xs[i], Ys[i] ) ), TransformPoint( new MassPoint( Xs[j], Ys[j] ) ) );
            }

        }

        public override float UIRadius
        {
            get
            {
                // Equals the triangle's height; side 2 gives about 1.732.
                return ( _scaling.X ) * (float)Math.Sqrt(3) / 2f;

            }
        }

        public override MassPoint [] GetAncherPoints()
        {
            MassPoint[] points = new MassPoint[ 3 ];
            for ( int i = 0; i < 3; i++ )
            {
                points[i] = TransformPoint( new MassPoint( Xs[i], Ys[i] ) );

            }

            return points;

        }

        public override float Area
        {
            // Side 2 gives 4 × √3/4 ≈ 1.732.
            get { return Side * Side * (float)Math.Sqrt(3)/4 ; }
        }

        /// <summary>
        /// Hidden from the property grid so size is only edited through Side, which keeps both
        /// scale axes equal.
        /// </summary>
        [Browsable (false)]
        public override Vector2 Scaling
        {
            get
            {
                return base.Scaling;
            }
            set
            {
                base.Scaling = value;
            }
        }

        [Category("EquilateralTriangle"), Lockable(true)]
        [Description("Length of side.")]
        public float Side
        {
            get
            {
                return _scaling.X;
            }
            set
            {
                // Clamps tiny or negative sides up to the numeric threshold.
                if ( value < Settings.NumericThreshold )
                {
                    value = Settings.NumericThreshold;
                }
                
                // Both axes get the same value so the shape stays equilateral; the transform
                // matrix is rebuilt afterwards.
                _scaling.X = _scaling.Y = NumericUtility.RoundValue( value );
                BuildMatrix();
            }
        }
      
        protected override void SaveAttributes( XmlNode xmlNode, XmlDocument xmlDoc )
        {
            // Side is stored under the attribute name "Size".
            XmlIO.SetAttribute( xmlNode, xmlDoc, "Size", Side );
            XmlIO.SetAttribute( xmlNode, xmlDoc, "Rotation", Rotation );

        }

         protected override void LoadAttributes( XmlNode xmlNode )
        {
            // Missing attributes fall back to side 1 and rotation 0.
            Side = XmlIO.GetAttributeFloat( xmlNode, "Size", 1 );
            Rotation = XmlIO.GetAttributeFloat( xmlNode, "Rotation", 0 );
        }


        public override void OnDragBegin(int ancherIdx, int order = 1)
        {
            base.OnDragBegin( ancherIdx, order );
            if(DragAncherIndex >=0 && order == 2)
            {
                for (int i = 0; i < 3; i++)
                {
                    // The fixed vertex is the one before the dragged anchor: anchor 0 keeps 2,
                    // anchor 1 keeps 0, anchor 2 keeps 1.
                    int t = (DragAncherIndex + 2) % 3;
                    ptn1 = TransformPoint(new MassPoint(Xs[t], Ys[t]));

                }
            }

        }

        public override void OnDrag( PointF pt, CanvasLockDirection lockDir = CanvasLockDirection.All )
        {
            base.OnDrag( pt, CanvasLockDirection.All );

            // Offset of the pointer from the shape's origin, the base midpoint.
            float dx = pt.X - X;
            float dy = pt.Y - Y;


            if(DragAncherIndex == 2)
            {
                // Dragging the apex projects the offset onto the rotated local y axis to get the
                // height; side = height × 2/√3, so height √3 gives side 2.
                if(lockDir != CanvasLockDirection.HorizontalLocal )
                    Side = (float)(Math.Max(-dx * Math.Sin(Rotation) + dy * Math.Cos(Rotation), 0))  * 2 / (float)Math.Sqrt(3);
            }
            else
            {
                // Base anchors project onto the rotated local x axis; since they sit at ±Side/2,
                // an offset of 3 gives side 6.
                if ( lockDir != CanvasLockDirection.VerticalLocal )
                    Side = (float)Math.Abs( dx * Math.Cos( Rotation ) + dy * Math.Sin( Rotation ) ) * 2;

            }
           
            
        }

        public override void OnDragSecondary(PointF pt)
        {
            float dx = pt.X - ptn1.X;
            float dy = pt.Y - ptn1.Y;
            
            // Side is the distance between the dragged point and the fixed vertex.
            Side = (float)Math.Sqrt(dx*dx+dy*dy);

            float rot = (float)Math.Atan2( dy, dx );
            switch (DragAncherIndex)
            {
                case 0:
                    // From vertex 2 to vertex 0 the unrotated edge points at −120°, so 120° is
                    // added back; the origin is then half a side along the new x axis from vertex
                    // 0.
                    rot = rot + (float)Math.PI * 2 / 3;
                    if ( rot > Math.PI ) rot -= 2 * (float)Math.PI;

                    X = pt.X + (float)Math.Cos( rot ) * Side / 2;
                    Y = pt.Y + (float)Math.Sin( rot ) * Side / 2;
                    break;
                case 1:
                    // Vertices 0 and 1 lie on the base, so the edge angle is the rotation and
                    // their midpoint is the origin.
                    X = (pt.X + ptn1.X) / 2;
                    Y = (pt.Y + ptn1.Y) / 2;
                    break;
                default:
                    // From vertex 1 to the apex the unrotated edge points at 120°. Rotation 0 with
                    // the apex at (0, √3/2) gives 0, and the origin is (0.5, 0) minus (0.5, 0).
                    rot = rot - (float)Math.PI * 2 / 3;
                    if ( rot < -Math.PI ) rot += 2 * (float)Math.PI;
                    else if ( rot == -Math.PI ) rot = (float)Math.PI;

                    X = ptn1.X - (float)Math.Cos( rot ) * Side / 2;
                    Y = ptn1.Y - (float)Math.Sin( rot ) * Side / 2;
                    break;
            }

            Rotation = rot;

        }

        /// <summary>
        /// Returns the three edges in world coordinates, ordered 0→1, 1→2, 2→0.
        /// </summary>
        public override List<MassLine> GetLines()
        {
            List<MassLine> lines = new List<MassLine>();

            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                lines.Add( new MassLine( TransformPoint( new MassPoint( Xs[i], Ys[i] ) ),
                                    TransformPoint( new MassPoint( Xs[j], Ys[j] ) ) ) );
            }

            return lines;

        }

        public override void CloneAttributes( MassShape shape )
        {
            // Only side and rotation are copied; the target is cast with as, so it must be a
            // MassEquilateralTriangle.
            MassEquilateralTriangle t = shape as MassEquilateralTriangle;
            t.Side = Side;
            t.Rotation = Rotation;

        }

    }
}
