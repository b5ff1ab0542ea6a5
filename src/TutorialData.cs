/*
 * Holds one tutorial entry read from an XML element. The constructor reads the level, type,
 * alwaysShow and levelMode attributes and keeps the element's inner XML as unparsed text. The
 * actions property turns that text into TutorialAction objects on first access and caches them.
 * Level layout data arrives separately through SetLevelRawData, which wraps it in a
 * TutorialLevelData.
 */
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using Ixtefen;

public class TutorialData
{
    int _level;
    bool _forCasualMode;
    bool _forNinjaMode;
    TutorialType _type;

    string _actionRawData;
    TutorialAction[] _actions;
    TutorialLevelData _levelData;

    bool _alwaysShow;

    public TutorialData(XmlNode xmlNode)
    {
        var attrs = xmlNode.Attributes;
        // The level and type attributes are required, since a missing one makes GetNamedItem
        // return null and the Value read throw. An unknown type name only logs a warning and
        // becomes None.
        _level = int.Parse(attrs.GetNamedItem("level").Value);
        _type = Tutorial.GetType(attrs.GetNamedItem("type").Value);
        var alwaysShowNode = attrs.GetNamedItem("alwaysShow");
        if (alwaysShowNode != null)
        {
            // Only the exact lowercase "true" turns this on, so other values and an absent
            // attribute leave it false.
            _alwaysShow = alwaysShowNode.Value == "true";
        }

        var levelModeNode = attrs.GetNamedItem("levelMode");
        string levelMode = levelModeNode != null ? levelModeNode.Value : null;
        if (string.IsNullOrEmpty(levelMode))
        {   // If no specific value is set, it will be shown for both modes as default
            _forCasualMode = _forNinjaMode = true;
        }
        else
        {
            // These are substring checks, so "Casual,Ninja" enables both modes and a value that
            // names neither disables both.
            _forCasualMode = levelMode.Contains("Casual");
            _forNinjaMode = levelMode.Contains("Ninja");
        }

        _actionRawData = xmlNode.InnerXml;
    }

    public int level { get { return _level; } }
    public bool forCasualMode { get { return _forCasualMode; } }
    public bool forNinjaMode { get { return _forNinjaMode; } }
    public TutorialType type { get { return _type; } }
    public bool alwaysShow { get { return _alwaysShow; } }

    public TutorialAction[] actions
    {
        get
        {
            // CreateAction runs on the first read. A null result, from missing raw data or no
            // child nodes, is not kept, so it reruns on every later read.
            if (_actions == null)
            {
                _actions = CreateAction();
            }
            return _actions;
        }
    }

    public TutorialLevelData levelData { get { return _levelData; } }

    /// <summary>
    /// Creates the array of actions from raw xml text.
    /// </summary>
    /// <returns>The action.</returns>
    public TutorialAction[] CreateAction()
    {
        if (string.IsNullOrEmpty(_actionRawData)) return null;
        var xmlDoc = new XmlDocument();
        // The inner XML can hold several sibling elements, so it is wrapped in a root element to
        // load as one document.
        xmlDoc.LoadXml("<root>" + _actionRawData + "</root>");
        XmlNodeList childNodes = xmlDoc.DocumentElement.ChildNodes;
        var size = childNodes.Count;
        if (size == 0) return null;
        var actions = new TutorialAction[size];
        for (int i = 0; i < size; i++)
        {
            var node = childNodes[i];
            // Every child needs a type attribute, while asset is optional and stays null when
            // absent.
            string type = node.Attributes.GetNamedItem("type").Value;
            var assetNode = node.Attributes.GetNamedItem("asset");
            string asset = assetNode != null ? assetNode.Value : null;
            var rawdata = node.InnerXml;

            // Types other than Slash, Wait and Bonus leave their slot null in the returned array.
            if (type == "Slash")
            {
                string[] data = rawdata.Split(',');
                // Slash data has five comma fields: two invariant-culture floats per vector and a
                // flag that is true only for exactly "true". For example, "0.5,0.2,1,0,true" gives
                // (0.5,0.2), (1,0) and true.
                actions[i] = new TutorialSlashAction(new Vector2(float.Parse(data[0], CultureInfo.InvariantCulture), float.Parse(data[1], CultureInfo.InvariantCulture)), new Vector2(float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture)), data[4] == "true" ? true : false, asset);
            }
            else if (type == "Wait")
            {
                actions[i] = new TutorialWaitAction(float.Parse(rawdata, CultureInfo.InvariantCulture), asset);
            }
            else if (type == "Bonus")
            {
                actions[i] = new TutorialBonusAction(Bonus.GetType(rawdata), asset);
            }
        }
        return actions;
    }

    public void SetLevelRawData(string rawData)
    {
        _levelData = new TutorialLevelData(rawData);
    }
}
