/*
 * Builds a hierarchy of shape graphs by repeated random subdivision, one graph per level. Generate
 * starts from a single non-terminal root made by InitGraph and calls SplitGraph until it returns
 * null, storing every level in the ShapeTree. SplitGraph copies the previous level onto new vertex
 * and edge objects linked to their parents, then lets SplitVertex replace each non-terminal copy
 * by a Route, Loop or Tree of children. SplitVertex shares the copy's outside edges among those
 * children and keeps each vertex's EdgeOrder, EdgeContinual and site lists in step.
 * SetTerminalVertex then places a terminal child's edges on its sites and picks its shape. All of
 * them draw from one Random that InitGraph reseeds, and SplitGraph doubles TerminalRate before
 * every level, so InitGraph must run first.
 */
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Holds mutable state, rand and TerminalRate, shared by every call; Generate resets both
    /// through InitGraph, so two runs on one instance must not interleave.
    /// </summary>
    public class GraphGenerator
    {
        /// <summary>
        /// Graphs[0] is the root level and each later entry is the split of the one before. Graph
        /// is the deepest level, and all of its vertices are terminal, because the loop ends
        /// exactly when SplitGraph finds no non-terminal vertex.
        /// </summary>
        public ShapeTree Generate()
        {
            // 结果
            ShapeTree ret = new ShapeTree();

            // InitGraph also reseeds rand and resets TerminalRate, so it has to come before any
            // SplitGraph call.
            ShapeGraph lastGraph = InitGraph();
            ret.Graphs.Add(lastGraph);
            ShapeGraph subGraph;

            // A null result means the input graph had no non-terminal vertex; that input, already
            // stored, is the final level.
            while ((subGraph = SplitGraph(lastGraph)) != null)
            {
                lastGraph = subGraph;
                ret.Graphs.Add(lastGraph);
            }
            ret.Graph = ret.Graphs.Last();

            return ret;
        }
        
        /// <summary>
        /// The level-0 graph is one non-terminal vertex with ID 0 and no edges, so the first split
        /// has no outside edges to redistribute.
        /// </summary>
        public ShapeGraph InitGraph()
        {
            // A seed is drawn, written to the Windows clipboard as text and used for a new Random,
            // so every later draw in the run follows from that one number. Clipboard.SetText needs
            // an STA thread.
            int seed = rand.Next();
            Clipboard.SetText(seed.ToString());
            rand = new Random(seed);
            
            ShapeGraph result = new ShapeGraph();

            ShapeVertex vertex = new ShapeVertex()
            {
                ID = 0,
                IsTerminal = false,
            };
            
            result.Vertices.Add(vertex);
            // GraphVertex links a shape vertex back to its node in the graph, and neighbours and
            // incident edges are reached through it, so it is set right after every Add.
            vertex.GraphVertex = result.Vertices[vertex];

            // Reset because SplitGraph doubles it before each level: the first split uses 2, the
            // second 4, and so on.
            TerminalRate = 1;
            
            return result;
        }

        /// <summary>
        /// A child made in SplitVertex is terminal when rand.Next(TerminalRate) is not 0, a chance
        /// of 1 − 1/TerminalRate: 1/2 at the first split, 3/4 at the second, 7/8 at the third.
        /// </summary>
        private int TerminalRate = 1;

        /// <summary>
        /// Works in passes: copy every vertex, copy every edge onto the copies, rebuild each copy's
        /// EdgeOrder and site edge lists, then split the non-terminal copies inside the new graph.
        /// It returns null before copying edges when no vertex is non-terminal.
        /// </summary>
        public ShapeGraph SplitGraph(ShapeGraph graph)
        {
            TerminalRate *= 2;
            ShapeGraph result = new ShapeGraph();

            List<ShapeGraph.GraphVertex> unterminalVertices = new List<ShapeGraph.GraphVertex>();

            ShapeVertex sv;
            // Each copy keeps the original's ID, and later passes find copies by that ID. IDs stay
            // dense, 0 to Count−1, because SplitVertex gives its first child the split vertex's ID
            // and numbers the others from nextID.
            foreach (ShapeGraph.GraphVertex sgv in graph.Vertices)
            {
                sv = new ShapeVertex()
                {
                    ID = sgv.Value.ID,
                    IsTerminal = sgv.Value.IsTerminal,
                    ParentVertex = sgv.Value,
                    Position = sgv.Value.Position,
                    Rotation = sgv.Value.Rotation,
                };
                // A terminal original maps one-to-one to its copy through ChildVertex, shares the
                // same Shape object, and passes its sites' HasSpaces entries to the copy's sites
                // index by index.
                if (sv.IsTerminal)
                {
                    sgv.Value.ChildVertex = sv;
                    sv.Shape = sgv.Value.Shape;
                    // For an original with three sites, Sites.Remove(3) is applied to the copy
                    // first; the loop then runs over the original's site count, so the copy must
                    // have at least that many sites.
                    if (sgv.Value.Sites.Count == 3) { sv.Sites.Remove(3); }
                    for (int i = 0; i < sgv.Value.Sites.Count; i++)
                    {
                        sv.Sites[i].HasSpaces.AddRange(sgv.Value.Sites[i].HasSpaces);
                    }
                }
                else
                {
                    // A non-terminal original records the copy in ChildVertices; SplitVertex later
                    // clears that list and fills it with the copy's children.
                    sgv.Value.ChildVertices.Add(sv);
                }
                // EdgeContinual is copied now, but EdgeOrder waits for the third pass because it
                // must point at the new edge objects. Entry k describes the gap between
                // EdgeOrder[k] and EdgeOrder[k+1], with the last entry wrapping to the first, so
                // the two lists keep equal length.
                sv.EdgeContinual.AddRange(sgv.Value.EdgeContinual);
                result.Vertices.Add(sv);
                sv.GraphVertex = result.Vertices[sv];
                // Only copies of non-terminal vertices are queued for splitting; terminal copies
                // pass through unchanged.
                if (!sv.IsTerminal)
                {
                    unterminalVertices.Add(sv.GraphVertex);
                }
            }
            // 没有不终止节点就不再细分
            if (unterminalVertices.Count == 0) { return null; }

            // 根据原有边生成新边
            ShapeEdge edge;
            ShapeVertex v1,v2, subVertex;
            // Each old edge gets one copy, linked as ChildEdge when terminal or added to
            // ChildEdges otherwise. SplitVertex later takes copies that touch a split vertex out
            // of ChildEdges and adds their replacements there.
            foreach (ShapeGraph.GraphEdge sge in graph.Edges)
            {
                edge = new ShapeEdge()
                {
                    EdgeType = sge.Value.EdgeType,
                    IsTerminal = sge.Value.IsTerminal,
                    ParentEdge = sge.Value,
                };
                if (edge.IsTerminal) { sge.Value.ChildEdge = edge; }
                else { sge.Value.ChildEdges.Add(edge); }
                // The endpoints are the copies made above: ChildVertex for a terminal original,
                // and for a non-terminal one ChildVertices[0], taken as the copy added in the
                // first pass.
                v1 = sge.Vertex1.Value.IsTerminal ? sge.Vertex1.Value.ChildVertex
                    : sge.Vertex1.Value.ChildVertices[0];
                v2 = sge.Vertex2.Value.IsTerminal ? sge.Vertex2.Value.ChildVertex
                    : sge.Vertex2.Value.ChildVertices[0];
                // Sites are matched by kind: Top and Bottom go to the copy's own Top and Bottom,
                // and any other kind goes to the copy's site with the same Index. An end with no
                // site keeps none.
                if (sge.Value.Site1 != null)
                {
                    switch (sge.Value.Site1.SiteType)
                    {
                        case ShapeSiteType.Top: edge.Site1 = v1.TopSite; break;
                        case ShapeSiteType.Bottom: edge.Site1 = v1.BottomSite; break;
                        default: edge.Site1 = v1.Sites[sge.Value.Site1.Index]; break;
                    }
                }
                if (sge.Value.Site2 != null)
                {
                    switch (sge.Value.Site2.SiteType)
                    {
                        case ShapeSiteType.Top: edge.Site2 = v2.TopSite; break;
                        case ShapeSiteType.Bottom: edge.Site2 = v2.BottomSite; break;
                        default: edge.Site2 = v2.Sites[sge.Value.Site2.Index]; break;
                    }
                }
                result.Edges.Add(edge, v1, v2);
                edge.GraphEdge = result.Edges[edge];
            }

            // Each original's copy is found by ID and its EdgeOrder rebuilt in the original order:
            // for every old edge, the neighbour's copy is found by ID and the edge towards it is
            // taken from IncidentEdges. Looking edges up by neighbour requires at most one edge
            // between any two vertices.
            foreach (ShapeGraph.GraphVertex sgv in graph.Vertices)
            {
                subVertex = result.Vertices.First(v => v.Value.ID == sgv.Value.ID).Value;
                // 根据原有顶点的单位组成结果顶点的单位
                foreach (ShapeEdge ed in sgv.Value.EdgeOrder)
                {
                    subVertex.EdgeOrder.Add(subVertex.GraphVertex.IncidentEdges[
                        result.Vertices.First(v => v.Value.ID == ed.GraphEdge.GetOtherVertex(sgv).Value.ID)].Value);
                }
                // 根据原有顶点的接口里边的单位组成结果顶点接口里边的单位的集合
                if (sgv.Value.Sites != null)
                {
                    // Site edge lists are rebuilt the same way, index for index, so each copied
                    // site lists its new edges in the original order.
                    for (int i = 0; i < sgv.Value.Sites.Count; i++)
                    {
                        foreach (ShapeEdge ed in sgv.Value.Sites[i].Edges)
                        {
                            subVertex.Sites[i].Edges.Add(subVertex.GraphVertex.IncidentEdges[
                                result.Vertices.First(v => v.Value.ID == ed.GraphEdge.GetOtherVertex(sgv).Value.ID)].Value);
                        }
                    }
                }
            }

            // Because IDs are dense, the vertex count is one past the highest ID. SplitVertex
            // advances it through ref for every extra child.
            int nextID = result.Vertices.Count;

            int subNum;
            // Vertices are split one at a time in random order. The order matters because each
            // split rewires the EdgeOrder, EdgeContinual and site lists of its neighbours, which
            // may be copies still waiting their turn.
            while (unterminalVertices.Count > 0)
            {
                subNum = rand.Next(unterminalVertices.Count);
                ShapeGraph.GraphVertex vertex = unterminalVertices[subNum];
                SplitVertex(vertex, ref nextID);
                unterminalVertices.RemoveAt(subNum);
            }

            result.ParentGraph = graph;

            return result;
        }

        /// <summary>
        /// Shared by every method here; InitGraph replaces it with a generator built from a fresh
        /// seed.
        /// </summary>
        Random rand = new Random();

        /// <summary>
        /// 将不终止节点细分
        /// </summary>
        /// <param name="sgv"></param>
        public void SplitVertex(ShapeGraph.GraphVertex sgv, ref int nextID)
        {
            // Picks one of the enum values 1 to 3 and records it on the vertex and on its parent
            // in the previous level. With max 5 the child count follows from it: Route draws 2 to
            // 4 children (rand.Next(3)+2), Loop 3 or 4 (rand.Next(2)+3), and Tree always 4
            // (rand.Next(1)+4).
            sgv.Value.SubGraphType = (ShapeSubGraphType)(rand.Next(3) + 1);
            sgv.Value.ParentVertex.SubGraphType = sgv.Value.SubGraphType;
            int num = 0;
            const int max = 5;
            switch (sgv.Value.SubGraphType)
            {
                case ShapeSubGraphType.Route:
                    num = rand.Next(max - 2) + 2; break;
                case ShapeSubGraphType.Loop:
                    num = rand.Next(max - 3) + 3; break;
                case ShapeSubGraphType.Tree:
                    num = rand.Next(max - 4) + 4; break;
            }

            // The copy that SplitGraph put here is replaced by the children made below.
            if (sgv.Value.ParentVertex != null) { sgv.Value.ParentVertex.ChildVertices.Clear(); }

            List<ShapeGraph.GraphVertex> temp = new List<ShapeGraph.GraphVertex>();

            // Children start at the split vertex's position and rotation. Child 0 reuses its ID
            // and the rest take nextID, so with nextID 5 and three children the IDs are the old
            // one, 5 and 6, and nextID ends at 7.
            for (int i = 0; i < num; i++)
            {
                ShapeVertex vertex = new ShapeVertex
                {
                    IsTerminal = rand.Next(TerminalRate) != 0,
                    ParentVertex = sgv.Value.ParentVertex,
                    Position = sgv.Value.Position,
                    Rotation = sgv.Value.Rotation,
                };
                if (i == 0) { vertex.ID = sgv.Value.ID; }
                else { vertex.ID = nextID++; }
                // Half of the terminal children get Sites.Remove(3). SetTerminalVertex later picks
                // a triangle when a vertex has exactly three sites and a four-sided shape
                // otherwise.
                if (vertex.IsTerminal && rand.Next(2) == 0) { vertex.Sites.Remove(3); }
                
                sgv.Value.ParentVertex.ChildVertices.Add(vertex);
                vertex.ParentVertex = sgv.Value.ParentVertex;
                // Children join the split vertex's own graph. The split vertex stays in that graph
                // until the end of this method, so its edges can still be read while they are
                // rewired.
                sgv.Graph.Vertices.Add(vertex);
                vertex.GraphVertex = sgv.Graph.Vertices[vertex];
                temp.Add(vertex.GraphVertex);
            }

            //随机生成顶点之间的连接边
            List<ShapeEdge> orgEdges = new List<ShapeEdge>();
            switch (sgv.Value.SubGraphType)
            {
                #region case
                // Route is a chain where edge i joins children i and i+1 and is stored as
                // orgEdges[i]. Every child gets one False entry per edge, so end children hold one
                // edge and one entry, and inner children hold two of each.
                case ShapeSubGraphType.Route:
                    {
                        for (int i = 0; i < num - 1; i++)
                        {
                            ShapeEdge edge = CreateEdge(temp[i], temp[i + 1]);
                            temp[i].Value.EdgeOrder.Add(edge);
                            temp[i + 1].Value.EdgeOrder.Add(edge);
                            orgEdges.Add(edge);
                        }
                        temp.First().Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                        temp.Last().Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                        for (int i = 1; i < num - 1; i++)
                        {
                            temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                            temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                        }
                        break;
                    }
                // Loop is a ring where edge i joins child i to child (i+1) mod num. Child 0 ends
                // with EdgeOrder [edge to 1, edge from num−1] and EdgeContinual [True, False];
                // every other child i gets [edge from i−1, edge to i+1] and [False, True].
                case ShapeSubGraphType.Loop:
                    {
                        for (int i = 0; i < num; i++)
                        {
                            ShapeEdge edge = CreateEdge(temp[i], temp[(i + 1) % num]);
                            temp[i].Value.EdgeOrder.Add(edge);
                            temp[(i + 1) % num].Value.EdgeOrder.Add(edge);
                            orgEdges.Add(edge);

                            if (i > 0)
                            {
                                temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                                temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.True);
                            }
                            else
                            {
                                temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.True);
                                temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                            }
                        }
                        break;
                    }
                // Tree is a star with temp[0] at the centre joined to every other child; with num
                // 4 the centre holds three edges, each leaf holds one, and all gaps start False.
                case ShapeSubGraphType.Tree:
                    {
                        for (int i = 1; i < num; i++)
                        {
                            ShapeEdge edge = CreateEdge(temp[0], temp[i]);
                            temp[0].Value.EdgeOrder.Add(edge);
                            temp[i].Value.EdgeOrder.Add(edge);
                            orgEdges.Add(edge);

                            temp[i].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                            temp[0].Value.EdgeContinual.Add(ShapeVertex.ContinualEnum.False);
                        }
                        break;
                    }
                    #endregion
            }

            #region 根据控制参数将相邻边邻接的单位合并

            // maxCol is the number of slots the outside edges are spread over. Route and Tree go
            // out and back, giving 2·num−2 slots, and Loop goes round once, giving num. With a
            // Route of 3, slots 0,1,2,3 map to children 0,1,2,1. With a Tree of 4, even slots map
            // to the centre and odd slot s maps to child s/2+1, giving 0,1,0,2,0,3.
            int maxCol = 0;
            switch (sgv.Value.SubGraphType)
            {
                case ShapeSubGraphType.Route: maxCol = num * 2 - 2; break;
                case ShapeSubGraphType.Tree: maxCol = num * 2 - 2; break;
                case ShapeSubGraphType.Loop: maxCol = num; break;
            }

            // Each outside edge gets two slot values, a start and an end, drawn from 0 to maxCol−1
            // and sorted, so consecutive outside edges get ranges in increasing order. With no
            // outside edges, as for the root, the list is empty and all the remapping below does
            // nothing.
            List<int> edgeRange = new List<int>();
            for (int i = 0; i < sgv.Value.EdgeOrder.Count * 2; i++)
            {
                edgeRange.Add(rand.Next(maxCol));
            }
            edgeRange.Sort();

            // The list is rotated left by a random count, and the wrapped entries are raised by
            // maxCol, so the ranges begin at a random slot but stay non-decreasing. With maxCol 4,
            // [0,1,2,3] and loopCount 1 give [1,2,3,0] and then [1,2,3,4]; slot 4 reads as 0
            // through the modulo below.
            int loopCount = rand.Next(sgv.Value.EdgeOrder.Count * 2);
            for (int i = 0; i < loopCount; i++)
            {
                edgeRange.Add(edgeRange[0]);
                edgeRange.RemoveAt(0);
            }
            for (int i = edgeRange.Count - loopCount; i < edgeRange.Count; i++)
            {
                edgeRange[i] = edgeRange[i] + maxCol;
            }

            List<ShapeEdge> subEdges0 = new List<ShapeEdge>();
            List<ShapeEdge> subEdges1 = new List<ShapeEdge>();

            ShapeEdge firstEdge = null;
            // Each outside edge is replaced by one new edge per slot in its range, each running
            // from the neighbour to the child at that slot. subEdges0[i] keeps the first
            // replacement of outside edge i and subEdges1[i] the last; firstEdge is the first one
            // made for edge 0.
            for (int i = 0; i < sgv.Value.EdgeOrder.Count; i++)
            {
                ShapeEdge orgEdge = sgv.Value.EdgeOrder[i];
                // The old edge leaves its parent edge's ChildEdges here, and its replacements are
                // added under the same parent edge.
                orgEdge.ParentEdge.ChildEdges.Remove(orgEdge);
                // A False gap before this edge, taken from EdgeContinual[i−1] or, for edge 0, the
                // wrapping last entry, makes its range start where the previous range ended, so
                // both outside edges meet at the same child. For edge 0 the start becomes the last
                // value and every later entry is raised by maxCol to keep order: [1,2,3,4] with
                // maxCol 4 becomes [4,6,7,8].
                if ((i > 0 && sgv.Value.EdgeContinual[i - 1] == ShapeVertex.ContinualEnum.False) || (i == 0 && sgv.Value.EdgeContinual.Last() == ShapeVertex.ContinualEnum.False))
                {
                    if (i > 0)
                    {
                        edgeRange[i * 2] = edgeRange[i * 2 - 1];
                    }
                    else
                    {
                        edgeRange[0] = edgeRange.Last();
                        for (int j = 1; j < edgeRange.Count; j++)
                        {
                            edgeRange[j] = edgeRange[j] + maxCol;
                        }
                    }
                }
                // otherVertex is the neighbour across the old edge, and site is the neighbour's
                // site holding it. The old edge's position in that site and in the neighbour's
                // EdgeOrder is kept so the replacements can take its place.
                ShapeVertex otherVertex = orgEdge.GraphEdge.GetOtherVertex(sgv).Value;
                ShapeSite site = orgEdge.GraphEdge.Vertex1 == orgEdge.GraphEdge.GetOtherVertex(sgv) ? orgEdge.Site1 : orgEdge.Site2;
                int siteIndex = -1;
                if (site != null)
                {
                    siteIndex = site.Edges.IndexOf(orgEdge);
                    site.Edges.Remove(orgEdge);
                }
                // Replacements are inserted at otherIndex+1, and at siteIndex in the site, so
                // repeated inserts leave them in reverse order of creation. The old edge is
                // removed from EdgeOrder only after the loop.
                int otherIndex = otherVertex.EdgeOrder.IndexOf(orgEdge);
                List<int> subNums = new List<int>();
                switch (sgv.Value.SubGraphType)
                {
                    #region ShapeSubGraphType.Route
                    case ShapeSubGraphType.Route:
                        // Slots from start to end are walked as j mod maxCol. Reaching a child
                        // already joined to this outside edge stops the walk and cuts the stored
                        // end back to j−1, so each outside edge reaches a child at most once and
                        // later code sees only the range actually used.
                        for (int j = edgeRange[i * 2]; j <= edgeRange[i * 2 + 1]; j++)
                        {
                            int subNum = j % maxCol;
                            // Slots below num−1 are the outward leg, where slot s is child s.
                            // Inside that child the new edge goes just before orgEdges[s], the
                            // chain edge to child s+1, and the gaps on both sides of it become
                            // True.
                            if (subNum < num - 1)
                            {
                                if (subNums.Contains(subNum)) { edgeRange[i * 2 + 1] = j - 1; break; }
                                subNums.Add(subNum);
                                ShapeEdge newEdge = CreateEdge(otherVertex.GraphVertex, temp[subNum]);
                                if (j == edgeRange[i * 2])
                                {
                                    if (i == 0) { firstEdge = newEdge; }
                                    subEdges0.Add(newEdge);
                                    subEdges1.Add(newEdge);
                                }
                                else
                                {
                                    subEdges1[subEdges1.Count - 1] = newEdge;
                                }
                                orgEdge.ParentEdge.ChildEdges.Add(newEdge);
                                newEdge.ParentEdge = orgEdge.ParentEdge;
                                if (otherIndex >= 0) { otherVertex.EdgeOrder.Insert(otherIndex + 1, newEdge); }
                                if (site != null)
                                {
                                    newEdge.Site1 = site;
                                    site.Edges.Insert(siteIndex, newEdge);
                                    if (j > edgeRange[i * 2])
                                    {
                                        // Every replacement after the first adds a false HasSpaces
                                        // entry beside its place in the neighbour's site.
                                        site.HasSpaces.Insert(siteIndex + 1, false);
                                    }
                                }
                                int num1 = temp[subNum].Value.EdgeOrder.IndexOf(orgEdges[subNum]);
                                // On the last slot of the last outside edge, a child that already
                                // holds firstEdge gets the new edge just before firstEdge instead,
                                // closing the round of outside edges on that child.
                                if (i == sgv.Value.EdgeOrder.Count - 1 && j == edgeRange[i * 2 + 1] && firstEdge != null && temp[subNum].Value.EdgeOrder.Contains(firstEdge))
                                {
                                    num1 = temp[subNum].Value.EdgeOrder.IndexOf(firstEdge);
                                }
                                temp[subNum].Value.EdgeOrder.Insert(num1, newEdge);
                                // num1−1 is the gap before the new edge, wrapping to the last
                                // entry when the edge goes first. The inserted True is the gap
                                // after it, which keeps one EdgeContinual entry per EdgeOrder
                                // edge.
                                if (num1 > 0)
                                {
                                    temp[subNum].Value.EdgeContinual[num1 - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                else
                                {
                                    temp[subNum].Value.EdgeContinual[temp[subNum].Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                temp[subNum].Value.EdgeContinual.Insert(num1, ShapeVertex.ContinualEnum.True);
                            }
                            else
                            {
                                // Slots num−1 and up are the return leg, where slot s is child
                                // 2·num−2−s; with num 3, slot 2 is child 2 and slot 3 is child 1.
                                // The new edge is appended after the child's existing edges unless
                                // the wrap rule below applies.
                                int num2 = num * 2 - 2 - subNum;
                                if (subNums.Contains(num2)) { edgeRange[i * 2 + 1] = j - 1; break; }
                                subNums.Add(num2);
                                ShapeEdge _ses = CreateEdge(otherVertex.GraphVertex, temp[num2]);
                                if (j == edgeRange[i * 2])
                                {
                                    if (i == 0) { firstEdge = _ses; }
                                    subEdges0.Add(_ses);
                                    subEdges1.Add(_ses);
                                }
                                else
                                {
                                    subEdges1[subEdges1.Count - 1] = _ses;
                                }
                                orgEdge.ParentEdge.ChildEdges.Add(_ses);
                                _ses.ParentEdge = orgEdge.ParentEdge;
                                if (otherIndex >= 0) { otherVertex.EdgeOrder.Insert(otherIndex + 1, _ses); }
                                if (site != null)
                                {
                                    _ses.Site1 = site;
                                    site.Edges.Insert(siteIndex, _ses);
                                    if (j > edgeRange[i * 2])
                                    {
                                        site.HasSpaces.Insert(siteIndex + 1, false);
                                    }
                                }
                                int num3 = temp[num2].Value.EdgeOrder.Count;
                                if (i == sgv.Value.EdgeOrder.Count - 1 && j == edgeRange[i * 2 + 1] && firstEdge != null && temp[num2].Value.EdgeOrder.Contains(firstEdge))
                                {
                                    num3 = temp[num2].Value.EdgeOrder.IndexOf(firstEdge);
                                }
                                temp[num2].Value.EdgeOrder.Insert(num3, _ses);
                                if (num3 > 0)
                                {
                                    temp[num2].Value.EdgeContinual[num3 - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                else
                                {
                                    temp[num2].Value.EdgeContinual[temp[num2].Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                temp[num2].Value.EdgeContinual.Insert(num3, ShapeVertex.ContinualEnum.True);
                            }
                        }
                        break;
                    #endregion

                    #region case ShapeSubGraphType.Loop:
                    // In a Loop, slot s is child s directly, and the new edge goes before
                    // orgEdges[s], the ring edge from child s to s+1; the rest matches Route.
                    case ShapeSubGraphType.Loop:
                        for (int j = edgeRange[i * 2]; j <= edgeRange[i * 2 + 1]; j++)
                        {
                            int subNum = j % maxCol;
                            if (subNums.Contains(subNum)) { edgeRange[i * 2 + 1] = j - 1; break; }
                            subNums.Add(subNum);
                            ShapeEdge newEdge = CreateEdge(otherVertex.GraphVertex, temp[subNum]);
                            if (j == edgeRange[i * 2])
                            {
                                if (i == 0) { firstEdge = newEdge; }
                                subEdges0.Add(newEdge);
                                subEdges1.Add(newEdge);
                            }
                            else
                            {
                                subEdges1[subEdges1.Count - 1] = newEdge;
                            }
                            orgEdge.ParentEdge.ChildEdges.Add(newEdge);
                            newEdge.ParentEdge = orgEdge.ParentEdge;
                            if (otherIndex >= 0) { otherVertex.EdgeOrder.Insert(otherIndex + 1, newEdge); }
                            if (site != null)
                            {
                                newEdge.Site1 = site;
                                site.Edges.Insert(siteIndex, newEdge);
                                if (j > edgeRange[i * 2])
                                {
                                    site.HasSpaces.Insert(siteIndex + 1, false);
                                }
                            }
                            if (subNum < num)
                            {
                                int num1 = temp[subNum].Value.EdgeOrder.IndexOf(orgEdges[subNum]);
                                if (i == sgv.Value.EdgeOrder.Count - 1 && j == edgeRange[i * 2 + 1] && firstEdge != null && temp[subNum].Value.EdgeOrder.Contains(firstEdge))
                                {
                                    num1 = temp[subNum].Value.EdgeOrder.IndexOf(firstEdge);
                                }
                                temp[subNum].Value.EdgeOrder.Insert(num1, newEdge);
                                if (num1 > 0)
                                {
                                    temp[subNum].Value.EdgeContinual[num1 - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                else
                                {
                                    temp[subNum].Value.EdgeContinual[temp[subNum].Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                temp[subNum].Value.EdgeContinual.Insert(num1, ShapeVertex.ContinualEnum.True);
                            }
                        }
                        break;
                    #endregion

                    #region case ShapeSubGraphType.Tree:
                    // In a Tree, even slot s is the centre, where the new edge goes before
                    // orgEdges[s/2], so slot 2 falls between the centre's edges to children 1 and
                    // 2. Odd slot s is leaf s/2+1, where the new edge is appended.
                    case ShapeSubGraphType.Tree:
                        for (int j = edgeRange[i * 2]; j <= edgeRange[i * 2 + 1]; j++)
                        {
                            int subNum = j % maxCol;
                            if ((subNum & 1) == 0)
                            {
                                // The centre counts as child 0 in subNums, so one outside edge
                                // meets the centre at most once, even across several even slots.
                                if (subNums.Contains(0)) { edgeRange[i * 2 + 1] = j - 1; break; }
                                subNums.Add(0);
                                ShapeEdge newEdge = CreateEdge(otherVertex.GraphVertex, temp[0]);
                                if (j == edgeRange[i * 2])
                                {
                                    if (i == 0) { firstEdge = newEdge; }
                                    subEdges0.Add(newEdge);
                                    subEdges1.Add(newEdge);
                                }
                                else
                                {
                                    subEdges1[subEdges1.Count - 1] = newEdge;
                                }
                                orgEdge.ParentEdge.ChildEdges.Add(newEdge);
                                newEdge.ParentEdge = orgEdge.ParentEdge;
                                if (otherIndex >= 0) { otherVertex.EdgeOrder.Insert(otherIndex + 1, newEdge); }
                                if (site != null)
                                {
                                    newEdge.Site1 = site;
                                    site.Edges.Insert(siteIndex, newEdge);
                                    if (j > edgeRange[i * 2])
                                    {
                                        site.HasSpaces.Insert(siteIndex + 1, false);
                                    }
                                }
                                int num1 = temp[0].Value.EdgeOrder.IndexOf(orgEdges[subNum >> 1]);
                                if (i == sgv.Value.EdgeOrder.Count - 1 && j == edgeRange[i * 2 + 1] && firstEdge != null && temp[0].Value.EdgeOrder.Contains(firstEdge))
                                {
                                    num1 = temp[0].Value.EdgeOrder.IndexOf(firstEdge);
                                }
                                temp[0].Value.EdgeOrder.Insert(num1, newEdge);
                                if (num1 > 0)
                                {
                                    temp[0].Value.EdgeContinual[num1 - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                else
                                {
                                    temp[0].Value.EdgeContinual[temp[0].Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                temp[0].Value.EdgeContinual.Insert(num1, ShapeVertex.ContinualEnum.True);
                            }
                            else
                            {
                                int num2 = (subNum >> 1) + 1;
                                if (subNums.Contains(num2)) { edgeRange[i * 2 + 1] = j - 1; break; }
                                subNums.Add(num2);
                                ShapeEdge _ses = CreateEdge(otherVertex.GraphVertex, temp[num2]);
                                if (j == edgeRange[i * 2])
                                {
                                    if (i == 0) { firstEdge = _ses; }
                                    subEdges0.Add(_ses);
                                    subEdges1.Add(_ses);
                                }
                                else
                                {
                                    subEdges1[subEdges1.Count - 1] = _ses;
                                }
                                orgEdge.ParentEdge.ChildEdges.Add(_ses);
                                _ses.ParentEdge = orgEdge.ParentEdge;
                                if (otherIndex >= 0) { otherVertex.EdgeOrder.Insert(otherIndex + 1, _ses); }
                                if (site != null)
                                {
                                    _ses.Site1 = site;
                                    site.Edges.Insert(siteIndex, _ses);
                                    if (j > edgeRange[i * 2])
                                    {
                                        site.HasSpaces.Insert(siteIndex + 1, false);
                                    }
                                }
                                int num3 = temp[num2].Value.EdgeOrder.Count;
                                if (i == sgv.Value.EdgeOrder.Count - 1 && j == edgeRange[i * 2 + 1] && firstEdge != null && temp[num2].Value.EdgeOrder.Contains(firstEdge))
                                {
                                    num3 = temp[num2].Value.EdgeOrder.IndexOf(firstEdge);
                                }
                                temp[num2].Value.EdgeOrder.Insert(num3, _ses);
                                if (num3 > 0)
                                {
                                    temp[num2].Value.EdgeContinual[num3 - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                else
                                {
                                    temp[num2].Value.EdgeContinual[temp[num2].Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.True;
                                }
                                temp[num2].Value.EdgeContinual.Insert(num3, ShapeVertex.ContinualEnum.True);
                            }
                        }
                        break;
                    #endregion
                }
                // The old edge leaves the neighbour's EdgeOrder only now, after its replacements
                // were inserted behind it, so they take over its position.
                otherVertex.EdgeOrder.Remove(orgEdge);
            }

            #region 根据边之间的情况调整连续性
            // For each pair of consecutive outside edges i and i+1, the last replacement of i and
            // the first of i+1 are compared on the child side, Vertex2. The child is Vertex2
            // because CreateEdge was called with the neighbour first.
            for (int i = 0; i < sgv.Value.EdgeOrder.Count; i++)
            {
                ShapeEdge orgEdge1 = sgv.Value.EdgeOrder[i];
                ShapeEdge orgEdge2 = sgv.Value.EdgeOrder[(i + 1) % sgv.Value.EdgeOrder.Count];
                ShapeEdge subEdge1 = subEdges1[i];
                ShapeEdge subEdge2 = subEdges0[(i + 1) % sgv.Value.EdgeOrder.Count];
                bool joined = false;
                // When both reach the same child and sit next to each other in its EdgeOrder,
                // including the wrap from last to first, the gap between them copies the split
                // vertex's gap i. Otherwise the gap after the first and the gap before the second
                // become Either.
                if (orgEdge1 != orgEdge2 && subEdge1.GraphEdge.Vertex2 == subEdge2.GraphEdge.Vertex2)
                {
                    if (subEdge1.GraphEdge.Vertex2.Value.EdgeOrder.IndexOf(subEdge1) + 1 == subEdge2.GraphEdge.Vertex2.Value.EdgeOrder.IndexOf(subEdge2) ||
                        subEdge1.GraphEdge.Vertex2.Value.EdgeOrder.Last() == subEdge1 && subEdge2.GraphEdge.Vertex2.Value.EdgeOrder.First() == subEdge2)
                    {
                        int subIndex1 = subEdge1.GraphEdge.Vertex2.Value.EdgeOrder.IndexOf(subEdge1);
                        subEdge1.GraphEdge.Vertex2.Value.EdgeContinual[subIndex1] = sgv.Value.EdgeContinual[i];
                        joined = true;
                    }
                }
                if (!joined)
                {
                    int subIndex2 = subEdge1.GraphEdge.Vertex2.Value.EdgeOrder.IndexOf(subEdge1);
                    subEdge1.GraphEdge.Vertex2.Value.EdgeContinual[subIndex2] = ShapeVertex.ContinualEnum.Either;
                    int subIndex3 = subEdge2.GraphEdge.Vertex2.Value.EdgeOrder.IndexOf(subEdge2);
                    if(subIndex3 > 0)
                    {
                        subEdge2.GraphEdge.Vertex2.Value.EdgeContinual[subIndex3 - 1] = ShapeVertex.ContinualEnum.Either;
                    }
                    else
                    {
                        subEdge2.GraphEdge.Vertex2.Value.EdgeContinual[subEdge2.GraphEdge.Vertex2.Value.EdgeContinual.Count - 1] = ShapeVertex.ContinualEnum.Either;
                    }
                }

                // On the neighbour side, Vertex1, the replacements of edge i run from subEdges1[i]
                // to subEdges0[i] because of the reversed inserts. Their index difference is the
                // number of replacements minus one, and that many True gaps are inserted; for
                // example, three replacements give a difference of 2 and two new gaps.
                int index = subEdge1.GraphEdge.Vertex1.Value.EdgeOrder.IndexOf(subEdge1);
                int countDiff = subEdges0[i].GraphEdge.Vertex1.Value.EdgeOrder.IndexOf(subEdges0[i]) - index;
                for (int j = 0; j < countDiff; j++)
                {
                    subEdge1.GraphEdge.Vertex1.Value.EdgeContinual.Insert(index, ShapeVertex.ContinualEnum.True);
                }
                // The old outside edge leaves the graph only after this pair has been handled.
                sgv.Graph.Edges.Remove(sgv.Value.EdgeOrder[i]);
            }
            #endregion
            // The list collects the children whose IsTerminal is true. Each one gets its sites and
            // shape from SetTerminalVertex in random order, after all edges are rewired.
            List<ShapeGraph.GraphVertex> unterminalVertices = new List<ShapeGraph.GraphVertex>();
            foreach (ShapeGraph.GraphVertex subVertex in temp)
            {
                if (subVertex.Value.IsTerminal) { unterminalVertices.Add(subVertex); }
            }
            while (unterminalVertices.Count > 0)
            {
                ShapeGraph.GraphVertex terminalVertex = unterminalVertices[rand.Next(unterminalVertices.Count)];
                SetTerminalVertex(terminalVertex);
                unterminalVertices.Remove(terminalVertex);
            }
            // The split vertex leaves the graph last, and its children, one of them carrying its
            // ID, take its place.
            sgv.Graph.Vertices.Remove(sgv.Value);
            #endregion
        }

        /// <summary>
        /// Places a terminal vertex's edges on its sites, fills HasSpaces, picks a shape and checks
        /// the angles, with up to ten random attempts. Each failed attempt clears every site's
        /// Edges and HasSpaces and the vertex's Side sites on its edges before the next try.
        /// </summary>
        private void SetTerminalVertex(ShapeGraph.GraphVertex sgv)
        {
            int loopNum = 0;
            // One random rotation, kept for all attempts.
            int lastSite = rand.Next(sgv.Value.Sites.Count);
            do
            {
                // Each edge draws a site. Sorting and then adding lastSite modulo the site count
                // keeps the draws in cyclic order around the vertex; with four sites, draws 3,0,2
                // sort to 0,2,3 and become 2,0,1 with lastSite 2.
                List<int> sites = new List<int>();
                for (int i = 0; i < sgv.Value.EdgeOrder.Count; i++)
                {
                    sites.Add(rand.Next(sgv.Value.Sites.Count));
                }
                sites.Sort();
                for (int i = 0; i < sites.Count; i++)
                {
                    sites[i] = sites[i] + lastSite;
                    sites[i] = sites[i] % sgv.Value.Sites.Count;
                }
                // Each site starts with one trailing true, and each placed edge inserts its own
                // entry before it, so a site ends with one more HasSpaces entry than Edges.
                foreach (ShapeSite site in sgv.Value.Sites)
                {
                    site.HasSpaces.Add(true);
                }

                bool success = true;
                // A set spaces[i] places edge i in front of EdgeOrder[0] on its site instead of at
                // the end.
                bool[] spaces = new bool[sites.Count];

                #region CalculateSapce
                // When the first and last edge share a site and the last gap is False, the
                // trailing run of edges joined by False gaps is marked, and a random stretch
                // before it may be marked too.
                if (sites.Last() == sites.First())
                {
                    bool hasTwo = false;
                    for (int j = 0; j < sites.Count; j++)
                    {
                        if (sites[j] != sites[0])
                        {
                            hasTwo = true;
                            break;
                        }
                    }
                    if (hasTwo)
                    {
                        for (int j = sites.Count - 1; j >= 0; j--)
                        {
                            if (sites[j] != sites[0]) { break; }
                            spaces[j] = true;
                        }
                    }
                    else if (sgv.Value.EdgeContinual.Last() == ShapeVertex.ContinualEnum.False)
                    {
                        int end = sites.Count - 1;
                        do
                        {
                            spaces[end] = true;
                            end--;
                        } while (end >= 0 && sgv.Value.EdgeContinual[end] == ShapeVertex.ContinualEnum.False);
                        // spaces[0] has to stay false: marked edges are inserted in front of
                        // EdgeOrder[0], so edge 0 must already be placed normally, and a run
                        // reaching it fails the attempt.
                        if (spaces[0]) { success = false; }
                        int end1 = end + 1;
                        end = 0;
                        // end becomes one past the first True gap from the front, and when that is
                        // at most end1, edges from a random start up to end1−1 are marked. With
                        // gaps F,T,F,F,F the back run marks edges 4, 3 and 2 and gives end1 2; end
                        // is 2, so nothing more is marked.
                        for (; end < sites.Count && sgv.Value.EdgeContinual[end] == ShapeVertex.ContinualEnum.False; end++) { }
                        end++;
                        if (end <= end1)
                        {
                            end = rand.Next(end1 + 1 - end) + end;
                            for (int i = end; i < end1; i++)
                            {
                                spaces[i] = true;
                            }
                        }
                    }
                }
                #endregion
                // Tryout
                // CreateConnection
                if (success)
                {
                    // Edges are placed in EdgeOrder order, and cont is the gap before edge i, the
                    // wrapping last entry for edge 0. pos is the end of the site's Edges, which is
                    // just before its trailing HasSpaces entry, or the position of EdgeOrder[0]
                    // for a marked edge.
                    for (int i = 0; i < sgv.Value.EdgeOrder.Count; i++)
                    {
                        ShapeVertex.ContinualEnum cont = i == 0 ? sgv.Value.EdgeContinual.Last() : sgv.Value.EdgeContinual[i - 1];
                        int site = sites[i];
                        int pos = spaces[i] ? sgv.Value.Sites[site].Edges.IndexOf(sgv.Value.EdgeOrder[0]) : sgv.Value.Sites[site].HasSpaces.Count - 1;

                        int lastSiteInner = i == 0 ? sites.Last() : sites[i - 1];
                        // _diff is how many sites forward edge i lies from the previous edge,
                        // modulo the count; with 4 sites, previous on 3 and this on 1, it is 2.
                        int _diff = (sites[i] - lastSiteInner + sgv.Value.Sites.Count) % sgv.Value.Sites.Count;

                        switch (cont)
                        {
                            case ShapeVertex.ContinualEnum.True:
                                {
                                    // A True gap allows only the same or the next site. On a
                                    // larger step, edge 0 moves to the next site and later edges
                                    // move at random to the same or the next site, and pos is
                                    // recomputed.
                                    if (_diff > 1)
                                    {
                                        sites[i] = lastSiteInner + (i == 0 ? 1 : rand.Next(2));
                                        sites[i] = sites[i] % sgv.Value.Sites.Count;

                                        site = sites[i];
                                        pos = spaces[i] ? sgv.Value.Sites[site].Edges.IndexOf(sgv.Value.EdgeOrder[0]) : sgv.Value.Sites[site].HasSpaces.Count - 1;
                                    }
                                    _diff = (sites[i] - lastSiteInner + sgv.Value.Sites.Count) % sgv.Value.Sites.Count;

                                    // A True gap puts false before the edge. When the edge sits on
                                    // the next site, the previous site's trailing entry also
                                    // becomes false, so nothing opens at the corner between them.
                                    sgv.Value.Sites[site].HasSpaces.Insert(pos, false);
                                    if (_diff == 1)
                                    {
                                        sgv.Value.Sites[lastSiteInner].HasSpaces[sgv.Value.Sites[lastSiteInner].HasSpaces.Count - 1] = false;
                                    }
                                    break;
                                }
                            case ShapeVertex.ContinualEnum.False:
                                {
                                    // A False gap puts true before the edge, and Either picks one
                                    // at random.
                                    sgv.Value.Sites[site].HasSpaces.Insert(pos, true);
                                    break;
                                }
                            default:
                                {
                                    sgv.Value.Sites[site].HasSpaces.Insert(pos, rand.Next(2) == 1);
                                    break;
                                }
                        }
                        sgv.Value.Sites[site].Edges.Insert(pos, sgv.Value.EdgeOrder[i]);
                        // The site is stored on whichever end of the edge is this vertex.
                        if (sgv.Value.EdgeOrder[i].GraphEdge.Vertex1 == sgv)
                        {
                            sgv.Value.EdgeOrder[i].Site1 = sgv.Value.Sites[site];
                        }
                        else
                        {
                            sgv.Value.EdgeOrder[i].Site2 = sgv.Value.Sites[site];
                        }
                    }
                    // Found
                    foreach (ShapeSite site in sgv.Value.Sites)
                    {
                        if (site.Edges.Count == 0 && !site.HasSpaces[0])
                        {
                            success = false;
                            break;
                        }
                        if (site.HasSpaces.Last())
                        {
                            site.HasSpaces[site.HasSpaces.Count - 1] = rand.Next(2) == 1;
                        }
                    }
                    // Choose Shape
                    if (sgv.Value.Sites.Count == 3)
                    {
                        // Three sites give one of three triangle shapes with equal chance, and any
                        // other count gives one of four quadrilaterals.
                        switch (rand.Next(3))
                        {
                            case 0: sgv.Value.Shape = new MassGeneralTriangle(); break;
                            case 1: sgv.Value.Shape = new MassRightTriangle(); break;
                            case 2: sgv.Value.Shape = new MassEquilateralTriangle(); break;
                        }
                    }
                    else
                    {
                        switch (rand.Next(4))
                        {
                            case 0: sgv.Value.Shape = new MassRectangle(); break;
                            case 1: sgv.Value.Shape = new MassSquare(); break;
                            case 2: sgv.Value.Shape = new MassParallelogram(); break;
                            case 3: sgv.Value.Shape = new MassRhombus(); break;
                        }
                    }

                    // Check invaild angle
                    if (sgv.Value.EdgeOrder.Count > 1)
                    {
                        // For each consecutive pair that CheckContinue accepts, the walk crosses
                        // edge2 to the neighbour, takes the next pair there and repeats until it
                        // returns here, adding each vertex's CalAngle range. A walk that stops at
                        // a one-edge vertex or at a rejected pair is not checked, while a closed
                        // walk fails the attempt unless its range includes 12.
                        for (int i = 0; i < sgv.Value.EdgeOrder.Count; i++)
                        {
                            ShapeEdge edge1 = sgv.Value.EdgeOrder[i];
                            ShapeEdge edge2 = sgv.Value.EdgeOrder[(i + 1) % sgv.Value.EdgeOrder.Count];
                            if (!CheckContinue(sgv.Value, edge1, edge2)) { continue; }
                            float minAngle = 0;
                            float maxAngle = 0;
                            ShapeVertex subVertex = sgv.Value;
                            bool once = true;
                            do
                            {
                                CalAngle(subVertex, edge1, edge2, ref minAngle, ref maxAngle);
                                subVertex = edge2.GraphEdge.GetOtherVertex(subVertex.GraphVertex).Value;
                                if (subVertex.EdgeOrder.Count == 1) { once = false; break; }
                                int index = subVertex.EdgeOrder.IndexOf(edge2);
                                edge2 = subVertex.EdgeOrder[(index + 1) % subVertex.EdgeOrder.Count];
                                edge1 = subVertex.EdgeOrder[index];
                                if (!CheckContinue(subVertex, edge1, edge2)) { once = false; break; }
                            } while (subVertex != sgv.Value);
                            // Four Rectangle corners add exactly 3+3+3+3 = 12 and pass; three of
                            // them give 9 and fail.
                            if (once && (minAngle > 12 || maxAngle < 12))
                            {
                                success = false;
                                break;
                            }
                        }
                    }
                }
                // Success leaves the loop with loopNum below ten; otherwise the attempt's
                // placements are undone below.
                if (success) { break; }
                // Reset
                foreach (ShapeEdge edge in sgv.Value.EdgeOrder)
                {
                    // Only Side sites belonging to this vertex are cleared from the edges, so Top
                    // and Bottom sites and the neighbours' sites stay.
                    if (edge.Site1 != null && edge.Site1.SiteType == ShapeSiteType.Side && edge.Site1.Vertex == sgv.Value)
                    {
                        edge.Site1 = null;
                    }
                    if (edge.Site2 != null && edge.Site2.SiteType == ShapeSiteType.Side && edge.Site2.Vertex == sgv.Value)
                    {
                        edge.Site2 = null;
                    }
                }
                foreach (ShapeSite site in sgv.Value.Sites)
                {
                    site.Edges.Clear();
                    site.HasSpaces.Clear();
                }
                loopNum++;
            } 
            while (loopNum != 10);
            // 无法找到有效的空间细分，将节点设为不细分终止节点
            if (loopNum == 10)
            {
                // After ten failures the sites are left cleared, and the vertex and every incident
                // edge become non-terminal, so the next SplitGraph call splits the vertex again
                // instead of stopping.
                sgv.Value.IsTerminal = false;
                foreach (ShapeGraph.GraphEdge graphEdge in sgv.IncidentEdges)
                {
                    graphEdge.Value.IsTerminal = false;
                }
            }
        }

        /// <summary>
        /// 检查 edge1 和 edge2 是否可以通过 Vertex 连接到一起
        /// </summary>
        /// <param name="sv">发起径向连接计算的Vertex</param>
        /// <param name="edge1">《条目2.1》中的 edge1</param>
        /// <param name="edge2">《条目2.1》中的 edge2</param>
        /// <returns>true或false</returns>
        private bool CheckContinue(ShapeVertex sv, ShapeEdge edge1, ShapeEdge edge2)
        {
            // Takes each edge's site on sv's end. On one site the pair passes unless edge1 is that
            // site's last edge and edge2 its first. On two sites it passes only when edge2's site
            // is site1.Next, edge1 is last on its site and edge2 is first on the next. A missing
            // site or any other pair of sites fails.
            ShapeSite site1Vertex1 = edge1.GraphEdge.Vertex1 == sv.GraphVertex ? edge1.Site1 : edge1.Site2;
            ShapeSite site2Vertex1 = edge2.GraphEdge.Vertex1 == sv.GraphVertex ? edge2.Site1 : edge2.Site2;
            if (site1Vertex1 == null || site2Vertex1 == null) { return false; }
            if (site1Vertex1 == site2Vertex1)
            {
                if (edge1 == site1Vertex1.Edges.Last() && edge2 == site2Vertex1.Edges.First()) { return false; }
            }
            else if (site1Vertex1.Next == site2Vertex1)
            {
                if (site1Vertex1.Edges.Last() != edge1 || site2Vertex1.Edges.First() != edge2) { return false; }
            }
            else { return false; }
            return true;
        }

        /// <summary>
        /// Adds this vertex's share, as a min and max, to the running sums for the turn from edge1
        /// to edge2. Both edges on one site add 6; otherwise the shape decides. Rectangle, Square
        /// and EquilateralTriangle add fixed values, and GeneralTriangle, Parallelogram and Rhombus
        /// add a range. Shape must already be set.
        /// </summary>
        private void CalAngle(ShapeVertex vertex, ShapeEdge edge1, ShapeEdge edge2, ref float minAngle, ref float maxAngle)
        {
            ShapeSite site1Vertex1 = edge1.GraphEdge.Vertex1 == vertex.GraphVertex ? edge1.Site1 : edge1.Site2;
            ShapeSite site2Vertex1 = edge2.GraphEdge.Vertex1 == vertex.GraphVertex ? edge2.Site1 : edge2.Site2;
            if (site1Vertex1 == site2Vertex1) { minAngle += 6; maxAngle += 6; return; }
            switch (vertex.Shape.ShapeType)
            {
                case MassShapeType.Rectangle:
                case MassShapeType.Square:
                    minAngle += 3; maxAngle += 3; return;
                case MassShapeType.GeneralTriangle:
                case MassShapeType.Parallelogram:
                case MassShapeType.Rhombus:
                    minAngle += 0.01f; maxAngle += 5.99f; return;
                case MassShapeType.RightTriangle:
                    // For RightTriangle the fixed 3 applies when edge2's site has Index 0, and
                    // otherwise the range is 0.01 to 2.99.
                    if (site2Vertex1.Index == 0)
                    {
                        minAngle += 3; maxAngle += 3; return;
                    }
                    else
                    {
                        minAngle += 0.01f; maxAngle += 2.99f; return;
                    }
                case MassShapeType.EquilateralTriangle:
                    minAngle += 2; maxAngle += 2; return;
            }
        }

        /// <summary>
        /// Adds a Neighbor edge from sgv1 to sgv2 in sgv1's graph, making sgv1 Vertex1; SplitVertex
        /// passes the neighbour first when replacing outside edges. The edge is terminal only when
        /// both ends are.
        /// </summary>
        private ShapeEdge CreateEdge(ShapeGraph.GraphVertex sgv1, ShapeGraph.GraphVertex sgv2)
        {
            ShapeEdge result = new ShapeEdge()
            {
                EdgeType = ShapeEdgeType.Neighbor,
                IsTerminal = sgv1.Value.IsTerminal && sgv2.Value.IsTerminal,
            };
            sgv1.Graph.Edges.Add(result, sgv1, sgv2);
            result.GraphEdge = sgv1.Graph.Edges[result];

            return result;
        }
    }
}
