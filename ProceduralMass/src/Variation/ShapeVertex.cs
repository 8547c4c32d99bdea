/*
 * Models one node of a layered shape graph and saves or restores it as XML. A terminal vertex
 * carries a MassShape and sites, and can link to the vertex with the same ID in a child graph. A
 * non-terminal vertex instead groups child-graph vertices in ChildVertices. Load finds shapes and
 * children by ID, so the building and the child graph must be loaded first. ReorderLoadedEdge must
 * run once the vertex's graph edges exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{

  public class ShapeVertex
  {
    public int ID
    {
      get;
      internal set;
    }
    public MassShape Shape
    {
      get;
      set;
    }
    public Graph<ShapeVertex, ShapeEdge>.GraphVertex GraphVertex
    {
      get;
      internal set;
    }
    public ShapeSiteCollection Sites
    {
      get;
      protected set;
    }
    public ShapeSite TopSite
    {
      get;
      protected set;
    }
    public ShapeSite BottomSite
    {
      get;
      protected set;
    }

    public List<ShapeEdge> EdgeOrder
    {
      get;
      protected set;
    }
    public List<ContinualEnum> EdgeContinual
    {
      get;
      protected set;
    }
    private bool _isTerminal;
    /// <summary>
    /// Setting this to true throws InvalidOperationException while any child is attached. The
    /// setter always leaves either sites or a child list populated, never both, and going
    /// non-terminal also drops the shape.
    /// </summary>
    public bool IsTerminal
    {
      get
      {
        return _isTerminal;
      }
      set
      {
        if (value)
        {
          if (ChildVertices != null && ChildVertices.Count > 0)
          {
            throw new InvalidOperationException();
          }
          ChildVertices = null;
          if (Sites == null)
          {
            Sites = new ShapeSiteCollection(this);
          }
        }
        else
        {
          Shape = null;
          Sites = null;
          if (ChildVertices == null)
          {
            ChildVertices = new List<ShapeVertex>();
          }
        }
        _isTerminal = value;
      }
    }
    public ShapeVertex ParentVertex
    {
      get;
      set;
    }
    public List<ShapeVertex> ChildVertices
    {
      get;
      protected set;
    }
    /// <summary>
    /// Load fills this only for terminal vertices, with the child-graph vertex that has the same
    /// ID, and points that vertex's ParentVertex back here.
    /// </summary>
    public ShapeVertex ChildVertex
    {
      get;
      set;
    }
    public ShapeSubGraphType SubGraphType
    {
      get;
      internal set;
    }

    public PointF Position
    {
      get;
      set;
    }
    public float Rotation
    {
      get;
      set;
    }

    /// <summary>
    /// Top and bottom sites and both edge lists exist from construction. Sites only appears once
    /// IsTerminal is set to true.
    /// </summary>
    public ShapeVertex()
      : base()
    {
      TopSite = new ShapeSite(this, ShapeSiteType.Top);
      BottomSite = new ShapeSite(this, ShapeSiteType.Bottom);
     
      EdgeOrder = new List<ShapeEdge>();
      EdgeContinual = new List<ContinualEnum>();
    }

    /// <summary>
    /// A ChildVertices element is written whenever the child list exists, even when it is empty,
    /// because Load reads its presence as non-terminal.
    /// </summary>
    public XmlNode Save(XmlDocument xmlDoc)
    {
      XmlNode ans = xmlDoc.CreateElement("ShapeVertex");
      XmlIO.SetAttribute(ans, xmlDoc, "ID", ID);
      if (Shape != null)
      {
        XmlIO.SetAttribute(ans, xmlDoc, "ShapeID", Shape.ID);
      }

      if (Sites != null)
      {
        foreach (var item in Sites)
        {
          ans.AppendChild(item.Save(xmlDoc));
        }
      }
      ans.AppendChild(TopSite.Save(xmlDoc));
      ans.AppendChild(BottomSite.Save(xmlDoc));

      if (EdgeOrder.Count > 0)
      {
        StringBuilder sb = new StringBuilder();
        foreach (var item in EdgeOrder)
        {
          // Each edge is stored as the ID of the vertex at its other end, which needs GraphVertex.
          // Neighbours 4 and 7 give "4;7" once the trailing separator is removed.
          sb.Append(item.GraphEdge.GetOtherVertex(GraphVertex).Value.ID);
          sb.Append(';');
        }
        sb.Remove(sb.Length - 1, 1);
        XmlIO.SetAttribute(ans, xmlDoc, "EdgeOrder", sb.ToString());
      }

      if (EdgeContinual.Count > 0)
      {
        StringBuilder sb = new StringBuilder();
        foreach (var item in EdgeContinual)
        {
          sb.Append(item.ToString());
          sb.Append(';');
        }
        sb.Remove(sb.Length - 1, 1);
        XmlIO.SetAttribute(ans, xmlDoc, "EdgeContinual", sb.ToString());
      }

      if (ChildVertices != null)
      {
        XmlNode node = ans.AppendChild(xmlDoc.CreateElement("ChildVertices"));
        foreach (var item in ChildVertices)
        {
          var son = node.AppendChild(xmlDoc.CreateElement("ChildVertex"));
          XmlIO.SetAttribute(son, xmlDoc, "ChildID", item.ID);
        }
      }

      XmlIO.SetAttribute(ans, xmlDoc, "SubGraphType", this.SubGraphType);
      XmlIO.SetAttribute(ans, xmlDoc, "X", Position.X);
      XmlIO.SetAttribute(ans, xmlDoc, "Y", Position.Y);
      XmlIO.SetAttribute(ans, xmlDoc, "Rotation", Rotation);

      return ans;
    }
    /// <summary>
    /// First throws InvalidOperationException when a shape or child ID is not found. A non-terminal
    /// vertex requires childGraph.
    /// </summary>
    public static ShapeVertex Load(XmlNode xmlNode, MassBuilding building, ShapeGraph childGraph)
    {
      if (xmlNode.Name != "ShapeVertex")
      {
        throw new System.FormatException();
      }
      ShapeVertex sv = new ShapeVertex();
      sv.ID = XmlIO.GetAttributeInt(xmlNode, "ID", -1);

      // Without a building (a graph loaded on its own) the vertex keeps no shape.
      int shapeID = XmlIO.GetAttributeInt(xmlNode, "ShapeID", -1);
      if (shapeID >= 0 && building != null)
      {
        sv.Shape = building.Shapes.First(shape => shape.ID == shapeID);
      }

      string str = null;
      // The edges do not exist yet, so the neighbour IDs wait in LoadedEdgeOrder until
      // ReorderLoadedEdge resolves them.
      if (XmlIO.GetAttribute(xmlNode, "EdgeOrder", ref str))
      {
        sv.LoadedEdgeOrder = new List<int>();
        string[] li = str.Split(';');
        foreach (var si in li)
        {
          sv.LoadedEdgeOrder.Add(int.Parse(si));
        }
      }

      if (XmlIO.GetAttribute(xmlNode, "EdgeContinual", ref str))
      {
        string[] li = str.Split(';');
        foreach (var si in li)
        {
          sv.EdgeContinual.Add((ShapeVertex.ContinualEnum)Enum.Parse(typeof(ShapeVertex.ContinualEnum), si));
        }
      }

      // Setting this creates Sites or the child list before the steps below fill them.
      sv.IsTerminal = xmlNode["ChildVertices"] == null;
      if (sv.IsTerminal)
      {
        // Without a Site3 element, site 3 is dropped first so the loop does not ask for it.
        if (xmlNode["Site3"] == null)
        {
          sv.Sites.Remove(3);
        }
        for (int i = 0; i < sv.Sites.Count; i++)
        {
          sv.Sites[i].LoadInternal(xmlNode["Site" + i]);
        }

        if (childGraph != null)
        {
          sv.ChildVertex = childGraph.Vertices.First(v => v.Value.ID == sv.ID).Value;
          sv.ChildVertex.ParentVertex = sv;
        }
      }
      else
      {
        foreach (XmlNode node in xmlNode["ChildVertices"].ChildNodes)
        {

          int childID = XmlIO.GetAttributeInt(node, "ChildID");
          ShapeVertex cvert = childGraph.Vertices.First(v => v.Value.ID == childID).Value;
          sv.ChildVertices.Add(cvert);
          cvert.ParentVertex = sv;
        }
        // SubGraphType is read back only for non-terminal vertices, although Save writes it for
        // every vertex.
        sv.SubGraphType = (ShapeSubGraphType)Enum.Parse(typeof(ShapeSubGraphType), XmlIO.GetAttribute(xmlNode, "SubGraphType"));
      }
      sv.TopSite.LoadInternal(xmlNode["TopSite"]);
      sv.BottomSite.LoadInternal(xmlNode["BottomSite"]);

      sv.Position = new PointF(XmlIO.GetAttributeFloat(xmlNode, "X", 0f), XmlIO.GetAttributeFloat(xmlNode, "Y", 0f));
      sv.Rotation = XmlIO.GetAttributeFloat(xmlNode, "Rotation", 0f);
      return sv;
    }

    public enum ContinualEnum
    {
      True,
      False,
      Either
    }
    /// <summary>
    /// Replaces EdgeOrder with, for each loaded ID, the incident edge whose other end has that ID;
    /// First throws if no edge matches. The pending list is then dropped, so a later call changes
    /// nothing.
    /// </summary>
    public void ReorderLoadedEdge()
    {
      if (LoadedEdgeOrder != null)
      {
        EdgeOrder.Clear();
        foreach (var item in LoadedEdgeOrder)
        {
          EdgeOrder.Add(GraphVertex.IncidentEdges.First(e => e.GetOtherVertex(GraphVertex).Value.ID == item).Value);
        }
        LoadedEdgeOrder.Clear();
      }
      LoadedEdgeOrder = null;
    }
    private List<int> LoadedEdgeOrder;

    /// <summary>
    /// Checks this vertex and, recursively, every vertex under ChildVertices, but it does not
    /// follow ChildVertex links. A null argument returns true at any vertex whose Shape is null.
    /// </summary>
    public bool ContainsShape(MassShape shape)
    {
      if (Shape == shape)
      {
        return true;
      }
      if (ChildVertices != null)
      {
        foreach (var item in ChildVertices)
        {
          if (item.ContainsShape(shape))
          {
            return true;
          }
        }
      }
      return false;
    }
  }
}
