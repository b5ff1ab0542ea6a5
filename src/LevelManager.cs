/*
 * Serializable level records for stars, obstacles and their fire settings, bosses, bonuses, decals
 * and borders. Each record with an XmlNodeList constructor reads child elements by short tag name,
 * ignoring unknown ones, and its GetXMLString writes the same tags back with numbers in invariant
 * culture, so the two must stay in step; Clone makes a separate copy. Obstacles store outline
 * points relative to a pivot position and angle, and cache a rotated, closed world outline that is
 * rebuilt whenever points, position or angle change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

[System.Serializable]
public class LevelStarData {
	public string name;
	public StarType type;
	public Vector2 position;
	public StarAngleType angleType;
	public float angleStart;
	public float angle;
	public PathData pathData;
	
	public LevelStarData() {}
	
	/// <summary>
	/// Leaves pathData null; GetXMLString and Clone both check for that.
	/// </summary>
	public LevelStarData(string aName, StarType aType, Vector2 aPosition) {
		name = aName;
		type = aType;
		position = aPosition;
	}
	
	/// <summary>
	/// Fills fields from the children of a str element; missing tags keep their defaults, and
	/// malformed numbers make Parse throw.
	/// </summary>
	public LevelStarData(XmlNodeList xmlNodes) {
		foreach (XmlNode node in xmlNodes) {
			switch (node.Name) {
			case "t":	type = (StarType) int.Parse(node.InnerText); break;
			case "p":	position = Ixtefen.Utils.ParseVector2(node.InnerText); break;
			case "at":	angleType = (StarAngleType) int.Parse(node.InnerText); break;
			// a1 holds angle and a2 holds angleStart, matching GetXMLString.
			case "a1":	angle = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			case "a2":	angleStart = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
				
			// compatible stars having legacy path_data
			case "path":	pathData = new PathData(node.ChildNodes); break;
			}
		}
	}
	
	/// <summary>
	/// Enums are written as integers, so a Saw star at (1.5,-2) starts
	/// &lt;str&gt;&lt;t&gt;9&lt;/t&gt;&lt;p&gt;1.5,-2&lt;/p&gt;.
	/// </summary>
	public string GetXMLString() {
		string xmlString = "<str>";
		xmlString += "<t>" + (int)type + "</t>";
		xmlString += "<p>" + position.x.ToString(CultureInfo.InvariantCulture) + "," + position.y.ToString(CultureInfo.InvariantCulture) + "</p>";
		xmlString += "<at>" + (int)angleType + "</at>";
		xmlString += "<a1>" + angle.ToString(CultureInfo.InvariantCulture) + "</a1>";
		xmlString += "<a2>" + angleStart.ToString(CultureInfo.InvariantCulture) + "</a2>";
		// A path is written only when it has two or more points.
		if (pathData != null && pathData.points.Count > 1) {
			xmlString += pathData.GetXMLString(); 
		}
		xmlString += "</str>";
		
		return xmlString;
	}
	
	public LevelStarData Clone() {
		LevelStarData clonedData = new LevelStarData();
		clonedData.name = name;
		clonedData.type = type;
		clonedData.position = position;
		clonedData.angleType = angleType;
		clonedData.angleStart = angleStart;
		clonedData.angle = angle;
		if (pathData != null) {
			// pathData is replaced by its own Clone result rather than shared with the copy.
			clonedData.pathData = pathData.Clone();	
		}
		return clonedData;
	}
}

[System.Serializable]
public class LevelObstacleData {
	public string name;
	public ObstacleType type;
	
	// for serialize campatibility
	#pragma warning disable 0649
	[SerializeField] private Vector3 _position;
	/// <summary>
	/// Rotation in degrees about the Z axis, applied to points when building drawPoints.
	/// </summary>
	[SerializeField] private float _angle;
	#pragma warning restore 0649
	
	public MoveableRotateType rotateType = MoveableRotateType.DoNotRotate;
	
	/// <summary>
	/// Outline in local space around the pivot; null when loaded from an empty ps tag.
	/// </summary>
	public List<Vector3> points;
	/// <summary>
	/// Cached world outline from UpdateDrawPoints, one entry longer than points so the loop closes.
	/// </summary>
	private Vector3[] _drawPoints;
	
	public LevelObstacleSettings settings = new LevelObstacleSettings();
	
	/// <summary>
	/// Must stay non-null for GetXMLString, which reads pathData.points directly.
	/// </summary>
	public PathData pathData = new PathData();

	
	
	public LevelObstacleData() {}
	
	/// <summary>
	/// Copies aPoints into a fresh list and builds drawPoints at once.
	/// </summary>
	public LevelObstacleData(string aName, ObstacleType aType, Vector3 aPosition, Vector3[] aPoints, float anAngle) {
		name = aName;
		type = aType;
		_position = aPosition;
		_angle = anAngle;
		
		if (points == null) {
			points = new List<Vector3>();	
		}
		else {
			points.Clear();	
		}
		
		foreach (Vector3 point in aPoints) {
			points.Add(point);
		}
		
		UpdateDrawPoints();
	}
	
	/// <summary>
	/// Reads an ob element's children; missing tags keep defaults, including the empty pathData and
	/// settings.
	/// </summary>
	public LevelObstacleData(XmlNodeList nodeList) {
		foreach (XmlNode node in nodeList) {
			switch (node.Name) {
			case "t":	type = (ObstacleType) int.Parse(node.InnerText); break;
			// p holds x,y; z is forced to 0.
			case "p":	string[] posSplit = node.InnerText.Split(','); _position = new Vector3(float.Parse(posSplit[0], CultureInfo.InvariantCulture), float.Parse(posSplit[1], CultureInfo.InvariantCulture), 0);  break;
			case "a":	_angle = float.Parse(node.InnerText, CultureInfo.InvariantCulture);	break;
			case "rt":	rotateType = (MoveableRotateType) int.Parse(node.InnerText); break;
			case "ps":	
				string pointsStr = node.InnerText;
				// ps is a flat comma list of x,y pairs, so "0,0,2,0,2,1" gives three points; an
				// empty string leaves points null.
				if (pointsStr != string.Empty) {
					points = new List<Vector3>();
					string[] pointStrArray = pointsStr.Split(',');
					for (int j=0; j<pointStrArray.Length; j+=2) {
						points.Add(new Vector3(float.Parse(pointStrArray[j], CultureInfo.InvariantCulture), float.Parse(pointStrArray[j+1], CultureInfo.InvariantCulture), 0));
					} 
				}
				else {
					points = null;
				}
				break;
			
			case "path":	pathData = new PathData(node.ChildNodes);	break;	
			case "set":		settings = new LevelObstacleSettings(node.ChildNodes);	break;
			}
		}
	}
	
	public Vector3 position {
		get{ return _position;}
		// Only x and y are compared, so a change in z alone is not stored; any accepted change
		// rebuilds drawPoints.
		set{ if(_position.x != value.x || _position.y != value.y) { _position = value; UpdateDrawPoints();}}
	}

	public float angle {
		get { return _angle; }
		set { if(_angle != value) { _angle = value; UpdateDrawPoints();} }
	}
	
	public Vector3[] drawPoints {
		get{ 
			// Built lazily on first read; stays null with no points, so each read then tries
			// again.
			if (_drawPoints == null) { 
				UpdateDrawPoints();
			} 
			return _drawPoints;
		} 
	}
	
	/// <summary>
	/// Points go out as the same flat x,y list that ps reads, dropping z.
	/// </summary>
	public string GetXMLString() {
		string xmlString = "<ob>";
		xmlString += "<t>" + (int)type + "</t>";
		xmlString += "<p>" + position.x.ToString(CultureInfo.InvariantCulture) + "," + position.y.ToString(CultureInfo.InvariantCulture) + "</p>";
		xmlString += "<a>" + angle.ToString(CultureInfo.InvariantCulture) + "</a>";
		xmlString += "<rt>" + (int)rotateType + "</rt>";
		xmlString += "<ps>";
		int pointsCount = (points != null) ? points.Count : 0;
		for (int i=0; i<pointsCount; i++) {
			if (i>0) {
				xmlString += ",";	
			}
			Vector3 point = points[i];
			xmlString += point.x.ToString(CultureInfo.InvariantCulture) + "," + point.y.ToString(CultureInfo.InvariantCulture);
		}
		xmlString += "</ps>";
		
		// A path is written only with two or more points; settings always follow.
		if (pathData.points.Count > 1) {
			xmlString += pathData.GetXMLString();	
		}
		xmlString += settings.GetXMLString();
		
		xmlString +="</ob>";
		
		return xmlString;
	}
	
	/// <summary>
	/// Index is into the local points; drawPoints is rebuilt so the cache matches.
	/// </summary>
	public void InsertPoint(int index, Vector3 point) {
		points.Insert(index, point);
		UpdateDrawPoints();
	}
	
	public void RemovePoint(int index) {
		points.RemoveAt(index);
		UpdateDrawPoints();
	}
	
	/// <summary>
	/// Rotates each local point by angle about Z, then adds position; angle 90, position (5,0) and
	/// point (1,0) give (5,1). The extra last entry repeats the first so the outline closes.
	/// </summary>
	public void UpdateDrawPoints() {
		if (points == null || points.Count == 0) {
			_drawPoints = null;
			return;
		}
	
		int l = points.Count;
		_drawPoints = new Vector3[l +1];
		
		Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
		for (int i=0; i<points.Count; i++) {
			_drawPoints[i] = q * points[i] + position;
		}
		_drawPoints[l] = _drawPoints[0];
	}
	
	/// <summary>
	/// Moves one world vertex and back-solves its local point by removing position and undoing
	/// angle; index 0 also updates the closing copy at the end.
	/// </summary>
	public void SetDrawPoint(int index, Vector3 newPoint) {
		drawPoints[index] = newPoint;
		if(index == 0) {
			drawPoints[drawPoints.Length -1] = newPoint;
		}
		
		Quaternion q = Quaternion.AngleAxis(-angle, Vector3.forward);
		points[index] = q * (newPoint - _position);
	}

	/// <summary>
	/// Position and angle go through the setters while the copy has no points, which leaves its
	/// cache null until the copied array is set below.
	/// </summary>
	public LevelObstacleData Clone() {
		LevelObstacleData clonedData = new LevelObstacleData();
		clonedData.name = name;
		clonedData.type = type;
		clonedData.position = _position;
		clonedData.angle = _angle;
		clonedData.rotateType = rotateType;
		
		if (points != null) {
			clonedData.points = new List<Vector3>(points.Count);
			for (int i=0; i<points.Count; i++) {
				clonedData.points.Add(points[i]);	
			}
		}
		
		// Reading drawPoints may build this object's cache first; the copy gets its own array
		// rather than sharing it.
		if (drawPoints != null) {
			Vector3[] newDrawPoints = new Vector3[drawPoints.Length];
			for (int i=0; i<drawPoints.Length; i++) {
				newDrawPoints[i] = drawPoints[i];	
			}
			clonedData._SetDrawPoints(newDrawPoints);
		}
		
		if (pathData != null) {
			clonedData.pathData = pathData.Clone();	
		}
		
		if (settings != null) {
			clonedData.settings = settings.Clone();	
		}
		
		return clonedData;
	}
	
	private void _SetDrawPoints(Vector3[] drawPoints) {
		_drawPoints = drawPoints;
	}
	
	/// <summary>
	/// With pivotLocked true the outline moves with the pivot. With false, each vertex is first
	/// shifted back by the move, so the outline keeps its world place and only the pivot moves: at
	/// angle 0, pivot (0,0) to (2,0) with a vertex at (1,0) sets its local point to (-1,0), and the
	/// rebuilt vertex is again (1,0).
	/// </summary>
	public void SetPosition(Vector3 position, bool pivotLocked = true) {
		// Unity's Vector3 equality is approximate, so tiny moves return here unchanged.
		if (_position == position) {
			return;
		}
	
		if (!pivotLocked) {
			Vector3 diff = position - _position;
			// Stops before the closing entry, which SetDrawPoint at index 0 keeps in step.
			for (int i=0; i<drawPoints.Length-1; i++) {
				SetDrawPoint(i, drawPoints[i]-diff);
			}
		}

		_position = position;
		
		UpdateDrawPoints();
	}
}

[System.Serializable]
public class LevelObstacleSettings {
	public bool fireModeEnabled;
	public float fireModeInterval;
	public float fireModeDelay;
	/// <summary>
	/// Defaults to on and is read back only when present, so it stays true when fire mode was saved
	/// as disabled.
	/// </summary>
	public bool fireModeOn = true;

	public LevelObstacleSettings() {
	}
	
	public LevelObstacleSettings(bool aFireModeEnabled, float aFireModeInterval, float aFireModeDelay, bool aFireModeOn) {
		fireModeEnabled = aFireModeEnabled;
		fireModeInterval = aFireModeInterval;
		fireModeDelay = aFireModeDelay;
		fireModeOn = aFireModeOn;
	}
	
	public LevelObstacleSettings(XmlNodeList xmlNodes) {
		foreach (XmlNode node in xmlNodes) {
			switch (node.Name) {
			// Booleans are stored as 1 or 0; any other text reads as false.
			case "fe":	fireModeEnabled = node.InnerText == "1"; break;
			case "fi":	fireModeInterval = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			case "fd":	fireModeDelay = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			case "fo":	fireModeOn = node.InnerText == "1"; break;
			}
		}
	}
	
	public string GetXMLString() {
		string xmlString = "<set>";
		xmlString += "<fe>" + (fireModeEnabled ? "1" : "0") + "</fe>";
		
		// Interval, delay and on-state are written only when fire mode is enabled; otherwise a
		// load keeps their defaults of 0, 0 and true.
		if (fireModeEnabled) {
			xmlString += "<fi>" + fireModeInterval.ToString(CultureInfo.InvariantCulture) + "</fi>";
			xmlString += "<fd>" + fireModeDelay.ToString(CultureInfo.InvariantCulture) + "</fd>";
			xmlString += "<fo>" + (fireModeOn ? "1" : "0") + "</fo>";
		}

		xmlString += "</set>";
		
		return xmlString;
	}
	
	public LevelObstacleSettings Clone() {
		return new LevelObstacleSettings(fireModeEnabled, fireModeInterval, fireModeDelay, fireModeOn);
	}
}

[System.Serializable]
public class LevelBossData {
	public BossType type;
	public int level = 1;	// 1~3
	/// <summary>
	/// Default -1; only values above 0 are written to XML, so 0 or less loads back as -1.
	/// </summary>
	public int hp = -1;	
	
	public LevelBossData() {}

	public LevelBossData(BossType aType, int aLevel, int aHp) {
		type = aType;
		level = aLevel;
		hp = aHp;
	}
	
	public LevelBossData(XmlNodeList xmlNodes) {
		foreach (XmlNode node in xmlNodes) {
			switch (node.Name) {
			case "t":	type = (BossType) int.Parse(node.InnerText); break;
			case "l":	level = int.Parse(node.InnerText); break;
			case "hp":	hp = int.Parse(node.InnerText); break;
			}
		}
	}
	
	public string GetXMLString() {
		string xmlString = "<boss>";
		xmlString += "<t>" + (int)type + "</t>";
		xmlString += "<l>" + level + "</l>";
		if (hp > 0) {
			xmlString += "<hp>" + hp + "</hp>";
		}
		xmlString +="</boss>";
		
		return xmlString;
	}
	
	public LevelBossData Clone() {
		return new LevelBossData(type, level, hp);
	}
}

[System.Serializable]
public class LevelBonusData {
	public BonusType type;
	public float percentage;
	public bool enabled = true;
	
	public LevelBonusData(BonusType aType, float aPercantage, bool anEnabled = true) { 
		type = aType;
		percentage = aPercantage;
		enabled = anEnabled;
	}
	
	/// <summary>
	/// Not an element: returns type and percentage as text, so Ice at 0.3 gives "4,0.3"; enabled is
	/// not written.
	/// </summary>
	public string GetXMLString() {
		return  ""+ (int)type + "," + percentage.ToString(CultureInfo.InvariantCulture);
	}
	
	public LevelBonusData Clone() {
		return new LevelBonusData(type, percentage, enabled);
	}
}

[System.Serializable]
public class LevelDecalData {
	public int id;
	public string name;
	public Vector2 position;
	public Vector2 scale;
	public float rotation;
	
	public LevelDecalData(string aName, int anId, Vector3 aPosition, Vector2 aScale, float aRotation) {
		name = aName;
		id = anId;
		// aPosition is a Vector3 assigned to a Vector2 field, so z is dropped.
		position = aPosition;
		scale = aScale;
		rotation = aRotation;
	}
	
	/// <summary>
	/// name is not stored in XML, so decals read back have a null name.
	/// </summary>
	public LevelDecalData(XmlNodeList xmlNodes) {
		foreach (XmlNode node in xmlNodes) {
			switch (node.Name) {
			case "id":	id = int.Parse(node.InnerText); break;
			case "p":	position = Ixtefen.Utils.ParseVector2(node.InnerText); break;
			case "s":	scale = Ixtefen.Utils.ParseVector2(node.InnerText); break;
			case "r":	rotation = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			}
		}
	}
	
	public string GetXMLString() {
		string xmlString = "<dcl>";
		xmlString += "<id>" + id + "</id>";
		xmlString += "<p>" + position.x.ToString(CultureInfo.InvariantCulture) + "," + position.y.ToString(CultureInfo.InvariantCulture) + "</p>";
		xmlString += "<s>" + scale.x.ToString(CultureInfo.InvariantCulture) + "," + scale.y.ToString(CultureInfo.InvariantCulture) + "</s>";
		xmlString += "<r>" + rotation.ToString(CultureInfo.InvariantCulture) + "</r>";
		xmlString += "</dcl>";
		
		return xmlString;
	}
	
	public LevelDecalData Clone() {
		return new LevelDecalData(name, id, position, scale, rotation);
	}
}

[System.Serializable]
public class LevelBorderData {
	public string name;
	/// <summary>
	/// With -1, GetXMLString returns an empty string and nothing is saved.
	/// </summary>
	public int id = -1;
	public float alpha = 1.0f;
	public float size = 50;
	
	public LevelBorderData() {}
	
	public LevelBorderData(string aName, int anId, float aSize, float anAlpha) {
		name = aName;
		id = anId;
		size = aSize;
		alpha = anAlpha;
	}
	
	/// <summary>
	/// Missing tags keep defaults of id -1, alpha 1 and size 50; name is not read.
	/// </summary>
	public LevelBorderData(XmlNodeList xmlNodes) {
		foreach (XmlNode node in xmlNodes) {
			switch (node.Name) {
			case "id":	id = int.Parse(node.InnerText); break;
			case "a":	alpha = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			case "s":	size = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			}
		}
	}
	
	public string GetXMLString() {
		if (id == -1) return string.Empty;
		
		string xmlString = "<brd>";
		xmlString += "<id>" + id + "</id>";
		xmlString += "<a>" + alpha.ToString(CultureInfo.InvariantCulture) + "</a>";
		xmlString += "<s>" + size.ToString(CultureInfo.InvariantCulture) + "</s>";
		xmlString += "</brd>";
		
		return xmlString;
	}
	
	public LevelBorderData Clone() {
		return new LevelBorderData(name, id, size, alpha);
	}
}
