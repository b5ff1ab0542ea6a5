/*
 * Converts a name into a TutorialType by enum parsing, and logs a warning and returns None
 * whenever the parse throws.
 */
using System;
using UnityEngine;
using Ixtefen;

public class Tutorial
{
    public static TutorialType GetType(string type)
    {
        TutorialType tutType = TutorialType.None;
        try
        {
            tutType = (TutorialType)Enum.Parse(typeof(TutorialType), type);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Undefined Tutorial Type: " + type + " - Message: " + e.Message);
        }
        return tutType;
    }
}
