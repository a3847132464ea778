// Stand-in for the billing SDK (IAP.StoreManager). No store is reachable, so nothing is paid:
// every check answers unpaid. Nothing here records a purchase; only the tests do, from their own code.
using System;
using System.Collections.Generic;
using ParkingGame;

namespace IAP
{
	public class StoreManager
	{
		private static StoreManager instance;

		public static StoreManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new StoreManager();
				}
				return instance;
			}
		}

		private readonly HashSet<IAPItemID> purchased = new HashSet<IAPItemID>();

		public event Action<string> InAppPurchuaseSuccess;

		public bool ItemPurchuaseCheck(IAPItemID item)
		{
			return purchased.Contains(item);
		}

		// The game's items have no bundles, so an item depends on nothing but itself.
		public bool ItemOrDependenciesPurchaseCheck(IAPItemID item)
		{
			return ItemPurchuaseCheck(item);
		}
	}
}
