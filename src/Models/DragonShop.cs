/*
 * Holds a list of shop entries and an expiry as a long, both set only by the constructor.
 */
using System.Collections.Generic;

namespace Models
{
	public class DragonShop
	{
        public DragonShop(List<ShopData> p_data, long p_expiry) {
            ShopData = p_data;
            ExpiryDate = p_expiry;
		}

        public List<ShopData> ShopData { get; private set; }
        public long ExpiryDate { get; private set; }
	}
}
