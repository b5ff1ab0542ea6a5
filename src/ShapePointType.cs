/// <summary>
/// Type of a shape point; an edge takes the type of the point it starts from.
/// </summary>
public enum ShapePointType
{
	Normal = 0,
	Iron = 1
}
