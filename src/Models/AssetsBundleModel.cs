/*
 * Plain string fields that JSONObjectDeserializer fills from same-named payload keys.
 */
using UnityEngine;

namespace Models {
	public class AssetsBundleModel {
		public string asset_filename;
		public string asset_url;
		public string asset_version;
	}
}
