/*
 * Holds the ordered list of mass shapes that make up one building, plus an optional background
 * bitmap with its position and zoom. It keeps aggregate statistics over those shapes: facade
 * count, bounding extents, height range and line vertex count. Adding, inserting or removing a
 * shape recomputes the statistics and raises MassChanged, unless the caller defers that as Load
 * does. Save and Load round-trip the building through XML, storing the bitmap path relative to the
 * document path. For 3D drawing, Create3DRendering must run after the statistics are current and
 * before Render3D, and both must apply the same visibility filter; after shapes change, the
 * buffers are rebuilt with Dispose3DRendering and then Create3DRendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D10;
using D3DViewer;
using ProceduralMass.Common;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using Buffer = SlimDX.Direct3D10.Buffer;

namespace ProceduralMass.Mass
{
    public class MassBuilding : IDisposable, ICloneable
    {
        /// <summary>
        /// List order matters: it is the order in which shapes write into the shared 3D buffers and
        /// are drawn from them, and GeneShapeID derives IDs from list positions.
        /// </summary>
        public List<MassShape> Shapes { get; protected set; }

        #region Texture Support
        private string _bitmapFilename = null;
        public string BitmapFilename 
        { 
            get 
            { 
                return _bitmapFilename; 
            } 
            // Any previously loaded bitmap is disposed first. A new one is loaded only when the
            // path is non-empty and the file exists; otherwise Bitmap stays null while the
            // filename is still kept, so Save still writes it.
            set 
            {
                _bitmapFilename = value;
                if (Bitmap != null)
                {
                    Bitmap.Dispose();
                    Bitmap = null;
                }
                if (!string.IsNullOrEmpty(_bitmapFilename) && File.Exists(_bitmapFilename))
                {
                    Bitmap = new Bitmap(_bitmapFilename);
                }
            } 
        }

        public Bitmap Bitmap { get; protected set; }
        public PointF BitmapPosition { get; set; }
        public float BitmapZoom { get; set; }
        #endregion

        public MassBuilding()
        {
            Shapes = new List<MassShape>();
  
        }

        /// <summary>
        /// Sets the back-reference to this building. Passing skipStat true lets a bulk load defer
        /// the statistics pass and the MassChanged event until every shape is in the list.
        /// </summary>
        public void AddShape(MassShape shape, bool skipStat = false)
        {
            Shapes.Add(shape);
            shape.Building = this;
            if (!skipStat)
            {
                OnMassChanged();
            }
        }

        /// <summary>
        /// Same as AddShape but at position idx; List.Insert throws ArgumentOutOfRangeException
        /// when idx is outside 0..Count.
        /// </summary>
        public void InsertShape(int idx, MassShape shape, bool skipStat = false)
        {
            Shapes.Insert(idx, shape);
            shape.Building = this;
            if (!skipStat)
            {
                OnMassChanged();
            }
        }

        /// <summary>
        /// Statistics are recomputed and MassChanged is raised even when the shape was not in the
        /// list.
        /// </summary>
        public void RemoveShape(MassShape shape)
        {
            Shapes.Remove(shape);
            OnMassChanged();
        }

        /// <summary>
        /// relativePath is the document's file path. The bitmap path is made relative to it with
        /// Uri.MakeRelativeUri and then unescaped so characters such as spaces stay literal. For
        /// example, a document at C:\proj\a.xml and a bitmap at C:\proj\img\b.png store
        /// "img/b.png".
        /// </summary>
        public XmlNode Save(XmlDocument xmlDoc, string relativePath)
        {
            XmlNode root = xmlDoc.CreateElement("MassBuilding");
            if (!string.IsNullOrEmpty(BitmapFilename))
            {
                XmlIO.SetAttribute(root, xmlDoc, "Bitmap", Uri.UnescapeDataString(new Uri(relativePath).MakeRelativeUri(new Uri(BitmapFilename)).ToString()));
                XmlIO.SetAttribute(root, xmlDoc, "BitmapX", BitmapPosition.X);
                XmlIO.SetAttribute(root, xmlDoc, "BitmapY", BitmapPosition.Y);
                XmlIO.SetAttribute(root, xmlDoc, "BitmapZoom", BitmapZoom);
            }

            // The Shapes element is written even when there are no shapes, because Load indexes
            // xmlNode["Shapes"] directly and would fail on a missing element.
            XmlNode childsNode = root.AppendChild(xmlDoc.CreateElement("Shapes"));
            foreach (var shape in Shapes)
            {
                childsNode.AppendChild(shape.Save(xmlDoc));
            }
            return root;
        }

        public static MassBuilding Load(XmlNode xmlNode, string relativePath)
        {
            // Anything other than a MassBuilding element is rejected with FormatException.
            if (xmlNode.Name != "MassBuilding")
            {
                throw new FormatException();
            }

            MassBuilding building = new MassBuilding();
            // This first assignment uses the raw stored value, so the setter may look for the file
            // relative to the working directory. The value is reassigned below after being
            // combined with the document's directory, and that second assignment reloads the
            // bitmap.
            building.BitmapFilename = XmlIO.GetAttribute(xmlNode, "Bitmap", string.Empty);
            if (!string.IsNullOrEmpty(building.BitmapFilename))
            {
                building.BitmapFilename = Path.Combine(Path.GetDirectoryName(relativePath), building.BitmapFilename);
                building.BitmapPosition = new PointF(XmlIO.GetAttributeFloat(xmlNode, "BitmapX"), XmlIO.GetAttributeFloat(xmlNode, "BitmapY"));
                building.BitmapZoom = XmlIO.GetAttributeFloat(xmlNode, "BitmapZoom");
            }
            foreach (XmlNode node in xmlNode["Shapes"])
            {
                // XML comment nodes inside Shapes are skipped so that only element nodes reach
                // MassShape.Load.
                if (node.NodeType != XmlNodeType.Comment)
                {
                    building.AddShape(MassShape.Load(node), true);
                }
            }
            // MassCorner shapes get a second pass with the complete building, only after every
            // shape is in the list, so that step sees all shapes whatever their order in the file.
            foreach (var shape in building.Shapes)
            {
                if (shape is Shape.MassCorner)
                {
                    (shape as Shape.MassCorner).FinishLoad(building);
                }
            }
            // This single statistics pass replaces the per-shape passes skipped with skipStat
            // above; MassChanged is not raised for a freshly loaded building.
            building.UpdateStatistic();
            return building;
        }

        // Update building when to shape changed or shape added otr deleted
        #region Building Statistics Info
        /// <summary>
        /// Indicate the mass building has been changed
        /// </summary>
        public event EventHandler MassChanged;

        protected internal void OnMassChanged()
        {
            // Statistics are recomputed before the event fires, so handlers read current values.
            UpdateStatistic();
            if (MassChanged != null)
            {
                MassChanged(this, EventArgs.Empty);
            }
        }

        protected internal int FacadeNumber { get; protected set; }     // number of visible facades
        protected internal float XMin { get; protected set; }
        protected internal float XMax { get; protected set; }
        protected internal float YMin { get; protected set; }
        protected internal float YMax { get; protected set; }
        protected internal float ZMin { get; protected set; }
        protected internal float ZMax { get; protected set; }
        protected internal float HeightMin { get; protected set; }
        protected internal float HeightMax { get; protected set; }
        protected internal int LineVertexNumber { get; protected set; }

        /// <summary>
        /// forceAllShapes first refreshes each shape's own statistics; otherwise the cached
        /// per-shape values are aggregated. With no shapes the minimums stay at float.MaxValue, the
        /// maximums at float.MinValue and FacadeNumber at 0, which is why both 3D methods return
        /// early on FacadeNumber 0.
        /// </summary>
        public void UpdateStatistic(bool forceAllShapes = false)
        {
            if (forceAllShapes)
            {
                foreach (var shape in Shapes)
                {
                    shape.UpdateStatistic();
                }
            }
            FacadeNumber = 0;
            XMin = float.MaxValue;
            XMax = float.MinValue;
            YMin = float.MaxValue;
            YMax = float.MinValue;
            ZMin = float.MaxValue;
            ZMax = float.MinValue;
            HeightMin = float.MaxValue;
            HeightMax = float.MinValue;
            LineVertexNumber = 0;

            foreach (var shape in Shapes)
            {
                FacadeNumber += shape.FacadeNumber;
                // Room for Floors + 1 line strips of FacadeNumber + 1 vertices each, matching the
                // Floors + 1 strips per shape that Render3D draws. For example, 4 facades and 3
                // floors give 5 * 4 = 20 vertices.
                LineVertexNumber += (shape.FacadeNumber + 1) * (shape.Floors + 1);
                if (shape.XMin < XMin) XMin = shape.XMin;
                if (shape.XMax > XMax) XMax = shape.XMax;
                if (shape.YMin < YMin) YMin = shape.YMin;
                if (shape.YMax > YMax) YMax = shape.YMax;
                if (shape.Z < ZMin) ZMin = shape.Z;
                // ZMax is the top elevation Z + Height, while HeightMin and HeightMax track the
                // heights alone.
                if (shape.Z + shape.Height > ZMax) ZMax = shape.Z + shape.Height;
                if (shape.Height < HeightMin) HeightMin = shape.Height;
                if (shape.Height > HeightMax) HeightMax = shape.Height;
            }
        }
        #endregion

        // support 3D rendering
        #region Mass Building Support 3D Rendering
        private Buffer verticesPos;
        private Buffer verticesNormal;
        private Buffer verticesCol;
        private Buffer facadeIndex;
        private Buffer verticesLinePos;
        
        /// <summary>
        /// Should call before rendering
        /// </summary>
        public void Create3DRendering(Device device)
        {
            // With no facades nothing is built, and any existing buffers are left as they are.
            if (FacadeNumber == 0)
            {
                return;
            }
            // Create vertices
            DataStream vdsPos = new DataStream(FacadeNumber * 5 * 16 + Shapes.Count * 16, true, true);     // 5 vertices per facade;
            DataStream vdsNormal = new DataStream(FacadeNumber * 5 * 12 + Shapes.Count * 12, true, true);
            DataStream vdsCol = new DataStream(FacadeNumber * 5 * 16 + Shapes.Count * 16, true, true);
            DataStream dsI = new DataStream(FacadeNumber * 9 * 4, true, true);                       // 9 indices per facade
            DataStream dsLine = new DataStream(LineVertexNumber * 16, true, true);
            // Build Mass Shape

            uint idx = 0;
            foreach (var shape in Shapes)
            {
                // Only shapes that are visible and shown, or all shapes when ShowAllBuildings is set,
                // write into the streams. The streams are sized for all shapes, so space for hidden
                // shapes stays unwritten at the end.
                if (VisualManager.ShowAllBuildings || (VisualManager.GetStyle(shape.ID).Visible && VisualManager.GetStyle(shape.ID).Show))
                {
                    shape.Create3DRendering(vdsPos, vdsNormal, vdsCol, dsI, ref idx, dsLine);
                }
            }

            // Each stream is rewound before the buffer reads it as initial data. The stream is
            // then disposed, because the GPU buffer holds its own copy.
            vdsPos.Position = 0;
            verticesPos = new Buffer(device, vdsPos, new BufferDescription
                       {
                           BindFlags = BindFlags.VertexBuffer,
                           CpuAccessFlags = CpuAccessFlags.None,
                           OptionFlags = ResourceOptionFlags.None,
                           SizeInBytes = FacadeNumber * 5 * 16 + Shapes.Count * 16,
                           Usage = ResourceUsage.Default
                       });
            vdsPos.Dispose();

            vdsNormal.Position = 0;
            verticesNormal = new Buffer(device, vdsNormal, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = FacadeNumber * 5 * 12 + Shapes.Count * 12,
                Usage = ResourceUsage.Default
            });
            vdsNormal.Dispose();

            vdsCol.Position = 0;
            verticesCol = new Buffer(device, vdsCol, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = FacadeNumber * 5 * 16 + Shapes.Count * 16,
                Usage = ResourceUsage.Default
            });
            vdsCol.Dispose();

            dsI.Position = 0;
            facadeIndex = new Buffer(device, dsI, new BufferDescription
                        {
                            BindFlags = BindFlags.IndexBuffer,
                            CpuAccessFlags = CpuAccessFlags.None,
                            OptionFlags = ResourceOptionFlags.None,
                            SizeInBytes = FacadeNumber * 9 * 4,
                            Usage = ResourceUsage.Default
                        });

            dsI.Dispose();

            dsLine.Position = 0;
            verticesLinePos = new Buffer(device, dsLine, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = LineVertexNumber * 16,
                Usage = ResourceUsage.Default
            });
            dsLine.Dispose();
        }

        /// <summary>
        /// Should call after changing of building shape
        /// </summary>
        public void Dispose3DRendering()
        {
            if (verticesPos != null)
            {
                verticesPos.Dispose();
                verticesPos = null;
            }

            if (verticesNormal != null)
            {
                verticesNormal.Dispose();
                verticesNormal = null;
            }

            if (verticesCol != null)
            {
                verticesCol.Dispose();
                verticesCol = null;
            }

            if (facadeIndex != null)
            {
                facadeIndex.Dispose();
                facadeIndex = null;
            }

            if (verticesLinePos != null)
            {
                verticesLinePos.Dispose();
                verticesLinePos = null;
            }            
        }

        /// <summary>
        /// sIndex walks the index buffer on the assumption that only the shapes passing this
        /// visibility filter were written, one after another. If visibility changed since
        /// Create3DRendering, the draw ranges no longer line up with the shapes.
        /// </summary>
        public void Render3D(D3DViewer.D3DViewer.D3DViewerEventArgs e, bool autoCenter = true)
        {
            if (FacadeNumber == 0)
            {
                return;
            }
            // Set DeviceContext
            e.Device.InputAssembler.SetInputLayout(e.InLayout);
            e.Device.InputAssembler.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
            e.Device.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(verticesPos, 16, 0),
                                                     new VertexBufferBinding(verticesNormal, 12, 0),
                                                     new VertexBufferBinding(verticesCol, 16, 0));
            e.Device.InputAssembler.SetIndexBuffer(facadeIndex, SlimDX.DXGI.Format.R32_UInt, 0);

            Vector3 center = new Vector3((XMin + XMax) / 2, (YMin + YMax) / 2, (ZMin + ZMax) / 2);
            // autoCenter scales by 1 / halfLen, half the largest extent, so the longest side spans
            // 2 units. For example, X 0..20, Y 0..10 and Z 0..40 give center (10, 5, 20) and
            // halfLen 20.
            float halfLen = (float)Math.Max(XMax - XMin, Math.Max(YMax - YMin, ZMax - ZMin)) / 2.0f;

            // Render
            int sIndex = 0;
            foreach (var shape in Shapes)
            {
                if (!VisualManager.ShowAllBuildings && (!VisualManager.GetStyle(shape.ID).Visible || !VisualManager.GetStyle(shape.ID).Show))
                {
                    continue;
                }
                if (autoCenter)
                {
                    e.SetMatrixParam(shape.WorldMatrix * Matrix.Translation(-center.X, -center.Y, center.Z) * Matrix.Scaling(1.0f / halfLen, 1.0f / halfLen, 1.0f / halfLen));
                }
                else
                {
                    e.SetMatrixParam(shape.WorldMatrix);
                }
                e.Pass.Apply();
                // Base vertex is 0, so each shape's indices address the shared vertex buffer
                // directly, and sIndex is its first index.
                e.Device.DrawIndexed(shape.IndexNum, sIndex, 0);
                sIndex += shape.IndexNum;
            }

            e.Device.InputAssembler.SetInputLayout(e.InLayoutLine);
            e.Device.InputAssembler.SetPrimitiveTopology(PrimitiveTopology.LineStrip);
            e.Device.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(verticesLinePos, 16, 0));
            // The line pass unbinds the index buffer and draws non-indexed strips straight from
            // the line buffer.
            e.Device.InputAssembler.SetIndexBuffer(null, SlimDX.DXGI.Format.Unknown, 0);

            sIndex = 0;
            foreach (var shape in Shapes)
            {
                if (!VisualManager.ShowAllBuildings && (!VisualManager.GetStyle(shape.ID).Visible || !VisualManager.GetStyle(shape.ID).Show))
                {
                    continue;
                }
                if (autoCenter)
                {
                    e.SetMatrixParam(shape.WorldMatrix * Matrix.Translation(-center.X, -center.Y, center.Z) * Matrix.Scaling(1.0f / halfLen, 1.0f / halfLen, 1.0f / halfLen));
                }
                else
                {
                    e.SetMatrixParam(shape.WorldMatrix);
                }
                e.PassLine.Apply();

                // Each shape contributes Floors + 1 consecutive strips of LineVerticesNum
                // vertices. This relies on Create3DRendering having written them in the same shape
                // order.
                for (int i=0; i <= shape.Floors; i++)
                {
                    e.Device.Draw(shape.LineVerticesNum, sIndex);
                    sIndex += shape.LineVerticesNum;
                }
            }
            // clear setting
            e.Device.InputAssembler.SetVertexBuffers(0);
        }

        #endregion

        // support 2D rendering
        #region Mass Model Support 2d Drawing
        public void Render2D(CanvasGraphics g)
        {
            // draw the higher building first
            var zSorted = Shapes.OrderBy<MassShape, float>(shape => { return shape.Z + shape.Height; } );
            // Shapes are sorted by top elevation (Z + Height), lowest top first, so shapes drawn
            // later paint over earlier ones.
            foreach (var shape in zSorted)
            {
                if (!VisualManager.ShowAllBuildings && (!VisualManager.GetStyle(shape.ID).Visible || !VisualManager.GetStyle(shape.ID).Show))
                {
                    continue;
                }
                shape.Render2D(g);
            }
        }
        #endregion

        // support export and parametric
        #region export and parametric support
        public void GeneShapeID()
        {
            // IDs become 0..Count-1 by list position, and ResetID gets the last ID used, which is
            // -1 for an empty list. VisualManager styles are looked up by ID, so renumbering can
            // change which style a shape gets.
            for (int i = 0; i < Shapes.Count; i++ )
            {
                Shapes[i].ID = i;
            }

            MassShape.ResetID(Shapes.Count - 1);
        }
        #endregion

        public void Dispose()
        {
            // Releases only the GPU buffers, through Dispose3DRendering.
            Dispose3DRendering();
        }

        public object Clone()
        {
            MassBuilding building = new MassBuilding();
            // The setter reloads the bitmap from disk when the file exists. Otherwise the
            // in-memory bitmap is copied, so the clone still ends up with its own Bitmap instance.
            building.BitmapFilename = this.BitmapFilename;
            if (building.Bitmap == null && this.Bitmap != null)
            {
                building.Bitmap = new Bitmap(this.Bitmap);
            }
            building.BitmapPosition = this.BitmapPosition;
            building.BitmapZoom = this.BitmapZoom;
            foreach (var shape in Shapes)
            {
                // Each cloned shape is added with the statistics pass enabled, so the clone's
                // statistics are current when it is returned.
                building.AddShape(shape.Clone() as MassShape, false);                
            }
            return building;
        }
    }
}
