// Stands in for Shatter Toolkit's ShatterTool (splits an object's mesh into pieces): it holds its
// cut count; Shatter stands in for the visual break-up and makes no pieces.
using UnityEngine;

public class ShatterTool : MonoBehaviour
{
	/// <summary>How many cuts a shatter makes.</summary>
	public int Cuts = 1;

	public void Shatter(Vector3 point) { }
}
