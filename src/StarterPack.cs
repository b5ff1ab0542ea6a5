/// <summary>
/// Store ids of the starter pack offers: one per offer (the first and the second), and the full
/// price item shown struck through beside them.
/// </summary>
public static class StarterPack
{
	public static readonly string[] purchaseKeys = { "starterpack_1", "starterpack_2" };
	public static readonly string oldPricePurchaseKey = "starterpack_full_price";
}
