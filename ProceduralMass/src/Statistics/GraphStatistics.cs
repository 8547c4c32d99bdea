/*
 * Gathers counts from a ShapeGraph into a GraphStat value and derives per-vertex and per-site
 * ratios from them. CalStat fills the counts in one pass over the vertices and one over the edges.
 * The ratios are recomputed on each read, and ToString prints all counts and ratios as
 * tab-separated label lines.
 */
using System.Linq;
using System.Text;
using ProceduralMass;
using ProceduralMass.Variation;

namespace ProceduralMass.Statistics
{
    public struct GraphStat
    {
        public int VertexNum;
        public int EdgeNum;
        public int NeighborEdgeNum;
        public int OnTopEdgeNum;
        public int SideSiteNum;

        /// <summary>
        /// Average vertex degree, since each edge touches two vertices: 6 edges on 4 vertices give
        /// 3.0. With zero vertices, the float division gives infinity or NaN instead of throwing.
        /// </summary>
        public float EdgePerVertex
        {
            get { return EdgeNum * 2.0f / VertexNum; }
        }

        public float SideSitePerVertex
        {
            get { return (float)SideSiteNum / (float)VertexNum; }
        }

        /// <summary>
        /// Doubles the neighbor edge count as EdgePerVertex does, but divides by SideSiteNum.
        /// </summary>
        public float NeighborEdgePerSite
        {
            get { return NeighborEdgeNum * 2.0f / SideSiteNum; }
        }

        /// <summary>
        /// Divides by VertexNum, not by the site count.
        /// </summary>
        public float OnTopEdgePerSite
        {
            get { return (float)OnTopEdgeNum / (float)VertexNum; }
        }

        /// <summary>
        /// Each line ends with CRLF; StringBuilder formats the ratios using the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("VertexNum:\t");
            sb.Append(VertexNum);
            sb.Append("\r\n");
            sb.Append("EdgeNum:\t");
            sb.Append(EdgeNum);
            sb.Append("\r\n");
            sb.Append("NeighborEdgeNum:\t");
            sb.Append(NeighborEdgeNum);
            sb.Append("\r\n");
            sb.Append("OnTopEdgeNum:\t");
            sb.Append(OnTopEdgeNum);
            sb.Append("\r\n");
            sb.Append("SideSiteNum:\t");
            sb.Append(SideSiteNum);
            sb.Append("\r\n");

            sb.Append("Edge / Vertex:\t");
            sb.Append(EdgePerVertex);
            sb.Append("\r\n");
            sb.Append("SideSite / Vertex:\t");
            sb.Append(SideSitePerVertex);
            sb.Append("\r\n");
            sb.Append("Neighbor Edge / Site:\t");
            sb.Append(NeighborEdgePerSite);
            sb.Append("\r\n");
            sb.Append("OnTop Edge / Site:\t");
            sb.Append(OnTopEdgePerSite);
            sb.Append("\r\n");

            return sb.ToString();
        }
    }

    public class GraphStatistics
    {
        public static GraphStat CalStat(ShapeGraph graph)
        {
            GraphStat stat = new GraphStat();

            // vertex num
            stat.VertexNum = graph.Vertices.Count;

            // edge num
            stat.EdgeNum = graph.Edges.Count;

            // site num
            foreach (var v in graph.Vertices)
            {
                // Site counts are summed over all vertices.
                stat.SideSiteNum += v.Value.Sites.Count;
            }

            // edge type
            foreach (var e in graph.Edges)
            {
                switch (e.Value.EdgeType)
                {
                    case ShapeEdgeType.Neighbor:
                        stat.NeighborEdgeNum++;
                        break;
                    case ShapeEdgeType.OnTop:
                        stat.OnTopEdgeNum++;
                        break;
                    // Other edge types count toward EdgeNum only.
                    default:
                        break;
                }
            }

            return stat;
        }
    }
}
