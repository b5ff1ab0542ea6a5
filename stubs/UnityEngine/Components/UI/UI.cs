// Stands in for the UnityEngine.UI namespace: TargetPercentShowcase opens it but uses none of its types, so
// only the namespace is here.
namespace UnityEngine.UI
{
	internal static class Namespace { }
}
