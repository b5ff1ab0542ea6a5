/*
 * Declares a ScriptableObject asset type that has no fields of its own.
 */
using UnityEngine;

public class iSlashSettings : ScriptableObject
{

}
