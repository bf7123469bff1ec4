using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's outside services behind one name: analytics, in-app purchases through the platform's
/// store, and storage of saved data on this device.
/// </summary>
public static class ApiManager
{
	/// <summary>
	/// Tracks the game's events; each is written to the log.
	/// </summary>
	public static class AnalyticsAPI
	{
		public static void Track(string eventName)
		{
			Debug.Log("AnalyticsAPI; Track; " + eventName);
		}

		public static void Track(string eventName, float value)
		{
			Debug.Log("AnalyticsAPI; Track; " + eventName + " = " + value);
		}

		public static void Track(string eventName, Dictionary<string, object> data)
		{
			string fields = string.Empty;
			if (data != null) {
				foreach (KeyValuePair<string, object> pair in data) {
					fields += " " + pair.Key + "=" + pair.Value;
				}
			}
			Debug.Log("AnalyticsAPI; Track; " + eventName + fields);
		}

		public static void TrackGender(string gender)
		{
			Debug.Log("AnalyticsAPI; TrackGender; " + gender);
		}
	}

	/// <summary>
	/// Buys the battle coin packs through the platform's store (AppStore).
	/// </summary>
	public static class PurchaseAPI
	{
		public delegate void InitCompletedDelegate(bool success);
		public static InitCompletedDelegate OnInitCompleted;

		public delegate void BuyCompletedDelegate(bool success, string productId, string receipt, string signature);
		public static BuyCompletedDelegate OnBuyCompleted;

		public delegate void RateCompletedDelegate(string reason);
		public static RateCompletedDelegate OnRateCompleted;

		private static List<string> _productIds = new List<string>();

		/// <summary>
		/// Registers the products the store sells; their prices are then known to GetProductPrice.
		/// The key is the store's licence key where a platform asks for one.
		/// </summary>
		public static void Init(List<string> productIds, string key)
		{
			_productIds = new List<string>(productIds);
			Debug.Log("PurchaseAPI; Init; products = " + string.Join(",", _productIds.ToArray()));
			if (OnInitCompleted != null) {
				OnInitCompleted(true);
			}
		}

		/// <summary>
		/// The store's price of a registered product, empty for one it does not sell.
		/// </summary>
		public static string GetProductPrice(string productId)
		{
			return _productIds.Contains(productId) ? AppStore.GetPrice(productId) : string.Empty;
		}

		public static void BuyProduct(string productId)
		{
			AppStore.Buy(productId, BuyCompleted);
		}

		private static void BuyCompleted(bool paid, string productId, string receipt, string signature)
		{
			Debug.Log("PurchaseAPI; BuyCompleted; productId = " + productId + ", paid = " + paid);
			if (OnBuyCompleted != null) {
				OnBuyCompleted(paid, productId, receipt, signature);
			}
		}
	}

	/// <summary>
	/// Saved data by key, kept in PlayerPrefs. LoadData reports a key's data through OnDataLoaded;
	/// a key with no data is not reported.
	/// </summary>
	public static class StorageAPI
	{
		public delegate void DataLoadedDelegate(string key, string value);
		public static DataLoadedDelegate OnDataLoaded;

		public static void SaveData(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}

		public static void LoadData(string key)
		{
			if (HasData(key) && OnDataLoaded != null) {
				OnDataLoaded(key, PlayerPrefs.GetString(key));
			}
		}

		public static bool HasData(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		public static void ResetData(string key)
		{
			PlayerPrefs.DeleteKey(key);
			PlayerPrefs.Save();
		}
	}
}
