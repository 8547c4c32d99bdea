/*
 * Keeps a hierarchy of groups over a building's mass shapes and derives a stack of progressively
 * coarser shape graphs from it. Leaves hold shapes, Group and UnGroup restructure the interior
 * nodes, and a MassChanged handler reconciles the leaves with the building's current shape list
 * after every change. ApplyGraph binds each leaf to a vertex of the finest graph, then calls
 * LevelUpGraph repeatedly, each call collapsing the sibling sets at one tree depth into single
 * vertices until one vertex remains. Enumerating nodes depends on the static Tree traversal mode,
 * so each method sets that mode right before it iterates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    public class ShapeTree : IDisposable
    {
        #region Define & construct

        public ShapeTreeNode RootNode { get; protected set; }

        public ShapeTree() : base()
        { }

        /// <summary>
        /// Subscribing here makes the tree follow every later mass change until Dispose detaches
        /// it; the parameterless constructor leaves RootNode and Building null.
        /// </summary>
        public ShapeTree(MassBuilding building) : base()
        {
            RootNode = new ShapeTreeNode();
            Building = building;
            Building.MassChanged += Building_MassChanged;
        } 
        #endregion

        #region Shape Tree method
        /// <summary>
        /// Wraps the given sibling nodes in a new group node placed where the earliest of them
        /// stood. It returns false without changes when any node has no parent or when their
        /// parents differ.
        /// </summary>
        public bool Group(List<ShapeTreeNode> nodes)
        {
            // A single parentless node has no slot in a parent to insert into, so its contents
            // move into a new node that becomes its only child.
            if (nodes.Count == 1 && nodes[0].Parent == null)
            {
                ShapeTreeNode newGroupNode = new ShapeTreeNode();
                newGroupNode.AddRange(nodes[0]);
                nodes[0].Clear();
                nodes[0].Add(newGroupNode);
                newGroupNode.Value.UpdateStatistic();
                return true;
            }

            ShapeTreeNode parent = null;
            foreach (ShapeTreeNode node in nodes)
            {// All nodes should have same parent
                if (node.Parent == null)
                {
                    return false;
                }
                if (parent == null)
                {
                    parent = node.Parent as ShapeTreeNode;
                }
                else if (parent != node.Parent)
                {
                    return false;
                }
            }

            ShapeTreeNode newNode = new ShapeTreeNode();
            // firstIndex starts at parent.Count and ends as the smallest position seen. Removing a
            // node only shifts the nodes after it, so this equals the earliest original position:
            // grouping b and d from [a,b,c,d] sees 1 and then 2, and inserts the group at 1,
            // giving [a,(b,d),c].
            int firstIndex = parent.Count;
            foreach (ShapeTreeNode node in nodes)
            {
                int index = parent.IndexOf(node);
                if (index < firstIndex)
                {
                    firstIndex = index;
                }
                parent.Remove(node);
                newNode.Add(node);
            }
            // Statistics are refreshed only once the new node holds all its children.
            newNode.Value.UpdateStatistic();
            parent.Insert(firstIndex, newNode);
            return true;
        }

        /// <summary>
        /// Dissolves a group by putting its direct children back into the parent at the group's
        /// position, in their existing order. A leaf or the root is refused with false.
        /// </summary>
        public bool UnGroup(ShapeTreeNode groupNode)
        {
            if (groupNode.Count == 0 || groupNode == RootNode)
            {
                return false;
            }
            ShapeTreeNode parent = groupNode.Parent  as ShapeTreeNode;
            // OneLevel makes the list copy take only the direct children rather than the whole
            // subtree.
            Tree<ShapeTreeNodeValue>.Traversal = Tree<ShapeTreeNodeValue>.TraversalMode.OneLevel;
            // The copy is needed because Clear below empties the group before its children are
            // reinserted.
            List<Tree<ShapeTreeNodeValue>> ssrList = new List<Tree<ShapeTreeNodeValue>>(groupNode);
            int index = parent.IndexOf(groupNode);
            groupNode.Clear();
            foreach (ShapeTreeNode ssr in ssrList)
            {
                // Incrementing index keeps the children in order: children x and y of a group at
                // index 2 land at 2 and 3, which pushes the group to 4 before it is removed.
                parent.Insert(index, ssr);
                ++index;
            }
            parent.Remove(groupNode);
            return true;
        }

        public MassBuilding Building { get; protected set; }
        
        /// <summary>
        /// The null check makes a second Dispose call do nothing. Detaching the handler stops the
        /// building from calling back into a released tree.
        /// </summary>
        public void Dispose()
        {
            if (Building != null)
            {
                Building.MassChanged -= Building_MassChanged;
                Building = null;
                RootNode.ClearSubTree();
            }
        }
        /// <summary>
        /// Requires a tree constructed with a building. It adds one leaf per shape under the root,
        /// then runs the reconciliation so every node's statistics are computed; because every
        /// shape now has a leaf, that pass adds nothing.
        /// </summary>
        public void Initialize()
        {
            foreach (MassShape shape in Building.Shapes)
            {
                RootNode.Add(new ShapeTreeNode(shape));
            }
            Building_MassChanged(null, EventArgs.Empty);
        }

        public ShapeTreeNode FindNode(MassShape shape)
        {
            return RootNode.Find(stn => stn.Value.Shape == shape) as ShapeTreeNode;
        }

        /// <summary>
        /// Reconciles the tree with Building.Shapes in three steps. CheckShape strikes from the
        /// copied list every shape that still has a leaf and collects the leaves whose shape is
        /// gone. Shapes left over become new leaves directly under the root. Stale leaves are
        /// detached only afterwards, so the tree is not modified while CheckShape is enumerating
        /// it.
        /// </summary>
        private void Building_MassChanged(object sender, EventArgs e)
        {
            List<MassShape> allShapes = new List<MassShape>(Building.Shapes);
            List<ShapeTreeNode> toRemoveNodes = new List<ShapeTreeNode>();
            CheckShape(RootNode, allShapes, toRemoveNodes);
            foreach (MassShape shape in allShapes)
            {
                RootNode.Add(new ShapeTreeNode(shape));
            }
            foreach (ShapeTreeNode node in toRemoveNodes)
            {
                // A childless root is a leaf whose shape is not in the list, so it lands in
                // toRemoveNodes; this guard keeps it in place.
                if (node != RootNode) (node.Parent as ShapeTreeNode).Remove(node);
            }
        }

        /// <summary>
        /// Walks depth-first and updates each group's statistics after its children, so totals
        /// build bottom-up. It returns true when at least one leaf in the subtree matched a current
        /// shape.
        /// </summary>
        private bool CheckShape(ShapeTreeNode node, List<MassShape> allShapes, List<ShapeTreeNode> toRemoveNodes)
        {
            if (node.Count > 0)
            {
                bool isChanged = false;
                // Each group enumerates only its direct children, and the recursion handles the
                // deeper levels.
                Tree<ShapeTreeNodeValue>.Traversal = Tree<ShapeTreeNodeValue>.TraversalMode.OneLevel;
                foreach (ShapeTreeNode subNode in node)
                {
                    if (CheckShape(subNode, allShapes, toRemoveNodes))
                    {
                        isChanged = true;
                    }
                }
                node.Value.UpdateStatistic();
                return isChanged;
            }
            else
            {
                // Removing the matched shape means a second leaf with the same shape finds it
                // missing and is scheduled for removal, so duplicate leaves shrink to one.
                if (allShapes.Contains(node.Value.Shape))
                {
                    node.Value.UpdateStatistic();
                    allShapes.Remove(node.Value.Shape);
                    return true;
                }
                else
                {
                    toRemoveNodes.Add(node);
                    return false;
                }
            }
        }

        public XmlNode Save(XmlDocument xmlDoc)
        {
            // The root node's own XML becomes the single child of a ShapeTree element, which is
            // the form Load expects.
            XmlNode xmlNode = xmlDoc.CreateElement("ShapeTree");
            xmlNode.AppendChild( RootNode.Save(xmlDoc));
            return xmlNode;
        }

        /// <summary>
        /// Rejects any element not named ShapeTree with FormatException. It builds the tree against
        /// the building so it is subscribed to mass changes, swaps in the root read from the first
        /// ShapeTreeNode child, and then reconciles that root with the building's current shapes:
        /// leaves for missing shapes are dropped and new shapes are added.
        /// </summary>
        public static ShapeTree Load(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "ShapeTree")
            {
                throw new FormatException();
            }
            ShapeTree st = new ShapeTree(building);
            XmlNode rootXmlNode = xmlNode["ShapeTreeNode"];
             st.RootNode = ShapeTreeNode.Load (rootXmlNode, building);
            st.Building_MassChanged(building, EventArgs.Empty);  
            return st;
        }

        #endregion

        #region Shape Graph method
        public ShapeGraph Graph { get; set; }
        public List<ShapeGraph> Graphs { get; set; }

        /// <summary>
        /// The given graph is the finest level, at depth Height - 1 of the tree. Graphs ends
        /// ordered coarsest first with the given graph last, while Graph keeps the finest.
        /// </summary>
        public void ApplyGraph(ShapeGraph graph)
        {
            Graphs = new List<ShapeGraph>();
            Graphs.Add(graph);
            Graph = graph;
            graph.Depth = RootNode.Height - 1;
            List<ShapeTreeNode> currentNodes = new List<ShapeTreeNode>();
            // Breadth-first order puts shallower leaves first in currentNodes, which is the order
            // LevelUpGraph processes them in.
            Tree<ShapeTreeNodeValue>.Traversal = Tree<ShapeTreeNodeValue>.TraversalMode.BreathFirst;
            foreach (ShapeTreeNode node in RootNode)
            {
                if (node.Value.Shape != null)
                {
                    // First throws InvalidOperationException when no vertex carries the leaf's
                    // shape, so the graph must cover every shape in the tree.
                    node.Value.Vertex = graph.Vertices.First((v) => v.Value.Shape == node.Value.Shape).Value;
                    currentNodes.Add(node);
                }
            }
            ShapeGraph currentGraph = graph;
            // A graph with one vertex or none is left as the only level.
            while (currentGraph.Vertices.Count > 1)
            {
                currentGraph = LevelUpGraph(currentGraph, currentNodes);
                Graphs.Insert(0, currentGraph);
            }
        }

        /// <summary>
        /// Builds the graph one depth up. Sibling sets whose parent sits at the new depth collapse
        /// into one vertex each, and other nodes carry up as terminal copies; old edges are then
        /// remapped between the new vertices. Finally currentNodes is replaced with the nodes that
        /// represent the new level.
        /// </summary>
        private ShapeGraph LevelUpGraph(ShapeGraph graph, List<ShapeTreeNode> currentNodes)
        {
            ShapeGraph newGraph = new ShapeGraph();
            newGraph.Building = graph.Building;
            newGraph.Depth = graph.Depth - 1;
            newGraph.ChildGraph = graph;
            graph.ParentGraph = newGraph;
            List<ShapeTreeNode> newNodes = new List<ShapeTreeNode>();
            // finished stops a sibling set from being collapsed once for each of its members.
            List<ShapeTreeNode> finished = new List<ShapeTreeNode>();
            foreach (ShapeTreeNode node in currentNodes)
            {
                if (!finished.Contains (node))
                {
                    if (node.Parent != null && node.Parent.Depth == newGraph.Depth)
                    {
                        // OneLevel also governs the Any calls below, so they test only the direct
                        // siblings.
                        Tree<ShapeTreeNodeValue>.Traversal = Tree<ShapeTreeNodeValue>.TraversalMode.OneLevel;
                        foreach (Tree<ShapeTreeNodeValue> cNode in node.Parent)
                        {
                            finished.Add(cNode as ShapeTreeNode);
                        }
                        // childEdges gathers the old edges whose two ends both lie inside the
                        // sibling set. Comparing their count with the sibling count decides the
                        // shape of the group.
                        List<ShapeEdge> childEdges = new List<ShapeEdge>();
                        foreach (Graph<ShapeVertex, ShapeEdge>.GraphEdge edge in graph.Edges)
                        {
                            if (node.Parent.Any(n => n.Value.Vertex == edge.Vertex1.Value) &&
                                node.Parent.Any(n => n.Value.Vertex == edge.Vertex2.Value))
                            { childEdges.Add(edge.Value); }
                        }
                        List<ShapeVertex> route = new List<ShapeVertex>();
                        ShapeSubGraphType subGraphType = ShapeSubGraphType.None;
                        // As many edges as vertices is read as a cycle. The walk starts at the
                        // first edge's Vertex1 and, at each new vertex, takes another edge
                        // touching it, until it returns to a visited vertex; that must happen only
                        // after every vertex is visited. Four siblings in a ring give a
                        // four-vertex route in cycle order.
                        if (childEdges.Count == node.Parent.Count)
                        {// A loop
                            route.Add(childEdges[0].GraphEdge.Vertex1.Value);
                            ShapeEdge currentEdge = childEdges[0];
                            while (true)
                            {
                                ShapeVertex nextVertex;
                                if (route.Last() == currentEdge.GraphEdge.Vertex1.Value)
                                {
                                    nextVertex = currentEdge.GraphEdge.Vertex2.Value;
                                }
                                else
                                {
                                    nextVertex = currentEdge.GraphEdge.Vertex1.Value;
                                }
                                if (route.Contains(nextVertex))
                                {
                                    if (route.Count != childEdges.Count)
                                    {
                                        throw new Exception();
                                    }
                                    break;
                                }
                                route.Add(nextVertex);
                                bool found = false;
                                foreach (ShapeEdge edge in childEdges)
                                {
                                    if (edge != currentEdge)
                                    {
                                        if (edge.GraphEdge.Vertex1.Value == nextVertex || edge.GraphEdge.Vertex2.Value == nextVertex)
                                        {
                                            currentEdge = edge;
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                if (!found)
                                {
                                    throw new Exception();
                                }
                                subGraphType = ShapeSubGraphType.Loop;
                            }
                        }
                        else if (childEdges.Count == node.Parent.Count - 1)
                        {// A route or a tree
                            // One edge fewer than vertices is read as a route or a star. Every
                            // sibling needs at least one internal edge, so a single-child group
                            // throws. Degree one marks an end and records its edge, degree above
                            // two marks the one allowed center, and degree two marks nothing, so
                            // three siblings in a line read as a route.
                            List<ShapeVertex> border = new List<ShapeVertex>();
                            List<ShapeEdge> borderEdges = new List<ShapeEdge>();
                            ShapeVertex middle = null;
                            foreach (ShapeTreeNode cNode in node.Parent)
                            {
                                int borderCount = 0;
                                ShapeEdge borderEdge = null;
                                foreach (ShapeEdge edge in childEdges)
                                {
                                    if (edge.GraphEdge.Vertex1.Value == cNode.Value.Vertex ||
                                        edge.GraphEdge.Vertex2.Value == cNode.Value.Vertex)
                                    {
                                        borderCount++;
                                        borderEdge = edge;
                                    }
                                }
                                if (borderCount == 0)
                                {
                                    throw new Exception();
                                }
                                else if (borderCount == 1)
                                {// This is the border
                                    border.Add(cNode.Value.Vertex);
                                    borderEdges.Add(borderEdge);
                                }
                                else if (borderCount > 2)
                                {// This is the middle
                                    if (middle == null)
                                    {
                                        middle = cNode.Value.Vertex;
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                            }
                            // The walk runs from the first end until no edge continues and must
                            // visit every vertex exactly once, so route lists the vertices from
                            // end to end.
                            if (middle == null && border.Count == 2)
                            {// A route
                                route.Add(border[0]);
                                ShapeEdge currentEdge = borderEdges[0];
                                do
                                {
                                    ShapeVertex nextVertex;
                                    if (route.Last() == currentEdge.GraphEdge.Vertex1.Value)
                                    {
                                        nextVertex = currentEdge.GraphEdge.Vertex2.Value;
                                    }
                                    else
                                    {
                                        nextVertex = currentEdge.GraphEdge.Vertex1.Value;
                                    }
                                    if (route.Contains(nextVertex))
                                    {
                                        throw new Exception();
                                    }
                                    route.Add(nextVertex);
                                    bool found = false;
                                    foreach (ShapeEdge edge in childEdges)
                                    {
                                        if (edge != currentEdge)
                                        {
                                            if (edge.GraphEdge.Vertex1.Value == nextVertex || edge.GraphEdge.Vertex2.Value == nextVertex)
                                            {
                                                currentEdge = edge;
                                                found = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!found)
                                    {
                                        break;
                                    }
                                } while (true);
                                if (route.Count != childEdges.Count + 1)
                                {
                                    throw new Exception();
                                }
                                subGraphType = ShapeSubGraphType.Route;
                            }
                            else if (middle != null && border.Count == childEdges.Count)
                            {// A tree
                                // A star needs every edge to be an end's edge, and each end's edge
                                // must link it straight to the center. route becomes the center
                                // followed by the ends in child order: a center with three spokes
                                // gives 3 edges, 3 ends and the route [center, e1, e2, e3].
                                route.Add(middle);
                                for (int i = 0; i < border.Count; ++i)
                                {
                                    if ((borderEdges[i].GraphEdge.Vertex1.Value == middle &&
                                         borderEdges[i].GraphEdge.Vertex2.Value == border[i]) ||
                                        (borderEdges[i].GraphEdge.Vertex2.Value == middle &&
                                         borderEdges[i].GraphEdge.Vertex1.Value == border[i]))
                                    {
                                        route.Add(border[i]);
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                subGraphType = ShapeSubGraphType.Tree;
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {
                            // Any other edge count cannot be classified and throws.
                            throw new Exception();
                        }
                        // The collapsed vertex takes the lowest ID among its members and their
                        // average position: members at (0,0), (2,0), (2,2) and (0,2) put it at
                        // (1,1). The parent tree node then stands for it at the next level.
                        ShapeVertex newVertex = new ShapeVertex ();
                        newGraph.Vertices.Add(newVertex);
                        newVertex.GraphVertex = newGraph.Vertices[newVertex];
                        newVertex.IsTerminal = false;
                        newVertex.ChildVertices.AddRange(route);
                        newVertex.ID = newVertex.ChildVertices.Min(v => v.ID);
                        newVertex.SubGraphType = subGraphType;
                        node.Parent.Value.Vertex = newVertex;
                        PointF sum = new PointF();
                        foreach (ShapeVertex vertex in route)
                        {
                            sum.X += vertex.Position.X;
                            sum.Y += vertex.Position.Y;
                        }
                        newVertex.Position = new PointF(sum.X / route.Count, sum.Y / route.Count);
                        newNodes.Add(node.Parent as ShapeTreeNode);
                    }
                    else
                    {
                        // A node whose parent lies elsewhere carries up as a terminal copy with
                        // the same shape, position, rotation and ID. The copy is linked both ways
                        // to its predecessor, and the tree node's Vertex moves to the copy.
                        finished.Add(node);
                        ShapeVertex newVertex = new ShapeVertex ();
                        newGraph.Vertices.Add(newVertex);
                        newVertex.GraphVertex = newGraph.Vertices[newVertex];
                        newVertex.IsTerminal = true;
                        newVertex.Shape = node.Value.Vertex.Shape;
                        if (node.Value.Vertex.Sites.Count == 3)
                        { newVertex.Sites.Remove(3); }
                        newVertex.Position = node.Value.Vertex.Position;
                        newVertex.Rotation = node.Value.Vertex.Rotation;
                        newVertex.ChildVertex = node.Value.Vertex;
                        newVertex.ID = node.Value.Vertex.ID;
                        node.Value.Vertex.ParentVertex = newVertex;
                        node.Value.Vertex = newVertex;
                        newNodes.Add(node);
                    }
                }
            }
            // Each old edge is mapped by finding the new vertex that holds each endpoint, matched
            // by shape for terminal vertices and by membership for collapsed ones. Edges inside
            // one collapsed group map both ends to the same vertex and are dropped, so only edges
            // between different new vertices survive.
            foreach (Graph<ShapeVertex, ShapeEdge>.GraphEdge edge in graph.Edges)
            {
                ShapeVertex vertex1 = newGraph.Vertices.FirstOrDefault(
                    v => v.Value.IsTerminal? 
                        v.Value.Shape == edge.Vertex1.Value.Shape : 
                        v.Value.ChildVertices.Contains(edge.Vertex1.Value)).Value;
                ShapeVertex vertex2 = newGraph.Vertices.FirstOrDefault(
                    v => v.Value.IsTerminal?
                        v.Value.Shape == edge.Vertex2.Value.Shape:
                        v.Value.ChildVertices.Contains(edge.Vertex2.Value)).Value;
                if (vertex1 != null &&  vertex2 != null && vertex1 != vertex2)
                {
                    // Parallel old edges merge into one new edge and must share an edge type. A
                    // site is kept only while every merged edge agrees on its type and index, and
                    // once cleared it stays cleared.
                    if (newGraph.Edges.Contains(vertex1, vertex2))
                    {
                        if (edge.Value.EdgeType != newGraph.Edges[vertex1, vertex2].Value.EdgeType)
                        {
                            throw new Exception();
                        }
                        ShapeEdge newEdge = newGraph.Edges[vertex1, vertex2].Value;
                        newEdge.ChildEdges.Add(edge.Value);
                        if (newEdge.Site1 != null)
                        {
                            if (newEdge.Site1.SiteType != edge.Value.Site1.SiteType)
                            {
                                newEdge.Site1 = null;
                            }
                            else if (newEdge.Site1.Index != edge.Value.Site1.Index)
                            {
                                newEdge.Site1 = null;
                            }
                        }
                        if (newEdge.Site2 != null)
                        {
                            if (newEdge.Site2.SiteType != edge.Value.Site2.SiteType)
                            {
                                newEdge.Site2 = null;
                            }
                            else if (newEdge.Site2.Index != edge.Value.Site2.Index)
                            {
                                newEdge.Site2 = null;
                            }
                        }
                    }
                    else
                    {
                        // A new edge is terminal only when both of its ends are terminal. Such an
                        // edge mirrors its single old edge and links to it both ways. Its sites
                        // are looked up again on the new vertices by type, side sites by index, so
                        // they point at the copies' own site objects.
                        ShapeEdge newEdge = new ShapeEdge();
                        newGraph.Edges.Add(newEdge, vertex1, vertex2);
                        newEdge.GraphEdge = newGraph.Edges[newEdge];
                        newEdge.IsTerminal = vertex1.IsTerminal && vertex2.IsTerminal;
                        newEdge.EdgeType = edge.Value.EdgeType;
                        if (newEdge.IsTerminal)
                        {
                            newEdge.Relation = edge.Value.Relation;
                            newEdge.ChildEdge = edge.Value;
                            if (edge.Value.Site1 != null)
                            {
                                switch (edge.Value.Site1.SiteType)
                                {
                                    case ShapeSiteType.Side:
                                        newEdge.Site1 = vertex1.Sites[edge.Value.Site1.Index];
                                        break;
                                    case ShapeSiteType.Top:
                                        newEdge.Site1 = vertex1.TopSite;
                                        break;
                                    case ShapeSiteType.Bottom:
                                        newEdge.Site1 = vertex1.BottomSite;
                                        break;
                                }
                            }
                            if (edge.Value.Site2 != null)
                            {
                                switch (edge.Value.Site2.SiteType)
                                {
                                    case ShapeSiteType.Side:
                                        newEdge.Site2 = vertex2.Sites[edge.Value.Site2.Index];
                                        break;
                                    case ShapeSiteType.Top:
                                        newEdge.Site2 = vertex2.TopSite;
                                        break;
                                    case ShapeSiteType.Bottom:
                                        newEdge.Site2 = vertex2.BottomSite;
                                        break;
                                }
                            }
                            edge.Value.ParentEdge = newEdge;
                        }
                        else
                        {
                            // An edge that touches a collapsed vertex collects its old edges as
                            // children. It keeps a site only on an end that is a terminal copy.
                            newEdge.ChildEdges.Add(edge.Value);
                            if (edge.Value.Site1 != null && vertex1.IsTerminal)
                            {
                                switch (edge.Value.Site1.SiteType)
                                {
                                    case ShapeSiteType.Side:
                                        newEdge.Site1 = vertex1.Sites[edge.Value.Site1.Index];
                                        break;
                                    case ShapeSiteType.Top:
                                        newEdge.Site1 = vertex1.TopSite;
                                        break;
                                    case ShapeSiteType.Bottom:
                                        newEdge.Site1 = vertex1.BottomSite;
                                        break;
                                }
                            }
                            if (edge.Value.Site2 != null && vertex2.IsTerminal)
                            {
                                switch (edge.Value.Site2.SiteType)
                                {
                                    case ShapeSiteType.Side:
                                        newEdge.Site2 = vertex2.Sites[edge.Value.Site2.Index];
                                        break;
                                    case ShapeSiteType.Top:
                                        newEdge.Site2 = vertex2.TopSite;
                                        break;
                                    case ShapeSiteType.Bottom:
                                        newEdge.Site2 = vertex2.BottomSite;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // Sites learn their edges only after all merging is done, so a site cleared during
            // merging is never registered.
            foreach (Graph<ShapeVertex, ShapeEdge>.GraphEdge edge in newGraph.Edges)
            {
                if (edge.Value.Site1 != null)
                {
                    edge.Value.Site1.Edges.Add(edge.Value);
                }
                if (edge.Value.Site2 != null)
                {
                    edge.Value.Site2.Edges.Add(edge.Value);
                }
            }
            // currentNodes is refilled in place, so the caller's list carries over into the next
            // call.
            currentNodes.Clear();
            currentNodes.AddRange(newNodes);
            return newGraph;
        }

        #endregion
    }
}
