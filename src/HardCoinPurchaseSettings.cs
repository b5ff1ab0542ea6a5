/*
 * Hard coin offer parsed by the shared XML constructor, plus a lookup by id.
 */
using System.Xml;

public class HardCoinPurchaseSettings : CoinPurchaseSettings
{
    public HardCoinPurchaseSettings(XmlNode xmlNode) : base(xmlNode) {}

    /// <summary>
    /// Scans in order and returns the first setting whose id equals key, or null when none matches.
    /// </summary>
    static public HardCoinPurchaseSettings GetCoinSettings(HardCoinPurchaseSettings[] settings, string key)
    {
        foreach (var setting in settings)
        {
            if (setting.id == key) return setting;
        }
        return null;
    }
}
