/*
 * Keeps a per-player, first-in first-out queue of log-event requests that survives restarts. The
 * in-memory list is mirrored by an XML document whose "Queue" root holds one "r" child with each
 * request's JSON, in the same order. Every Add or Pop rewrites the file through UserDataIO.
 */
using System.Collections.Generic;
using System.Xml;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

public class UserDurableRequestQueue
{
    string _playerId;
    XmlDocument xmlDoc;
    XmlNode rootNode;
    List<ISRequests.BKLogEventRequest> queue = new List<ISRequests.BKLogEventRequest>(3);

    public UserDurableRequestQueue(string playerId) 
    {
        _playerId = playerId;
        // With no id, nothing is loaded and the queue starts empty.
        if (!string.IsNullOrEmpty(playerId))
            Load(playerId);
    }

    public string playerId
    {
        get { return _playerId; }
    }

    public void ChangePlayerId(string playerId)
    {
        if (_playerId == playerId)
            return;
        string oldPlayerId = _playerId;
        _playerId = playerId;

        string oldFilename = GetFilename(oldPlayerId);
        string newFilename = GetFilename(playerId);
        // Renaming the file keeps queued requests under the new id, and the in-memory queue is
        // kept as it is.
        if (Ixtefen.FileUtils.IsFileExists(oldFilename))
            UserDataIO.RenameFile(oldFilename, newFilename);
    }

    public void Add(ISRequests.BKLogEventRequest request)
    {
        // The document is created lazily, since an id with no saved file leaves it null.
        if (xmlDoc == null)
            CreateXMLDoc();

        queue.Add(request);
        AppendValueToParent(rootNode, "r", request.JSONString);
        Save();
    }

    public ISRequests.BKLogEventRequest Pop()
    {
        if (queue.Count == 0)
            return null;

        var request = queue[0];
        queue.RemoveAt(0);

        if (rootNode != null)
        {
            // The first child matches queue[0], as both are appended in the same order.
            var node = rootNode.ChildNodes[0];
            rootNode.RemoveChild(node);
            Save();
        }
        return request;
    }

    public int Count()
    {
        return queue.Count;
    }

    private void CreateXMLDoc()
    {
        if (xmlDoc != null)
            return;

        xmlDoc = new XmlDocument();
        rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "Queue", string.Empty);
        xmlDoc.AppendChild(rootNode);
    }

    private bool Load(string playerId)
    {
        if (string.IsNullOrEmpty(playerId))
            return false;

        // The file name comes from the id stored in the constructor; the parameter is only checked
        // for emptiness.
        string data = UserDataIO.LoadFile(GetFilename(null));
        if (string.IsNullOrEmpty(data))
            return false;

        xmlDoc = new XmlDocument();
        try
        {
            xmlDoc.LoadXml(data);
        }
        catch (System.Exception e)
        {
            Debug.Log("User Durable Request Queue XML Parse Error: " + e);
            // A failed parse leaves no document, so the next Add starts a new one and its save
            // replaces the unreadable file.
            xmlDoc = null;
            return false;
        }

        rootNode = xmlDoc.DocumentElement;

        foreach (XmlNode node in rootNode.ChildNodes)
        {
            string jsonStr = node.InnerText;
            // Each child's text is parsed as JSON into a dictionary that rebuilds the request.
            ISRequests.BKLogEventRequest request = new ISRequests.BKLogEventRequest((IDictionary<string, object>)GSJson.From(jsonStr));
            queue.Add(request);
        }

        return true;
    }

    public void Save()
    {
        if (xmlDoc == null)
            return;

        UserDataIO.SaveFile(xmlDoc.InnerXml, GetFilename(null));
    }

    private void AppendValueToParent(XmlNode parentNode, string nodeName, string value)
    {
        var node = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);	
        node.InnerText = value;
        parentNode.AppendChild(node);
    }

    private string GetFilename(string playerId = null)
    {
        // A null argument falls back to the current id, giving "UserReqQueue_" followed by the
        // stored player id.
        return "UserReqQueue_" + ((playerId == null) ? _playerId : playerId);
    }
}
