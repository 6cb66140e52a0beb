// Stand-in for Unity's in-app purchasing service (UnityEngine.Purchasing): the types IAP names; no store is ever initialized, so nothing can be bought.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum AppStore
	{
		NotSpecified,
		GooglePlay,
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IGooglePlayStoreExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; }
	}

	public class Product
	{
		public bool availableToPurchase { get; }
		public ProductMetadata metadata { get; } = new();
	}

	public class ProductCollection
	{
		readonly Dictionary<string, Product> productById = new();

		public Product WithID(string id) => productById.TryGetValue(id, out var product) ? product : null;
	}

	/// <summary>The purchasing module of a desktop player: no particular store.</summary>
	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new();

		public static StandardPurchasingModule Instance() => instance;

		public AppStore appStore => AppStore.NotSpecified;
	}
}
