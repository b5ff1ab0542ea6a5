// Stand in for Shatter Toolkit's UvMapper and ColorMapper, the components that give the faces a cut
// opens their texture coordinates and colours (IHull.Split takes them). Nothing is cut here, so they
// hold nothing.
using UnityEngine;

public class UvMapper : MonoBehaviour { }

public class ColorMapper : MonoBehaviour { }
