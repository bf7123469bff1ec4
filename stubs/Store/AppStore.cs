// Stand-in for the platform's app store (in-app billing) that ApiManager.PurchaseAPI buys through. A plain
// store: every purchase is answered unpaid (cancelled, no receipt). Only a test's own call to
// PayNextPurchase makes the next purchase succeed; no setting does. A product's price is the one listed
// for it with SetPrice. No store service is called.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppStore
{
	static readonly Dictionary<string, string> _prices = new Dictionary<string, string>();
	static bool _payNext;
	static int _orders;

	/// <summary>Lists a product's price, as the store's own catalogue would.</summary>
	public static void SetPrice(string productId, string price) { _prices[productId] = price; }

	/// <summary>The listed price, or an empty string for a product the store does not list.</summary>
	public static string GetPrice(string productId)
	{
		string price;
		return productId != null && _prices.TryGetValue(productId, out price) ? price : string.Empty;
	}

	/// <summary>
	/// Buys a product; before the next frame the store answers done(paid, productId, receipt, signature).
	/// Unpaid: (false, productId, null, null). Paid: a JSON receipt with orderId and productId.
	/// </summary>
	public static void Buy(string productId, Action<bool, string, string, string> done)
	{
		bool paid = _payNext;
		_payNext = false;
		string receipt = null, signature = null;
		if (paid)
		{
			JSONObject json = new JSONObject();
			json.AddField("orderId", "test-order-" + (++_orders));
			json.AddField("productId", productId);
			receipt = json.ToString();
			signature = string.Empty;
		}
		Debug.Log("AppStore; Buy; productId = " + productId + ", paid = " + paid);
		Engine.Post(() => done(paid, productId, receipt, signature));
	}

	/// <summary>For a test: the next purchase is paid.</summary>
	public static void PayNextPurchase() { _payNext = true; }
}
