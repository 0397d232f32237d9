/*
 * Sells and restores consumable store products through Unity IAP, checking each receipt with the
 * game server before granting items. Initialize runs once per success: internet check, auth, store
 * setup with a timeout, copying store prices into app products, then consuming any product that
 * still holds a receipt. Purchase reuses that chain, starts a store purchase, waits for the
 * IStoreListener callback, and runs the same Consume pipeline. Pending is stored in PlayerPrefs,
 * so an unfinished purchase is still visible after a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Database;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
	IStoreController controller;
	
	public bool Initialized { get; private set; }
	
	/// <summary>
	/// Set true when Purchase starts and cleared when Initialize or a purchase succeeds; if a
	/// purchase fails, it stays true while any product still holds a receipt.
	/// </summary>
	public bool Pending
	{
		get
		{
			return PlayerPrefs.GetInt("PurchaseManager.Pengind", 0) != 0;
		}
		private set
		{
			PlayerPrefs.SetInt("PurchaseManager.Pengind", value ? 1 : 0);
		}
	}
	
	/// <summary>
	/// Caches the chain so callers share one promise; it is set back to null on failure so the next
	/// call retries from the start.
	/// </summary>
	Promise init;
	
	public Promise Initialize()
	{
		if (init == null)
		{
			App.Log(this, "Initialize#Begin");
			
			init = App.ServerManager.HasInternet().Then(App.ServerManager.Auth)
					.Then(InitUnityIAP).Then(InitParse).Then(InitRestore)
					.Then(delegate()
					{
						App.Log(this, "Initialize#Success");
						Initialized = true;
						Pending = false;
					}, (e) =>
					{
						App.LogException(this, e);
						App.Log(this, "Initialize#Fail");
						init = null;
						throw e;
					});
			
		}
		return init;
	}
	
	/// <summary>
	/// Created once and settled only by OnInitialized or OnInitializeFailed; each caller gets its
	/// own timed promise that forwards the outcome.
	/// </summary>
	Promise initUnityIAP;
	
	Promise InitUnityIAP()
	{
		App.Log(this, "Initialize#UnityIAP");
		// A stored controller means the store already initialized.
		if (controller != null)
		{
			return Promise.Resolved(true);
		}
		if (initUnityIAP == null)
		{
			initUnityIAP = new Promise();
			
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Products without a store ID are skipped, and Distinct registers a store ID only once
			// even when several app products share it.
			var ids = App.Data.Products.Where(x => !string.IsNullOrEmpty(x.StoreID)).Select(x => x.StoreID)
					.Distinct();
			foreach (var x in ids)
			{
				builder.AddProduct(x, ProductType.Consumable);
			}
			
			UnityPurchasing.Initialize(this, builder);
		}
		
		var outPromise = new Promise();
		StartCoroutine(InitUnityIAPTimeout(5.0f, outPromise));
		return outPromise;
	}

	/// <summary>
	/// Polls once per real-time second until the store settles or more than timeout seconds have
	/// passed. With timeout 5 and no store callback, the elapsed-time check first exceeds 5 on
	/// about the sixth check, and the promise is then rejected.
	/// </summary>
	IEnumerator InitUnityIAPTimeout(float timeout, Promise promise)
	{
		var time = Time.time;
		while (true)
		{
			var breakByInit = !initUnityIAP.keepWaiting;
			var breakByTimeout = (Time.time - time) > timeout;
			if (breakByInit || breakByTimeout)
			{
				break;
			}
			
			App.Log(this, "Wait for 1 sec");
			yield return new WaitForSecondsRealtime(1.0f);
		}
		// A timeout rejects only this caller's promise; initUnityIAP is kept, so a store callback
		// that arrives later can still satisfy a later call.
		if (initUnityIAP.keepWaiting)
		{
			promise.Reject(new Exception("Initialize#UnityIAP Timeout"));
		}
		else
		{
			initUnityIAP.Then(promise.Fulfill, promise.Reject);
		}

	}
	
	void IStoreListener.OnInitialized(IStoreController store, IExtensionProvider a)
	{
		// InitParse, InitRestore, BuyInitiate and the confirm steps all use this controller.
		controller = store;
		initUnityIAP.Fulfill();
	}

	void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
	{
		initUnityIAP.Reject(new Exception("InitializationFailureReason = " + error));
	}
	
	Promise InitParse()
	{
		App.Log(this, "Initialize#Parse");
		// Copies each store product's price into every matching entry among the products, the
		// offer products and the strongbox product.
		foreach (var product in controller.products.all)
		{
			CopyProductInfo(product, App.Data.Products);
			CopyProductInfo(product, App.Data.Offers.Select(x => x.Product));
			CopyProductInfo(product, new[] {App.Data.Setting.StrongboxProduct});
		}
		return null;
	}
	
	void CopyProductInfo(Product productFrom, IEnumerable<AppProduct> possibleMatches)
	{
		foreach (var productTo in possibleMatches.Where(x => x.StoreID == productFrom.definition.id))
		{
			productTo.StoreCurrency = productFrom.metadata.isoCurrencyCode;
			// Rounds to two decimals, so 0.994 becomes "0.99", formatted with the current culture.
			productTo.StoreCost = Math.Round(productFrom.metadata.localizedPrice, 2).ToString();
		}
	}

	/// <summary>
	/// A product that still has a receipt was never confirmed; each one is consumed, and any
	/// failure is swallowed so initialization still completes.
	/// </summary>
	Promise InitRestore()
	{
		var failures = controller.products.all.Where(p => p.hasReceipt).ToArray();
		var promises = failures.Select(x => Consume(x)).ToArray();
		return Promise.All(promises).Then(() => { }, (e) => { });
	}

	Promise Consume(Product product)
	{
		App.Log(this, "Consume: {0}", product.definition.storeSpecificId);
		// Catch sits after validation, so it can turn a rejection from create or validate into a
		// consumable; confirm runs only on that consumable or a validated one.
		return Promise.Resolved(product)
			.Then(ConsumeCreate)
			.Then(ConsumeValidate)
			.Catch(ConsumeRecovery)
			.Then(ConsumeConfirm)
			.Then(delegate()
			{
				App.Log(this, "Consume#Success");
			}, (e) =>
			{
				App.LogException(this, e);
				App.Log(this, "Consume#Fail");
				throw e;
			});
	}
	
	public class Consumable
	{
		public Product Product;
		public AppProduct AppProduct;
	}
	
	Consumable ConsumeCreate(Product product)
	{
		App.Log(this, "Consume#Create");
		// Only App.Data.Products is searched; the first entry whose StoreID equals the
		// store-specific ID wins.
		var consumable = App.Data.Products.FirstOrDefault(x => x.StoreID == product.definition.storeSpecificId);
		if (consumable == null)
		{
			throw new Exception("Product with id = " + product.definition.storeSpecificId + " not found");
		}
		return new Consumable()
		{
			Product = product,
			AppProduct = consumable
		};
	}
	
	Promise ConsumeValidate(Consumable consumable)
	{
		App.Log(this, "Consume#Validate " + consumable.Product.definition.storeSpecificId);
		
		// Flat key/value pairs, the format Post expects.
		var data = new string[] {
			"receipt", consumable.Product.receipt,
			"currency", consumable.AppProduct.StoreCurrency,
			"cost", consumable.AppProduct.StoreCost,
		};
		return App.ServerManager.PostValidate(data).Then(delegate(string response)
		{
			var r = JsonUtility.FromJson<ValidateResponse>(response);
			if (!r.ok)
			{
				// Carries the server's code to ConsumeRecovery.
				throw new ValidateException(consumable, r.code, r.error);
			}
			return consumable;
		});
	}

	/// <summary>
	/// Code 2 confirms the pending purchase in the store but still rethrows, so no items are
	/// granted. Code 3 returns the consumable, so ConsumeConfirm grants its items and confirms it.
	/// Any other code or exception type is rethrown.
	/// </summary>
	Consumable ConsumeRecovery(Exception e)
	{
		if (e is ValidateException)
		{
			var ex = (ValidateException)e;
			if (ex.Code == 2)
			{
				App.LogWarning(this, "Consume#BadReciept");
				controller.ConfirmPendingPurchase(ex.Product.Product);
			}
			else if (ex.Code == 3)
			{
				App.LogWarning(this, "Consume#Dublicate");
				return ex.Product;
			}
		}
		throw e;
	}

	Promise ConsumeConfirm(Consumable consumable)
	{
		App.Log(this, "Consume#Confirm " + consumable.Product.definition.storeSpecificId);
		// Items are added before the store confirmation and the save task that follow.
		foreach (var x in consumable.AppProduct.Items)
		{
			var itemEntry = App.User.GetItem(x.ID);
			itemEntry.Amount += x.Amount;
		}
		
		controller.ConfirmPendingPurchase(consumable.Product);
		App.Do(new SaveTask(false));
		return Promise.Resolved(consumable);
	}
	
	[Serializable]
	struct Validate {
		public ValidateResponse response;
	}

	[Serializable]
	struct ValidateResponse
	{
		public bool ok;
		public int code;
		public string error;
	}

	Promise buy;
	Promise buyInitiate;
	
	/// <summary>
	/// Allows one purchase at a time; a second call while one runs gets a promise rejected with
	/// null.
	/// </summary>
	bool buyInProgress;
	
	public Promise Purchase(AppProduct product)
	{
		if (buyInProgress)
		{
			return Promise.Rejected(null);
		}
		Pending = true;
		buyInProgress = true;
		
		// Shared with BuyInitiate, BuyConsume and the success handler, which reads buyProduct set
		// by BuyInitiate.
		buyAppProduct = product;
		buy = Initialize()
			.Then(App.ServerManager.HasInternet)
			.Then(BuyInitiate).Then(BuyConsume)
			.Then(delegate()
			{
				App.Log(this, "Buy#Success");
				Pending = false;
				buyInProgress = false;
				return buyProduct;
			},
			(e) =>
			{
				App.LogException(this, e);
				App.Log(this, "Buy#Fail");
				// |= never clears the flag here; it becomes or stays true when a receipt remains,
				// so a later restore can handle it.
				Pending |= (controller != null && controller.products.all.Any(x => x.hasReceipt));
				buyInProgress = false;
				throw e;
			});
		return buy;
	}

	[Serializable]
	struct Payload
	{
		public string userId;
		public string currency;
		public string amount;
	}

	Product buyProduct;
	AppProduct buyAppProduct;
	
	public Promise BuyInitiate()
	{
		App.Log(this, "Buy#Initiate");
		
		buyProduct = controller.products.WithID(buyAppProduct.StoreID);
		if (buyProduct == null)
		{
			throw new Exception("Product not found: " + buyAppProduct.ID);
		}
		if (!buyProduct.availableToPurchase)
		{
			throw new System.Exception("Product is not available: " + buyProduct.definition.storeSpecificId);
		}
		// An older receipt for the same product is confirmed before a new purchase starts.
		if (buyProduct.hasReceipt)
		{
			App.Log(this, "Buy#ConfirmPendingPurchase: " + buyProduct.definition.storeSpecificId);
			controller.ConfirmPendingPurchase(buyProduct);
		}
		
		// Sent as the payload argument of InitiatePurchase.
		var json = JsonUtility.ToJson(new Payload()
		{
			userId = App.ServerManager.Session.UserID, 
			currency = buyProduct.metadata.isoCurrencyCode,
			amount = buyProduct.metadata.localizedPrice.ToString()
		});
		
		// Settled by ProcessPurchase or OnPurchaseFailed.
		buyInitiate = new Promise();
		controller.InitiatePurchase(buyProduct, json);
		return buyInitiate;
	}

	/// <summary>
	/// Returning Pending leaves every transaction open until ConfirmPendingPurchase is called. A
	/// purchase that arrives while no buy is running keeps its receipt for InitRestore.
	/// </summary>
	PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
	{
		if (buyInProgress)
		{
			buyInitiate.Fulfill();
		}
		return PurchaseProcessingResult.Pending;
	}

	void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		buyInitiate.Reject(new PurchaseException(p));
	}

	public Promise BuyConsume()
	{
		App.Log(this, "Buy#Consume");
		// Uses buyProduct as set by BuyInitiate.
		return Consume(buyProduct);
	}
}
