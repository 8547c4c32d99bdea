using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Relation;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Graph of shape vertices joined by shape edges. Made from a building, it has one terminal
    /// vertex per shape and one edge per pair of shapes that touch side to side (Neighbor) or
    /// stand one on the other (OnTop). The levels of a hierarchy are linked through ParentGraph
    /// (the coarser level) and ChildGraph (the finer one).
    /// </summary>
    public class ShapeGraph : Graph<ShapeVertex, ShapeEdge>
    {
        public MassBuilding Building { get; set; }
        public int Depth { get; set; }
        public ShapeGraph ParentGraph { get; set; }
        public ShapeGraph ChildGraph { get; set; }

        /// <summary>
        /// The connected groups found by AnalysisConnectivity, by level.
        /// </summary>
        public Dictionary<int, List<List<GraphVertex>>> Connectivities { get; protected set; }

        public ShapeGraph()
            : base()
        {
            Connectivities = new Dictionary<int, List<List<GraphVertex>>>();
        }

        /// <summary>
        /// Vertices take the shape's ID, sit at the shape's centre and have one side site per
        /// shape line. A pair of shapes gets at most one edge: Neighbor when two of their lines
        /// overlap while their height ranges overlap, otherwise OnTop when one starts where the
        /// other ends and their footprints overlap.
        /// </summary>
        public ShapeGraph(MassBuilding building)
            : this()
        {
            Building = building;
            foreach (MassShape shape in building.Shapes)
            {
                // Shape is set before IsTerminal, so the sites are made one per line of the shape.
                ShapeVertex vertex = new ShapeVertex()
                {
                    ID = shape.ID,
                    Shape = shape,
                    IsTerminal = true,
                    Position = new PointF(shape.X, shape.Y),
                    Rotation = shape.Rotation,
                };
                Vertices.Add(vertex);
                vertex.GraphVertex = Vertices[vertex];
            }
            for (int i = 0; i < building.Shapes.Count; i++)
            {
                for (int j = i + 1; j < building.Shapes.Count; j++)
                {
                    MassRelation relation = FindRelation(building.Shapes[i], building.Shapes[j]);
                    if (relation != null)
                    {
                        AddRelationEdge(relation);
                    }
                }
            }
        }

        private static MassRelation FindRelation(MassShape shape1, MassShape shape2)
        {
            float zLow = Math.Max(shape1.Z, shape2.Z);
            float zHigh = Math.Min(shape1.Z + shape1.Height, shape2.Z + shape2.Height);
            if (zHigh - zLow > Settings.NumericThreshold)
            {
                List<MassLine> lines1 = shape1.GetLines();
                List<MassLine> lines2 = shape2.GetLines();
                for (int i = 0; i < lines1.Count; i++)
                {
                    for (int j = 0; j < lines2.Count; j++)
                    {
                        bool sameDir;
                        if (MassLine.IsOverlapped(lines1[i], lines2[j], out sameDir))
                        {
                            // A line starts at Point1, the way the outline runs. An end is inside
                            // when it lies on the other shape's line.
                            return new MassNeighborRelation()
                            {
                                Shape1 = shape1,
                                Shape2 = shape2,
                                Line1Index = i,
                                Line2Index = j,
                                Shape1StartInside = lines2[j].IsInside(lines1[i].Point1),
                                Shape1EndInside = lines2[j].IsInside(lines1[i].Point2),
                                Shape2StartInside = lines1[i].IsInside(lines2[j].Point1),
                                Shape2EndInside = lines1[i].IsInside(lines2[j].Point2),
                                Valid = true,
                                Enabled = true,
                            };
                        }
                    }
                }
                return null;
            }
            // Shape1 of an OnTop relation is the lower shape.
            MassShape lower, upper;
            if (Math.Abs(shape2.Z - shape1.Z - shape1.Height) <= Settings.NumericThreshold)
            {
                lower = shape1;
                upper = shape2;
            }
            else if (Math.Abs(shape1.Z - shape2.Z - shape2.Height) <= Settings.NumericThreshold)
            {
                lower = shape2;
                upper = shape1;
            }
            else
            {
                return null;
            }
            if (!IntersectionTest.IntersectionConvexPolygonConvexPolygon(
                lower.GetLines().Select(l => (PointF)l.Point1).ToArray(),
                upper.GetLines().Select(l => (PointF)l.Point1).ToArray()))
            {
                return null;
            }
            return new MassOnTopRelation() { Shape1 = lower, Shape2 = upper, Valid = true, Enabled = true };
        }

        /// <summary>
        /// A Neighbor edge is attached to the side sites of the two touching lines, an OnTop edge
        /// to the top site of the lower shape and the bottom site of the upper one.
        /// </summary>
        private void AddRelationEdge(MassRelation relation)
        {
            ShapeVertex vertex1 = Vertices.First(v => v.Value.Shape == relation.Shape1).Value;
            ShapeVertex vertex2 = Vertices.First(v => v.Value.Shape == relation.Shape2).Value;
            ShapeEdge edge = new ShapeEdge()
            {
                IsTerminal = true,
                Relation = relation,
            };
            MassNeighborRelation neighbor = relation as MassNeighborRelation;
            if (neighbor != null)
            {
                edge.EdgeType = ShapeEdgeType.Neighbor;
                edge.Site1 = vertex1.Sites[neighbor.Line1Index];
                edge.Site2 = vertex2.Sites[neighbor.Line2Index];
            }
            else
            {
                edge.EdgeType = ShapeEdgeType.OnTop;
                edge.Site1 = vertex1.TopSite;
                edge.Site2 = vertex2.BottomSite;
            }
            edge.Site1.Edges.Add(edge);
            edge.Site2.Edges.Add(edge);
            Edges.Add(edge, vertex1, vertex2);
            edge.GraphEdge = Edges[edge];
        }

        /// <summary>
        /// The level says which edges count: an edge counts when the number of its type is below
        /// the level. Level 0 takes no edge, 1 the Neighbor edges, 2 also the OnTop edges.
        /// </summary>
        private static bool IsInLevel(GraphEdge edge, int level)
        {
            return (int)edge.Value.EdgeType < level;
        }

        /// <summary>
        /// Splits the vertices into the groups joined by the edges that count at the level (see
        /// IsInLevel), and stores them under the level in Connectivities. Groups follow the order of
        /// their first vertex in Vertices; a group lists its vertices as they are reached from it.
        /// </summary>
        public void AnalysisConnectivity(int level)
        {
            List<List<GraphVertex>> groups = new List<List<GraphVertex>>();
            HashSet<GraphVertex> visited = new HashSet<GraphVertex>();
            foreach (GraphVertex start in Vertices)
            {
                if (visited.Contains(start))
                {
                    continue;
                }
                List<GraphVertex> group = new List<GraphVertex>();
                Queue<GraphVertex> queue = new Queue<GraphVertex>();
                visited.Add(start);
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    GraphVertex vertex = queue.Dequeue();
                    group.Add(vertex);
                    foreach (GraphEdge edge in vertex.IncidentEdges)
                    {
                        GraphVertex other = edge.GetOtherVertex(vertex);
                        if (IsInLevel(edge, level) && visited.Add(other))
                        {
                            queue.Enqueue(other);
                        }
                    }
                }
                groups.Add(group);
            }
            Connectivities[level] = groups;
        }

        /// <summary>
        /// Draws the edges that count at the level (see IsInLevel), OnTop ones dashed, then each
        /// vertex as a circle of Settings.GraphVertexSize, the size CanvasGraphEditor picks it by,
        /// with an arrow for its rotation. A vertex takes its shape's colour; one without a shape
        /// is black when terminal and grey otherwise.
        /// </summary>
        public void Render2D(CanvasGraphics g, int level)
        {
            using (Pen pen = new Pen(Color.Black, 2))
            {
                foreach (GraphEdge edge in Edges)
                {
                    if (IsInLevel(edge, level))
                    {
                        pen.DashStyle = edge.Value.EdgeType == ShapeEdgeType.OnTop ? DashStyle.Dash : DashStyle.Solid;
                        g.DrawLine(pen, edge.Vertex1.Value.Position, edge.Vertex2.Value.Position);
                    }
                }
            }
            float size = Settings.GraphVertexSize;
            foreach (GraphVertex vertex in Vertices)
            {
                ShapeVertex sv = vertex.Value;
                Color color = sv.Shape != null ? sv.Shape.Color : (sv.IsTerminal ? Color.Black : Color.Gray);
                using (Pen pen = new Pen(color, 3))
                {
                    g.DrawEllipse(pen, sv.Position.X - size / 2, sv.Position.Y - size / 2, size, size);
                    // The canvas flips Y, so the screen angle is the negated rotation.
                    RenderHelper.RenderArrow(g, pen, sv.Position, -sv.Rotation);
                }
            }
        }

        /// <summary>
        /// Writes this graph and every coarser level above it through ParentGraph, coarsest first,
        /// in one ShapeHierarchy element.
        /// </summary>
        public XmlNode SaveHierarchy(XmlDocument xmlDoc)
        {
            List<ShapeGraph> graphs = new List<ShapeGraph>();
            for (ShapeGraph graph = this; graph != null; graph = graph.ParentGraph)
            {
                graphs.Insert(0, graph);
            }
            XmlNode xmlNode = xmlDoc.CreateElement("ShapeHierarchy");
            foreach (ShapeGraph graph in graphs)
            {
                xmlNode.AppendChild(graph.Save(xmlDoc));
            }
            return xmlNode;
        }

        private XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode xmlNode = xmlDoc.CreateElement("ShapeGraph");
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Depth", Depth);
            foreach (GraphVertex vertex in Vertices)
            {
                xmlNode.AppendChild(vertex.Value.Save(xmlDoc));
            }
            foreach (GraphEdge edge in Edges)
            {
                // A ShapeEdge does not write its ends, so the IDs of its two vertices are added.
                XmlNode xmlEdge = xmlNode.AppendChild(edge.Value.Save(xmlDoc));
                XmlIO.SetAttribute(xmlEdge, xmlDoc, "Vertex1ID", edge.Vertex1.Value.ID);
                XmlIO.SetAttribute(xmlEdge, xmlDoc, "Vertex2ID", edge.Vertex2.Value.ID);
            }
            return xmlNode;
        }

        /// <summary>
        /// Reads what SaveHierarchy wrote and returns the levels coarsest first, linked through
        /// ParentGraph and ChildGraph. The finest level is read first, because vertices and edges
        /// look up their children in the level below.
        /// </summary>
        public static List<ShapeGraph> LoadHierarchy(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "ShapeHierarchy")
            {
                throw new FormatException();
            }
            List<ShapeGraph> graphs = new List<ShapeGraph>();
            ShapeGraph childGraph = null;
            for (int i = xmlNode.ChildNodes.Count - 1; i >= 0; i--)
            {
                ShapeGraph graph = Load(xmlNode.ChildNodes[i], building, childGraph);
                if (childGraph != null)
                {
                    childGraph.ParentGraph = graph;
                    graph.ChildGraph = childGraph;
                }
                graphs.Insert(0, graph);
                childGraph = graph;
            }
            return graphs;
        }

        private static ShapeGraph Load(XmlNode xmlNode, MassBuilding building, ShapeGraph childGraph)
        {
            if (xmlNode.Name != "ShapeGraph")
            {
                throw new FormatException();
            }
            ShapeGraph graph = new ShapeGraph();
            graph.Building = building;
            graph.Depth = XmlIO.GetAttributeInt(xmlNode, "Depth", 0);
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name == "ShapeVertex")
                {
                    ShapeVertex vertex = ShapeVertex.Load(node, building, childGraph);
                    graph.Vertices.Add(vertex);
                    vertex.GraphVertex = graph.Vertices[vertex];
                }
            }
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name == "ShapeEdge")
                {
                    int vertex1ID = XmlIO.GetAttributeInt(node, "Vertex1ID");
                    int vertex2ID = XmlIO.GetAttributeInt(node, "Vertex2ID");
                    ShapeVertex vertex1 = graph.Vertices.First(v => v.Value.ID == vertex1ID).Value;
                    ShapeVertex vertex2 = graph.Vertices.First(v => v.Value.ID == vertex2ID).Value;
                    ShapeEdge edge = ShapeEdge.Load(node, vertex1, vertex2, building, graph, childGraph);
                    graph.Edges.Add(edge, vertex1, vertex2);
                    edge.GraphEdge = graph.Edges[edge];
                }
            }
            // Edge orders were read as neighbour IDs and can be resolved once all edges exist.
            foreach (GraphVertex vertex in graph.Vertices)
            {
                vertex.Value.ReorderLoadedEdge();
            }
            return graph;
        }
    }
}
