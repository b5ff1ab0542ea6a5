// Stands in for Shatter Toolkit's Edge: a mesh edge between two vertices (EdgeHit names the two
// edges a cut splits one into).
public class Edge
{
	public int point0, point1;

	public Edge(int point0, int point1) { this.point0 = point0; this.point1 = point1; }
}
