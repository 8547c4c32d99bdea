/*
 * Represents a link between two shape vertices in a graph, attached at a site on each shape and
 * tagged with a type and, when terminal, a mass relation. Edges chain across derivation steps: a
 * non-terminal edge lists the child edges that replace it, a terminal one may point to a single
 * ChildEdge in the merged graph, and each child points back through ParentEdge. Save writes this
 * state to XML. Load rebuilds it, resolving sites on the given vertices and children in
 * childGraph, so the child graph must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Relation;
using ProceduralMass.Utility;
using SlimDX;

namespace ProceduralMass.Variation
{
    public class ShapeEdge
    {
        #region Attributes
        /// <summary>
        /// Backing field for IsTerminal; it starts false while ChildEdges stays null until
        /// IsTerminal is assigned.
        /// </summary>
        private bool _isTerminal;
        #endregion

        #region Properties
        /// <summary>
        /// Mass relation of the edge.
        /// </summary>
        public MassRelation Relation { get; set; }
        /// <summary>
        /// The corresponding graph edge.
        /// </summary>
        public Graph<ShapeVertex, ShapeEdge>.GraphEdge GraphEdge { get; internal set; }
        /// <summary>
        /// The attached site in the first shape.
        /// </summary>
        public ShapeSite Site1 { get; set; }
        /// <summary>
        /// The attached site in the second shape.
        /// </summary>
        public ShapeSite Site2 { get; set; }
        /// <summary>
        /// The type of this edge.
        /// </summary>
        public ShapeEdgeType EdgeType { get; set; }
        /// <summary>
        /// Tells whether this edge is terminal.
        /// </summary>
        public bool IsTerminal
        {
            get { return this._isTerminal; }
            set
            {
                // Terminal and non-terminal states exclude each other. A terminal edge has no
                // ChildEdges list and keeps its relation; making an edge non-terminal drops its
                // relation and ensures an empty list. Making an edge that has children terminal
                // throws InvalidOperationException.
                if (value)
                {
                    if (this.ChildEdges != null && this.ChildEdges.Count > 0) throw new InvalidOperationException();
                    this.ChildEdges = null;
                }
                else
                {
                    this.Relation = null;
                    if (this.ChildEdges == null) this.ChildEdges = new List<ShapeEdge>();
                }
                this._isTerminal = value;
            }
        }
        /// <summary>
        /// Its corresponding parent edge in the parent graph.
        /// </summary>
        public ShapeEdge ParentEdge { get; set; }
        /// <summary>
        /// The corresponding child edges of this edge in the next step of grammar
        /// </summary>
        public List<ShapeEdge> ChildEdges { get; protected set; }
        /// <summary>
        /// The corresponding child edge of this edge in the shape merging process.
        /// </summary>
        public ShapeEdge ChildEdge { get; set; }
        #endregion

        /// <summary>
        /// Create a new ShapeEdge object.
        /// </summary>
        public ShapeEdge()
        {
        }
        /// <summary>
        /// Save this edge.
        /// </summary>
        public XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode xmlEdge = xmlDoc.CreateElement("ShapeEdge");
            // The relation is nested only when set; Load reads it back by the element name that
            // EdgeType implies.
            if (this.Relation != null) xmlEdge.AppendChild(this.Relation.Save(xmlDoc));
            if (this.Site1 != null)
            {
                // Sites are stored compactly: a side site by its index, the top as "T" and the
                // bottom as "B"; Load reverses this on the given vertices.
                switch (this.Site1.SiteType)
                {
                    case ShapeSiteType.Side:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site1", this.Site1.Index);
                        break;
                    case ShapeSiteType.Top:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site1", "T");
                        break;
                    case ShapeSiteType.Bottom:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site1", "B");
                        break;
                }
            }
            if (this.Site2 != null)
            {
                switch (this.Site2.SiteType)
                {
                    case ShapeSiteType.Side:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site2", this.Site2.Index);
                        break;
                    case ShapeSiteType.Top:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site2", "T");
                        break;
                    case ShapeSiteType.Bottom:
                        XmlIO.SetAttribute(xmlEdge, xmlDoc, "Site2", "B");
                        break;
                }
            }
            XmlIO.SetAttribute(xmlEdge, xmlDoc, "EdgeType", this.EdgeType);
            // Only non-terminal edges have a list, and each child is saved by the IDs of its two
            // graph vertices. Whether the ChildEdges element is present is what Load uses to
            // restore IsTerminal.
            if (this.ChildEdges != null)
            {
                XmlNode xmlChildEdges = xmlEdge.AppendChild(xmlDoc.CreateElement("ChildEdges"));
                foreach (ShapeEdge c in this.ChildEdges)
                {
                    XmlNode xmlChildEdge = xmlChildEdges.AppendChild(xmlDoc.CreateElement("ChildEdge"));
                    XmlIO.SetAttribute(xmlChildEdge, xmlDoc, "ChildVertex1ID", c.GraphEdge.Vertex1.Value.ID);
                    XmlIO.SetAttribute(xmlChildEdge, xmlDoc, "ChildVertex2ID", c.GraphEdge.Vertex2.Value.ID);
                }
            }
            return xmlEdge;
        }
        /// <summary>
        /// Load this edge.
        /// </summary>
        public static ShapeEdge Load(XmlNode xmlNode, ShapeVertex vertex1, ShapeVertex vertex2, MassBuilding building, ShapeGraph graph, ShapeGraph childGraph)
        {
            if (xmlNode.Name != "ShapeEdge") throw new FormatException();
            ShapeEdge edge = new ShapeEdge();
            // An unknown EdgeType name makes Enum.Parse throw.
            edge.EdgeType = (ShapeEdgeType)Enum.Parse(typeof(ShapeEdgeType), XmlIO.GetAttribute(xmlNode, "EdgeType"));
            // A relation names the building's shapes, so without a building none is read.
            switch (edge.EdgeType)
            {
                case ShapeEdgeType.OnTop:
                    if (building != null && xmlNode["OnTopRelation"] != null) edge.Relation = MassRelation.Load(xmlNode["OnTopRelation"], building);
                    break;
                case ShapeEdgeType.Neighbor:
                // Any type other than OnTop reads a NeighborRelation element.
                default:
                    if (building != null && xmlNode["NeighborRelation"] != null) edge.Relation = MassRelation.Load(xmlNode["NeighborRelation"], building);
                    break;
            }
            string strSite1 = XmlIO.GetAttribute(xmlNode, "Site1", string.Empty);
            int intSite1 = 0;
            // A missing Site1 attribute reads as empty and leaves the site null; a number is an
            // index into vertex1.Sites. The resolved site also lists this edge among its Edges.
            if (strSite1 == "T") edge.Site1 = vertex1.TopSite;
            else if (strSite1 == "B") edge.Site1 = vertex1.BottomSite;
            else if (int.TryParse(strSite1, out intSite1)) edge.Site1 = vertex1.Sites[intSite1];
            if (edge.Site1 != null) edge.Site1.Edges.Add(edge);

            string strSite2 = XmlIO.GetAttribute(xmlNode, "Site2", string.Empty);
            int intSite2 = 0;
            // Site2 is resolved the same way against vertex2.
            if (strSite2 == "T") edge.Site2 = vertex2.TopSite;
            else if (strSite2 == "B") edge.Site2 = vertex2.BottomSite;
            else if (int.TryParse(strSite2, out intSite2)) edge.Site2 = vertex2.Sites[intSite2];
            if (edge.Site2 != null) edge.Site2.Edges.Add(edge);
            // Setting IsTerminal to false here clears any relation read above, so only terminal
            // edges come back with one.
            edge.IsTerminal = xmlNode["ChildEdges"] == null;
            if (!edge.IsTerminal)
            {
                foreach (XmlNode xmlChildEdge in xmlNode["ChildEdges"].ChildNodes)
                {
                    int childVertex1ID = XmlIO.GetAttributeInt(xmlChildEdge, "ChildVertex1ID");
                    int childVertex2ID = XmlIO.GetAttributeInt(xmlChildEdge, "ChildVertex2ID");
                    // Each child edge is found in childGraph by its two vertex IDs. First throws
                    // InvalidOperationException if an ID is absent, and childGraph must be
                    // non-null on this path.
                    ShapeEdge childEdge = childGraph.Edges[childGraph.Vertices.First(v => v.Value.ID == childVertex1ID), childGraph.Vertices.First(v => v.Value.ID == childVertex2ID)].Value;
                    edge.ChildEdges.Add(childEdge);
                    childEdge.ParentEdge = edge;
                }
            }
            else if (childGraph != null)
            {
                // A terminal edge maps to the childGraph edge joining the vertices with the same
                // IDs as its own, which is its counterpart after merging.
                edge.ChildEdge = childGraph.Edges[childGraph.Vertices.First(v => v.Value.ID == vertex1.ID), childGraph.Vertices.First(v => v.Value.ID == vertex2.ID)].Value;
                edge.ChildEdge.ParentEdge = edge;
            }
            return edge;
        }
    }
}
