/*
 * Rhombus shape built from four unit vertices in local space, each mapped to the canvas by the
 * shape's transform, where the X and Y scaling are the two diagonals. Bounds, 3D buffers, 2D
 * drawing, anchors and edge lines all walk these vertices in the same order. Side and Angle are
 * derived from the diagonals and write back through the diagonal setters, which clamp, round and
 * rebuild the matrix. Dragging is a sequence: OnDragBegin caches a fixed vertex for the drag
 * order, then OnDrag, OnDragSecondary or OnDragTertiary reshape the rhombus around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using System.Drawing;
using D3DViewer;
using SlimDX;
using ProceduralMass.Common;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.Optimization;

namespace ProceduralMass.Mass.Shape
{
	public class MassRhombus : MassShape
	{
		
		/// <summary>
		/// Vertices in order left, Y -0.5, right, Y +0.5, each half a diagonal from the centre. For
		/// vertex i, (i+1)&amp;3 is the next vertex, (i+3)&amp;3 the previous one and (i+2)&amp;3
		/// the opposite one.
		/// </summary>
		private static readonly float[] Xs = new float[] { -0.5f, 0.0f, 0.5f, 0.0f };
		private static readonly float[] Ys = new float[] { 0.0f, -0.5f, 0.0f, 0.5f };
		/// <summary>
		/// World position of the vertex before the dragged anchor, cached for order-2 drags and
		/// used as the fixed end of a side.
		/// </summary>
		private PointF ptn1;
		/// <summary>
		/// World position of the vertex opposite the dragged anchor, cached for order-3 drags and
		/// used as the fixed end of a diagonal.
		/// </summary>
		private PointF pto;

		public MassRhombus()
			: base(true)
		{
			// The abstract model is bound to this shape here, so its variable names can use this
			// shape's ID.
			this.AbstractShape = new MassAbstractParallelogram();
			AbstractShape.UpdateShape(this);
		}

		protected internal override int FacadeNumber
		{
			get { return 4; }
		}

		public override void UpdateStatistic()
		{
			// Rotation can make any corner extreme, so all four transformed corners are compared.
			MassPoint[] p = new MassPoint[4];
			for (int i = 0; i < 4; ++i)
			{
				p[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
			}
			XMin = Math.Min(Math.Min(p[0].X, p[1].X), Math.Min(p[2].X, p[3].X));
			XMax = Math.Max(Math.Max(p[0].X, p[1].X), Math.Max(p[2].X, p[3].X));
			YMin = Math.Min(Math.Min(p[0].Y, p[1].Y), Math.Min(p[2].Y, p[3].Y));
			YMax = Math.Max(Math.Max(p[0].Y, p[1].Y), Math.Max(p[2].Y, p[3].Y));
		}

		public override void Create3DRendering(DataStream dsPos, DataStream dsNormal, DataStream dsCol, DataStream dsIndex, ref uint currentIndex, DataStream dsVerticesPos)
		{
			// Saved so that IndexNum can be found from the number of bytes this call writes.
			int idxStart = (int)dsIndex.Position;

			int i, j;
			for (i = 0; i < 4; ++i)
			{
				j = (i + 1) & 0x3;

				CreateFacade(new Vector2(Xs[i], Ys[i]), new Vector2(Xs[j], Ys[j]),
					dsPos, dsNormal, dsCol, dsIndex, ref currentIndex);
			}

			for (int k = 0; k < 4; ++k)
			{
				dsPos.Write<Vector4>(GetVector4(Xs[k], Ys[k], 1.0f));
				dsNormal.Write<Vector3>(new Vector3(0, 0, -1));
				dsCol.Write<Vector4>(new Vector4(Color.R / 255.0f, Color.G / 255.0f, Color.B / 255.0f, Color.A / 255.0f));
			}

			// Floors+1 outline rings from z=0 to z=1, each of five vertices with the first one
			// repeated to close the loop. For example, Floors=2 gives rings at z=0, 0.5 and 1.
			for (int k = 0; k <= Floors; ++k)
			{
				float z = 1.0f / Floors * k;
				for (int l = 0; l < 4; ++l)
				{
					dsVerticesPos.Write<Vector4>(GetVector4(Xs[l], Ys[l], z));
				}
				dsVerticesPos.Write<Vector4>(GetVector4(Xs[0], Ys[0], z));
				LineVerticesNum = 5;
			}

			// Two triangles (0,1,2) and (0,2,3) over the four cap vertices written above, counted
			// from currentIndex as the CreateFacade calls left it.
			dsIndex.WriteRange<uint>(new uint[] { currentIndex, currentIndex + 1,
			currentIndex + 2,
			currentIndex, currentIndex + 2, currentIndex + 3});

			currentIndex = currentIndex + 4;
			// Each index is a 4-byte uint, so the byte count divided by 4 gives the number of
			// indices.
			IndexNum = ((int)dsIndex.Position - idxStart) / 4;

		}

		public override void Render2D(ProceduralMass.UI.IGraphics g, Brush b)
		{
			PointF[] p = new PointF[4];
			for (int i = 0; i < 4; ++i)
			{
				p[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
			}
			g.FillPolygon(b, p);
		}

		public override void Render2D(ProceduralMass.UI.IGraphics g, Pen pen)
		{
			for (int i = 0; i < 4; ++i)
			{
				var j = (i + 1) & 0x3;
				g.DrawLine(pen, TransformPoint(new MassPoint(Xs[i], Ys[i])), TransformPoint(new MassPoint(Xs[j], Ys[j])));
			}
		}

		/// <summary>
		/// Half the longer diagonal, which is the distance from the centre to the farthest vertex.
		/// </summary>
		public override float UIRadius
		{
			get { return Math.Max(Diagonal1, Diagonal2) / 2; }
		}

		/// <summary>
		/// Anchor i is vertex i, so the drag handlers can use DragAncherIndex directly as a vertex
		/// index.
		/// </summary>
		public override MassPoint[] GetAncherPoints()
		{

			MassPoint[] ret = new MassPoint[4];
			for (int i = 0; i < 4; ++i)
			{
				ret[i] = TransformPoint(new MassPoint(Xs[i], Ys[i]));
			}
			return ret;
		}

		#region properties
		[Browsable(false)]
		public override SlimDX.Vector2 Scaling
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

		[Lockable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("Length of one diagonal. If rotation is 0, it is the diagonal along horizontal direction.")]
		[Category("Rhombus")]
		public float Diagonal1
		{
			get
			{
				return _scaling.X;
			}
			set
			{
				// Values below the threshold are raised to it, then the value is rounded and the
				// matrix rebuilt so that the transform uses the new diagonal.
				if (value < Settings.NumericThreshold)
					value = Settings.NumericThreshold;
				_scaling.X = NumericUtility.RoundValue(value);
				BuildMatrix();
			}
		}

		[Lockable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("Length of another diagonal. If rotation is 0, it is the diagonal along vertical direction.")]
		[Category("Rhombus")]
		public float Diagonal2
		{
			get
			{
				return _scaling.Y;
			}
			set
			{
				if (value < Settings.NumericThreshold)
					value = Settings.NumericThreshold;
				_scaling.Y = NumericUtility.RoundValue(value);
				BuildMatrix();
			}
		}

		[Lockable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("If you change this value, angle will be kept while diagnoals will be changed.")]
		[Category("Rhombus")]
		public float Side
		{
			get
			{
				// The half-diagonals are the legs of a right triangle whose hypotenuse is a side.
				// Diagonals 6 and 8 give sqrt(36+64)/2 = 5.
				return (float)Math.Sqrt(_scaling.X * _scaling.X + _scaling.Y * _scaling.Y) / 2;
			}
			set
			{
				if (value < Settings.NumericThreshold)
					value = Settings.NumericThreshold;
				// Scaling both diagonals by one ratio keeps the angle. For example, side 5 set to
				// 10 gives k=2, and diagonals 6,8 become 12,16.
				float k = value / Side;

				Diagonal1 *= k;
				Diagonal2 *= k;
			}
		}

		[Lockable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("If rotation is 0, it is the top / bottom corner's angle. If you change this value, side will be kept while diagonals will be changed.")]
		[Category("Rhombus")]
		[TypeConverter(typeof(DegreeConverter))]
		public float Angle
		{
			get
			{
				// In radians. Equal diagonals give 2*atan(1) = π/2.
				return (float)Math.Atan(Diagonal1 / Diagonal2) * 2;
			}
			set
			{
				// Values below the angle threshold are raised to it, and values above π become π
				// minus that threshold.
				if (value < Settings.NumericAngleThreshold)
					value = Settings.NumericAngleThreshold;
				if (value > Math.PI)
				{
					value = (float)Math.PI - Settings.NumericAngleThreshold;
				}
				// Side is read first because setting Diagonal1 below changes what Side would
				// return.
				float len = Side;

				// For example, side 5 and angle π/2 give two diagonals of about 7.07.
				Diagonal1 = len * (float)Math.Sin(value / 2) * 2;
				Diagonal2 = len * (float)Math.Cos(value / 2) * 2;
			}
		}

		#endregion

		protected override void SaveAttributes(XmlNode xmlNode, XmlDocument xmlDoc)
		{
			xmlNode.SetAttribute(xmlDoc, "Diagonal1", Diagonal1);
			xmlNode.SetAttribute(xmlDoc, "Diagonal2", Diagonal2);
			xmlNode.SetAttribute(xmlDoc, "Rotation", Rotation);
		}

		protected override void LoadAttributes(XmlNode xmlNode)
		{
			// Diagonals are set before Rotation. A missing attribute falls back to a unit rhombus
			// with no rotation.
			Diagonal1 = xmlNode.GetAttributeFloat("Diagonal1", 1);
			Diagonal2 = xmlNode.GetAttributeFloat("Diagonal2", 1);
			Rotation = xmlNode.GetAttributeFloat("Rotation", 0);
		}

		public override void OnDragBegin(int ancherIdx, int order = 1)
		{
			base.OnDragBegin(ancherIdx, order);
			if (DragAncherIndex >= 0)
			{
				switch (order)
				{
					case 2:
						var i1 = (DragAncherIndex + 3) & 0x3;
						ptn1 = TransformPoint(new MassPoint(Xs[i1], Ys[i1]));
						break;
					case 3:
						var i2 = (DragAncherIndex + 2) & 0x3;
						pto = TransformPoint(new MassPoint(Xs[i2], Ys[i2]));
						break;
				}
			}
		}

		public override void OnDrag(PointF pt, ProceduralMass.Editor.CanvasLockDirection lockDir = ProceduralMass.Editor.CanvasLockDirection.All)
		{
			base.OnDrag(pt, ProceduralMass.Editor.CanvasLockDirection.All);
			// The anchor lies half a diagonal from the centre, so the offset is doubled and then
			// projected onto the rotated local axis. At rotation 0, a pointer 3 units right of the
			// centre gives Diagonal1 = 6.
			float local_x = (pt.X - X) * 2;
			float local_y = (pt.Y - Y) * 2;
			switch(DragAncherIndex)
			{
				case 0:
				case 2:
					if (lockDir != ProceduralMass.Editor.CanvasLockDirection.VerticalLocal)
					{
						Diagonal1 = (float)Math.Abs(local_x * Math.Cos(Rotation) + local_y * Math.Sin(Rotation));
					}
					break;
				case 1:
				case 3:
					if (lockDir != ProceduralMass.Editor.CanvasLockDirection.HorizontalLocal)
					{
						Diagonal2 = (float)Math.Abs(-local_x * Math.Sin(Rotation) + local_y * Math.Cos(Rotation));
					}
					break;
				default: break;
			}
		}

		public override void OnDragSecondary(PointF pt)
		{
			if (DragAncherIndex >= 0)
			{
				var dx = pt.X - ptn1.X;
				var dy = pt.Y - ptn1.Y;
				// The side to the cached previous vertex takes the pointer distance, with the
				// angle kept. This runs before the diagonals are read below, so the centre is
				// placed with the new lengths.
				Side = (float)Math.Sqrt(dx * dx + dy * dy);

				// Each case turns the side direction by π/2 - Angle/2 to get the rotation, then
				// puts the centre half a diagonal from the pointer.
				float angle = 0;
				switch (DragAncherIndex)
				{
					case 0:
						angle = (float)(Math.Atan2(-dy, -dx) - (Math.PI / 2 - this.Angle / 2));
						X = pt.X + (float)Math.Cos(angle) * Diagonal1 / 2;
						Y = pt.Y + (float)Math.Sin(angle) * Diagonal1 / 2;

						break;

					case 1:
						angle = (float)(Math.Atan2(dy, dx) + (Math.PI / 2 - this.Angle / 2));
						X = pt.X - (float)Math.Sin(angle) * Diagonal2 / 2;
						Y = pt.Y + (float)Math.Cos(angle) * Diagonal2 / 2;

						break;

					case 2:
						angle = (float)(Math.Atan2(dy, dx) - (Math.PI / 2 - this.Angle / 2));
						X = pt.X - (float)Math.Cos(angle) * Diagonal1 / 2;
						Y = pt.Y - (float)Math.Sin(angle) * Diagonal1 / 2;

						break;

					case 3:
						angle = (float)(Math.Atan2(-dy, -dx) + (Math.PI / 2 - this.Angle / 2));
						X = pt.X + (float)Math.Sin(angle) * Diagonal2 / 2;
						Y = pt.Y - (float)Math.Cos(angle) * Diagonal2 / 2;

						break;
				}
				// Brings the rotation into (-π, π].
				if (angle <= -Math.PI) angle += (float)(2 * Math.PI);
				if (angle > Math.PI) angle -= (float)(2 * Math.PI);
				this.Rotation = angle;
			}
		}

		public override void OnDragTertiary(PointF pt)
		{
			// The opposite vertex stays fixed, so the pointer distance is the whole diagonal
			// through the dragged anchor. The centre moves to the midpoint. For example, anchor 2
			// with pto at (0,0) and the pointer at (4,0) gives Rotation 0, Diagonal1 4 and centre
			// (2,0).
			var dx = pt.X - pto.X;
			var dy = pt.Y - pto.Y;
			var len = (float)Math.Sqrt(dx * dx + dy * dy);
			if (DragAncherIndex >= 0)
			{
				switch (DragAncherIndex)
				{
					case 0:
						Rotation = (float)Math.Atan2(-dy, -dx);
						Diagonal1 = len;
						break;
					case 1:
						Rotation = (float)Math.Atan2(dx, -dy);
						Diagonal2 = len;
						break;
					case 2:
						Rotation = (float)Math.Atan2(dy, dx);
						Diagonal1 = len;
						break;
					case 3:
						Rotation = (float)Math.Atan2(-dx, dy);
						Diagonal2 = len;
						break;
				}
				X = (pt.X + pto.X) / 2;
				Y = (pt.Y + pto.Y) / 2;
			}
		}

		/// <summary>
		/// Edges i to i+1 in vertex order, with the last edge wrapping back to vertex 0.
		/// </summary>
		public override List<MassLine> GetLines()
		{
			var ret = new List<MassLine>();
			for (int i = 0; i < 4; ++i)
			{
				var j = (i + 1) & 0x3;
				ret.Add(new MassLine(TransformPoint(new MassPoint(Xs[i], Ys[i])),
						TransformPoint(new MassPoint(Xs[j], Ys[j]))));
			}
			return ret;
		}

		#region MathModel

		public override float Area
		{
			get
			{
				// Half the product of the diagonals. Diagonals 6 and 8 give 24.
				return Diagonal1 * Diagonal2 / 2;
			}
		}

		#endregion

		public override void CloneAttributes(MassShape shape)
		{
			// The target must be a MassRhombus. For any other type, n is null and the first
			// assignment throws.
			var n = shape as MassRhombus;
			n.Diagonal1 = this.Diagonal1;
			n.Diagonal2 = this.Diagonal2;
			n.Rotation = this.Rotation;
		}
	}
}
