/*
 * Holds three serializable settings records, each filled from an XML node list by one pass over
 * the child elements that matches on element name and skips names it doesn't know. A repeated
 * element overwrites the earlier value, except "ps", whose points are appended. PathData is a list
 * of 2D points with a position and three flags. It can also write itself back using the same
 * element names, reset to its defaults and copy itself. SetSettingsData reads one level deeper for
 * its visual, shape and editor groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine; 
using System.Xml; 
using System.Globalization;
using Ixtefen;

		

[Serializable]
public class PathData {
	
	/// <summary>
	/// Read from "p" and written back as "p"; stays 0 when the element is absent.
	/// </summary>
	public float positionOnPath;
	public List<Vector3> points = new List<Vector3>();
	
	/// <summary>
	/// These initial values are also the result when the XML lacks "s", "r" or "c", and Clear
	/// restores them.
	/// </summary>
	public bool spline = true;
	public bool reverseDir = false;
	public bool closed = false;
	
	public PathData() {
	}
	
	public PathData(XmlNodeList xmlNodes) {
		// A null list leaves the same empty path that the parameterless constructor gives.
		if (xmlNodes == null) return;
              
		foreach (XmlNode xmlNode in xmlNodes) {
			string nodeName = xmlNode.Name;
			if (nodeName == "ps") {
				string psString = xmlNode.InnerText;
				if (psString != string.Empty) {
					// Values alternate x and y, so "1.5,2,3,4" yields (1.5,2,0) and (3,4,0).
					string[] posStrings = psString.Split(',');
					for (int j=0; j<posStrings.Length; j+=2) {
						// Read in the invariant culture, with a dot for decimals; z is
						// always 0.
						points.Add(new Vector3(float.Parse(posStrings[j], CultureInfo.InvariantCulture), float.Parse(posStrings[j+1], CultureInfo.InvariantCulture), 0f));
					}
				}
			}
			else if (nodeName == "p") {
				// Text that is not a number makes float.Parse throw, and construction fails.
				positionOnPath = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
			}
			else if (nodeName == "s") {
				// Only the exact text "1" counts as true, so "true" or " 1" read as false.
				spline = xmlNode.InnerText == "1";
			}
			else if (nodeName == "r") {
				reverseDir = xmlNode.InnerText == "1";
			}
			else if (nodeName == "c") {
				closed = xmlNode.InnerText == "1";
			}
		}
	}
	
	/// <summary>
	/// Floats are written in the invariant culture, which the reader's float.Parse also uses, so
	/// they round trip. Only x and y are written, so z is dropped.
	/// </summary>
	public string GetXMLString() {
		
		// Elements are written in the order ps, p, s, r, c. For example, points (1,2) and (3,4)
		// with position 0.5 and spline on give
		// "<path><ps>1,2,3,4</ps><p>0.5</p><s>1</s><r>0</r><c>0</c></path>".
		string result = "<path>";
		
		result += "<ps>";
		for (int i=0; i<points.Count; i++) {
			// A comma goes only between points, so the pairs stay flat and line up with the
			// reader's step-of-two split.
			if (i > 0) result += ",";
			Vector3 point = points[i];
			result += point.x.ToString(CultureInfo.InvariantCulture) + "," + point.y.ToString(CultureInfo.InvariantCulture);
		}
		result += "</ps>";
		
		result += "<p>" + positionOnPath.ToString(CultureInfo.InvariantCulture) + "</p>";
		result += "<s>" + (spline ? "1" : "0") + "</s>";
		result += "<r>" + (reverseDir ? "1" : "0") + "</r>";
		result += "<c>" + (closed ? "1" : "0") + "</c>";
		
		result += "</path>";
		
		return result;
	}
	
	public void Clear() {
		points.Clear();
		positionOnPath = 0f;
		spline = true;
		reverseDir = false;
		closed = false;
	}
	
	public PathData Clone() {
		PathData pathData = new PathData();
		
		pathData.positionOnPath = positionOnPath;
		pathData.spline = spline;
		pathData.reverseDir = reverseDir;
		pathData.closed = closed;
		// The new list keeps the clone's points apart from this one's, and Vector3 is a struct, so
		// each point is copied by value.
		pathData.points = new List<Vector3>(this.points.Count);
		
		for (int i=0; i<points.Count; i++) {
			pathData.points.Add(points[i]);
		}
		
		return pathData;
	}
}

[Serializable]
public class SetSettingsData {
	
	public string name;
	public string backgroundName;
	public string ambianceParticleName;
	public MeshCreatorSettings meshSettings;
	public Color editorColor;
	
	/// <summary>
	/// Stays -1 when no "pId" element is read.
	/// </summary>
	public int shapePresetId = -1;
	
	/// <summary>
	/// Direct children other than name, visual, shape and editor are skipped, and so are unknown
	/// names inside those groups.
	/// </summary>
	public SetSettingsData(XmlNodeList xmlNodes) {
		
		foreach (XmlNode xmlNode in xmlNodes) {
			
			string nodeName = xmlNode.Name;
			
			if (nodeName == "name") {
				name = xmlNode.InnerText;
			}
			else if (nodeName == "visual") {
				
				foreach (XmlNode node in xmlNode.ChildNodes) {
				
					string itemNodeName = node.Name;
					
					if (itemNodeName == "bg") {
						
						backgroundName = node.InnerText;
					}
					else if (itemNodeName == "particle") {
						ambianceParticleName = node.InnerText;
					}
					
				}
			}
			else if (nodeName == "shape") {
				
				foreach (XmlNode node in xmlNode.ChildNodes) {
				
					string itemNodeName = node.Name;
					
					if (itemNodeName == "pId") {
						shapePresetId = int.Parse(node.InnerText);
					}
					else if (itemNodeName == "mesh") {
						// Stays null when the shape group has no "mesh" child.
						meshSettings = new MeshCreatorSettings(node.ChildNodes);
					}
				}
			}
			else if (nodeName == "editor") {
				
				foreach (XmlNode node in xmlNode.ChildNodes) {
				
					string itemNodeName = node.Name;
					
					if (itemNodeName == "color") {
						editorColor = Utils.ParseColor(node.InnerText, false);
					}
				}
				
			}
		}
		
	}
}

[Serializable]
public class ShapeSettingsData {
	
	public string name;
	public string materialName;
	public string insideMaterialName;
	public string menuMaterialName;
	public string textureName;
	public Color32 slashParticleColor1;
	public Color32 slashParticleColor2;
	public Color decalColor;
	
	/// <summary>
	/// Builds the record directly from values, with no XML involved.
	/// </summary>
	public ShapeSettingsData(string aName, string aMaterialName, string aInsideMaterialName, string aMenuMaterialName,
		string aTextureName, Color32 aSlashParticleColor1, Color32 aSlashParticleColor2, Color aDecalColor) {
		
		name = aName;
		materialName = aMaterialName;
		insideMaterialName = aInsideMaterialName;
		menuMaterialName = aMenuMaterialName;
		textureName = aTextureName;
		slashParticleColor1 = aSlashParticleColor1;
		slashParticleColor2 = aSlashParticleColor2;
		decalColor = aDecalColor;
	}
	
	/// <summary>
	/// Each test is a separate if rather than else-if, but the names differ, so at most one matches
	/// a node. Colors whose elements are absent keep their default of all-zero components.
	/// </summary>
	public ShapeSettingsData(XmlNodeList xmlNodes) {
		
		foreach (XmlNode xmlNode in xmlNodes) {
			
			string nodeName = xmlNode.Name;
			
			if (nodeName == "name") {
				name = xmlNode.InnerText;
			}
			if (nodeName == "mat") {
				materialName = xmlNode.InnerText;
			}
			if (nodeName == "mat_inside") {
				insideMaterialName = xmlNode.InnerText;
			}
			if (nodeName == "mat_menu") {
				menuMaterialName = xmlNode.InnerText;
			}
			if (nodeName == "tex") {
				textureName = xmlNode.InnerText;
			}
			if (nodeName == "pc1") {
				slashParticleColor1 = Utils.ParseColor32(xmlNode.InnerText);
			}
			if (nodeName == "pc2") {
				slashParticleColor2 = Utils.ParseColor32(xmlNode.InnerText);
			}
			if (nodeName == "dc") {
				decalColor = Utils.ParseColor(xmlNode.InnerText, true);
			}
		}
	}
}
