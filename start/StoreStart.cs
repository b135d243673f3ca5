// Sets up the store stand-in as the store's console lists the game's products: each shop article
// sold for real money (one with an external product id), at the price its template gives in cents,
// in US dollars.
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Purchasing;

public static class StoreStart
{
	public static void Start()
	{
		string templates = Path.Combine(Application.streamingAssetsPath, "Templates");
		foreach (string file in Directory.GetFiles(templates, "ShopArticleTemplate.json", SearchOption.AllDirectories))
		{
			using (JsonDocument articles = JsonDocument.Parse(File.ReadAllText(file)))
			{
				foreach (JsonElement article in articles.RootElement.EnumerateArray())
				{
					string productId = article.GetProperty("externalProductId").GetString();
					if (!string.IsNullOrEmpty(productId))
					{
						UnityPurchasing.SetCatalogPrice(productId, article.GetProperty("price").GetInt32() / 100m);
					}
				}
			}
		}
	}
}
