using UnityEngine;

/// <summary>
/// A picture stuck on the board's front face.
/// </summary>
public class Decal : MonoBehaviour
{
	[System.NonSerialized] public BoundaryShape boundaryShape;
}
