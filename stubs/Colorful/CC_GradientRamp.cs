// Stands in for Colorful's CC_GradientRamp (a camera image effect): it holds its settings and
// draws nothing.
using UnityEngine;

public class CC_GradientRamp : MonoBehaviour
{
	public float amount = 1f;
}
