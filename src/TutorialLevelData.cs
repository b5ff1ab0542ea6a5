/*
 * Parses tutorial level XML lazily. The constructor only stores the raw text, and the first read
 * of shape or levelStars runs CreateData. CreateData builds a LevelShapeData from the first shape
 * element and one LevelStarData for each str element.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TutorialLevelData
{
    bool _init;
    string _rawData;
    LevelShapeData _shape;
    List<LevelStarData> _levelStars;

    public LevelShapeData shape { get { if (!_init) CreateData(); return _shape; } }
    public List<LevelStarData> levelStars { get { if (!_init) CreateData(); return _levelStars; } }

    public TutorialLevelData(string rawData)
    {
        _rawData = rawData;
    }

    public void CreateData()
    {
        // The flag is set before parsing, so null raw data or a parse exception still counts as
        // done, and later reads return whatever was built by then.
        _init = true;
        if (_rawData == null) return;

        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml("<root>" + _rawData + "</root>");

        var shapeElem = xmlDoc.GetElementsByTagName("shape");
        if (shapeElem.Count > 0)
        {
            _shape = new LevelShapeData(shapeElem[0].ChildNodes);
        }

        var starElems = xmlDoc.GetElementsByTagName("str");
        if (starElems != null)
        {
            _levelStars = new List<LevelStarData>(starElems.Count);
            foreach (XmlNode n in starElems)
            {
                _levelStars.Add(new LevelStarData(n.ChildNodes));
            }
        }
    }
}
