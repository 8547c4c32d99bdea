/*
 * Represents one site of a shape vertex. Side sites are created by a ShapeSiteCollection with an
 * index and linked to their neighbours through Next and Prev, while top and bottom sites are built
 * straight from a vertex. Each site holds a list of edges and a list of HasSpaces flags; Save
 * writes the site type and flags to an XML element, and LoadInternal reads them back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    public class ShapeSite
    {
        public int Index
        {
            get;
            internal set;
        }

        public ShapeSiteType SiteType
        {
            get;
            protected set;
        }

        private ShapeSiteCollection _collection;

        /// <summary>
        /// Builds a side site whose vertex comes from the collection; the collection wires up Next
        /// and Prev afterwards.
        /// </summary>
        internal ShapeSite(ShapeSiteCollection collection, int index)
        {
            Vertex = collection.Vertex;
            _collection = collection;
            Index = index;
            Edges = new List<ShapeEdge>();
            HasSpaces = new List<bool>();
            SiteType = ShapeSiteType.Side;
        }

        /// <summary>
        /// Only for top and bottom sites: a null vertex or the Side type throws, and Index and the
        /// collection are left unset.
        /// </summary>
        internal ShapeSite(ShapeVertex vertex, ShapeSiteType type)
        {
            if (vertex == null || type == ShapeSiteType.Side) throw new ArgumentException();
            Edges = new List<ShapeEdge>();
            HasSpaces = new List<bool>();
            Vertex = vertex;
            SiteType = type;
        }

        public ShapeVertex Vertex
        {
            get;
            set;
        }

        public ShapeSite Next
        {
            get;
            internal set;
        }

        public ShapeSite Prev
        {
            get;
            internal set;
        }

        public List<ShapeEdge> Edges
        {
            get;
            protected set;
        }

        public List<Boolean> HasSpaces
        {
            get;
            protected set;
        }

        public XmlNode Save(XmlDocument xmlDoc)
        {
            String nodeName;
            switch (this.SiteType)
            {
                case ShapeSiteType.Top:
                    nodeName = "TopSite";
                    break;
                case ShapeSiteType.Bottom:
                    nodeName = "BottomSite";
                    break;
                case ShapeSiteType.Side:
                default:
                    // The element name encodes the type, so side sites write their index, e.g.
                    // "Site2", which LoadInternal compares against this site's Index.
                    nodeName = String.Format("Site{0}", this.Index);
                    break;
            }
            XmlNode xmlNode = xmlDoc.CreateElement(nodeName);
            if (HasSpaces.Count > 0)
            {
                StringBuilder strHasSpaces = new StringBuilder();
                // Flags are joined with semicolons and the trailing one is dropped, so [true,
                // false] becomes "True;False"; an empty list writes no attribute at all.
                foreach (Boolean b in HasSpaces) strHasSpaces.Append(b).Append(';');
                strHasSpaces.Remove(strHasSpaces.Length - 1, 1);
                XmlIO.SetAttribute(xmlNode, xmlDoc, "HasSpaces", strHasSpaces.ToString()); 
            }
            return xmlNode;
        }

        public void LoadInternal(XmlNode xmlNode)
        {
            // An element name matching none of the three patterns, such as a side element with a
            // different index, leaves SiteType unchanged.
            if (xmlNode.Name == "TopSite")
                this.SiteType = ShapeSiteType.Top;
            else if (xmlNode.Name == "BottomSite")
                this.SiteType = ShapeSiteType.Bottom;
            else if (xmlNode.Name == String.Format("Site{0}", this.Index))
                this.SiteType = ShapeSiteType.Side;
            String strHasSpaces = XmlIO.GetAttribute(xmlNode, "HasSpaces", String.Empty);
            if (strHasSpaces != String.Empty)
            {
                // Parsed flags are appended to the current list rather than replacing it, and
                // Boolean.Parse throws FormatException on any entry other than true or false.
                String[] hasSpacesArray = strHasSpaces.Split(';');
                foreach (String strSpace in hasSpacesArray)
                    HasSpaces.Add(Boolean.Parse(strSpace));
            }
        }
    }
}
