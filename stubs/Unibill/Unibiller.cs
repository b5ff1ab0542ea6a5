// Stand-in for the Unibill billing plug-in: Unibiller, PurchasableItem, UnibillState and
// Unibill.PurchaseEvent / PurchaseFailedEvent. No store is here: the biller initialises with the
// items it is given, else with the ids in the inventory file Resources/UnibillInventory (a JSON
// list of {"id"}; no store, so no prices), else with none; a purchase answers failed (unpaid).
// Only a test's own call (TestCompletePurchase) makes a purchase succeed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public class PurchasableItem
{
	public PurchasableItem(string id, decimal priceInLocalCurrency, string localizedPriceString, string isoCurrencySymbol)
	{
		Id = id;
		this.priceInLocalCurrency = priceInLocalCurrency;
		this.localizedPriceString = localizedPriceString;
		this.isoCurrencySymbol = isoCurrencySymbol;
	}

	public string Id { get; private set; }
	public decimal priceInLocalCurrency { get; private set; }
	public string localizedPriceString { get; private set; }
	public string isoCurrencySymbol { get; private set; }
}

namespace Unibill
{
	public class PurchaseEvent
	{
		public PurchaseEvent(PurchasableItem item, string receipt, string transactionId)
		{
			PurchasedItem = item;
			Receipt = receipt;
			TransactionId = transactionId;
		}

		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }
		public string TransactionId { get; private set; }
	}

	public class PurchaseFailedEvent
	{
		public PurchaseFailedEvent(PurchasableItem item, string reason)
		{
			PurchasedItem = item;
			Reason = reason;
		}

		public PurchasableItem PurchasedItem { get; private set; }
		public string Reason { get; private set; }
	}
}

public static class Unibiller
{
	static List<PurchasableItem> items = new List<PurchasableItem>();
	static int transactionCount;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<Unibill.PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseDeferred;

	public static bool Initialised { get; private set; }

	public static void Initialise(IList<PurchasableItem> runtimeItems = null)
	{
		items = runtimeItems != null ? new List<PurchasableItem>(runtimeItems) : LoadInventory();
		Initialised = true;
		if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
	}

	static List<PurchasableItem> LoadInventory()
	{
		var file = Resources.Load<TextAsset>("UnibillInventory");
		var list = new List<PurchasableItem>();
		if (file == null || string.IsNullOrEmpty(file.text)) return list;
		using (var doc = JsonDocument.Parse(file.text))
		{
			foreach (var e in doc.RootElement.EnumerateArray())
				list.Add(new PurchasableItem(e.GetProperty("id").GetString(), 0, string.Empty, string.Empty));
		}
		return list;
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return items.FirstOrDefault(i => i.Id == id);
	}

	/// <summary>No store: the purchase fails at once, unpaid.</summary>
	public static void initiatePurchase(PurchasableItem item, string developerPayload = "")
	{
		if (onPurchaseFailed != null) onPurchaseFailed(new Unibill.PurchaseFailedEvent(item, "No store"));
	}

	/// <summary>Test-only: completes a purchase of the item with this id as a store would. The game
	/// never calls this.</summary>
	public static void TestCompletePurchase(string id, string receipt)
	{
		var item = GetPurchasableItemById(id) ?? new PurchasableItem(id, 0, string.Empty, string.Empty);
		if (onPurchaseCompleteEvent != null)
			onPurchaseCompleteEvent(new Unibill.PurchaseEvent(item, receipt, "test-" + (++transactionCount)));
	}
}
