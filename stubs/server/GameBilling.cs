// Stands in for the game server's billing calls. Nothing is paid here: every purchase is kept in
// <data>/accounts/<id>/purchases.json and answered as not redeemed (amount -1) unless a test's own MarkPurchasePaid call,
// which no HTTP call reaches, has set that order as paid; a paid order is redeemed once.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public class Purchase
	{
		public string orderId, product_id, type, platform, purchaseTime;
		public int amount;
		public bool redeemed;
	}

	public partial class StandInServer
	{
		readonly Dictionary<string, int> paidOrders = new Dictionary<string, int>();

		public void MarkPurchasePaid(string orderId, int amount)
		{
			lock (gate)
				paidOrders[orderId] = amount;
		}

		string PurchaseItems(string platform)
		{
			JsonArray items = new JsonArray();
			foreach (Dictionary<string, string> t in ReadTable("Treasury"))
				items.Add(new JsonObject { ["name"] = Cell(t, "productIdentifier"), ["description"] = Cell(t, "displayName"),
					["quantity"] = int.Parse(Cell(t, "amount") ?? "0"), ["price"] = double.Parse(Cell(t, "effectivePriceForMaxPurchaseRule") ?? "0",
					System.Globalization.CultureInfo.InvariantCulture), ["platform"] = platform });
			return items.ToJsonString();
		}

		string Redeem(Account me, string orderId, string productId, string purchaseTime, string platform)
		{
			if (string.IsNullOrEmpty(orderId) || string.IsNullOrEmpty(productId))
				return Error("orderId and product_id are required");
			Dictionary<string, string> product = ReadTable("Treasury").FirstOrDefault(t => Cell(t, "productIdentifier") == productId);
			if (product == null)
				return Error("unknown product " + productId);
			List<Purchase> purchases = Purchases(me);
			Purchase p = purchases.FirstOrDefault(x => x.orderId == orderId);
			if (p == null)
				purchases.Add(p = new Purchase { orderId = orderId, product_id = productId, purchaseTime = purchaseTime, platform = platform,
					type = Cell(product, "currencyType") == "BRICKS" ? "gems" : "coins", amount = int.Parse(Cell(product, "amount") ?? "0") });
			int paid;
			bool redeemNow = !p.redeemed && paidOrders.TryGetValue(orderId, out paid);
			if (redeemNow)
				p.redeemed = true;
			SavePurchases(me, purchases);
			return RedemptionJson(p, redeemNow);
		}

		string RedeemPaid(Account me)
		{
			List<Purchase> purchases = Purchases(me);
			JsonArray list = new JsonArray();
			foreach (Purchase p in purchases.Where(x => !x.redeemed && paidOrders.ContainsKey(x.orderId)))
			{
				p.redeemed = true;
				list.Add(JsonNode.Parse(RedemptionJson(p, true)));
			}
			SavePurchases(me, purchases);
			return list.ToJsonString();
		}

		string RedemptionJson(Purchase p, bool redeemedNow)
		{
			return new JsonObject { ["error"] = null, ["redeemed"] = redeemedNow, ["type"] = p.type,
				["amount"] = redeemedNow ? paidOrders[p.orderId] : -1.0 }.ToJsonString();
		}

		List<Purchase> Purchases(Account me)
		{
			string path = Path.Combine(AccountDir(me.id), "purchases.json");
			return File.Exists(path) ? JsonSerializer.Deserialize<List<Purchase>>(File.ReadAllText(path), jsonOptions) : new List<Purchase>();
		}

		void SavePurchases(Account me, List<Purchase> purchases)
		{
			File.WriteAllText(Path.Combine(AccountDir(me.id), "purchases.json"), JsonSerializer.Serialize(purchases, jsonOptions));
		}

		static string Cell(Dictionary<string, string> row, string column)
		{
			string v;
			return row.TryGetValue(column, out v) && v != "" ? v : null;
		}
	}
}
