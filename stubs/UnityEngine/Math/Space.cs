// Stands in for UnityEngine.Space: the coordinate space a Transform operation works in.
namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }
}
