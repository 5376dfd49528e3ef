/*
 * Parses a server response whose payload key holds an array. Each element becomes a model through
 * JSONObjectDeserializer, and the models are returned in array order.
 */
using System.Collections.Generic;

using Models;

public class ServerModelDeserializer {
	public ServerModelDeserializer() {}

	public static List<AssetsBundleModel> ParseAssetsBundleData(string json) {
		JSONObject jObject = new JSONObject(json);
		JSONObject payload = jObject["payload"];

		List<AssetsBundleModel> abmList = new List<AssetsBundleModel>();
		// An empty payload array gives an empty list.
		foreach(JSONObject jo in payload.list) {
			AssetsBundleModel assetModel = JSONObjectDeserializer.Deserialize<AssetsBundleModel>(jo);
			abmList.Add(assetModel);
		}

		return abmList;
	}

	public static List<PlayerItemModel> ParsePlayerItemData(string json) {
		JSONObject jObject = new JSONObject(json);
		JSONObject payload = jObject["payload"];

		List<PlayerItemModel> pimList = new List<PlayerItemModel>();
		// This is the same payload-array walk as ParseAssetsBundleData, producing PlayerItemModel
		// entries.
		foreach(JSONObject jo in payload.list) {
			PlayerItemModel item = JSONObjectDeserializer.Deserialize<PlayerItemModel>(jo);
			pimList.Add(item);
		}

		return pimList;
	}
}
