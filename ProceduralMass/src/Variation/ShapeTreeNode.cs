/*
 * Specialises the generic tree for shape data: each node's value holds an optional MassShape and
 * semantic labels. Every constructor sets the value's TreeNode back-reference so the value can
 * reach its node. Save and Load write and read the tree as nested ShapeTreeNode XML elements,
 * resolving shapes by ID against a building. Enumeration depends on the shared static Traversal,
 * so each method that uses foreach sets it first and leaves it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using System.Xml;
using ProceduralMass.Utility;
using System.Drawing.Design;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Tree Node in Shape Tree <typeparamref name="ShapeTreeNode"/>
    /// </summary>
    public class ShapeTreeNode : Tree<ShapeTreeNodeValue>
    {
        public ShapeTreeNode()
            : base(new ShapeTreeNodeValue())
        {
            this.Value.TreeNode = this;
        }

        public ShapeTreeNode(ShapeTreeNodeValue value)
            : base(value)
        {
            value.TreeNode = this;
        }

        public ShapeTreeNode(MassShape shape)
            : base(new ShapeTreeNodeValue(shape))
        {
            this.Value.TreeNode = this;
        }

        public XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode stnNode = xmlDoc.CreateElement("ShapeTreeNode");
            if (Value.Shape != null)
            {
                XmlIO.SetAttribute(stnNode, xmlDoc, "ShapeID", Value.Shape.ID);
            }
            XmlIO.SetAttribute(stnNode, xmlDoc, "SemanticLevel", Value.SemanticLevel);
            XmlIO.SetAttribute(stnNode, xmlDoc, "Labels", string.Join(",", Value.Labels));
            // OneLevel makes foreach yield direct children only; the recursion covers deeper
            // levels.
            ShapeTreeNode.Traversal = ShapeTreeNode.TraversalMode.OneLevel;
            foreach (ShapeTreeNode child in this)
            {
                stnNode.AppendChild(child.Save(xmlDoc));
            }
            return stnNode;
        }

        public static ShapeTreeNode Load(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "ShapeTreeNode") throw new FormatException();
            ShapeTreeNode result = new ShapeTreeNode(new ShapeTreeNodeValue());
            // -1 means no shape was saved. An ID not found among building.Shapes also leaves Shape
            // null.
            int id = XmlIO.GetAttributeInt(xmlNode, "ShapeID", -1);
            if (id >= 0)
            {
                result.Value.Shape = building.Shapes.FirstOrDefault(s => s.ID == id);
            }
            result.Value.SemanticLevel = XmlIO.GetAttributeInt(xmlNode, "SemanticLevel", 0);
            string labels = XmlIO.GetAttribute(xmlNode, "Labels", string.Empty);
            // RemoveEmptyEntries makes an empty attribute yield no labels.
            result.Value.Labels.AddRange(labels.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                // Each child element must also be named ShapeTreeNode, or Load throws
                // FormatException.
                result.Add(ShapeTreeNode.Load(child, building));
            }
            // Children are loaded, and their statistics computed, before this call, so this node
            // can combine them: the tree is built bottom-up.
            result.Value.UpdateStatistic();
            return result;
        }

        /// <summary>
        /// Get all Shapes in Tree
        /// </summary>
        public List<MassShape> GetAllShapes()
        {
            List<MassShape> result = new List<MassShape>();
            // Includes this node. Shapes come out in preorder, and nodes without a shape are
            // skipped.
            ShapeTreeNode.Traversal = ShapeTreeNode.TraversalMode.DepthFirst;
            foreach (ShapeTreeNode tn in this)
            {
                if (tn.Value.Shape != null)
                {
                    result.Add(tn.Value.Shape);
                }
            }
            return result;
        }

        /// <summary>
        /// Determine if this ShapeTree Contains the shape
        /// </summary>
        public bool ContainsShape(MassShape shape)
        {
            // Searches this node and all its descendants, regardless of Traversal.
            return this.Exists((stn) => stn.Value.Shape == shape);
        }
    }
}
