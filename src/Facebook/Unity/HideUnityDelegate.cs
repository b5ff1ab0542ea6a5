/*
 * Callback told whether Unity is shown, as a single boolean.
 */
namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
