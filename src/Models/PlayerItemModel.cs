/*
 * String fields set by reflection from same-named keys in ParsePlayerItemData.
 */
using UnityEngine;

namespace Models {
	public class PlayerItemModel {
		public string db_id;
		public string item_id;
		public string item_level;
		public string fusion_xp;
	}
}
