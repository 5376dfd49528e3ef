using System;

namespace Models
{
	public class ShopDataPet : ShopData
	{
        public ShopDataPet (string p_id, string p_title, string p_description, int p_price, CurrencyEnum p_currency, string p_petID) 
								: base(p_id, p_title, p_description, p_price, p_currency, RewardsType.PET) {
			// Keeps the text before the first '^': "abc^2" gives "abc", text without '^' is kept
			// whole, and an empty id fails IsValid; a null id throws here.
			PetID = p_petID.Split('^')[0];
        }

		public string PetID { get; private set; }
		public PetDetails PetDetails { get; private set; }

		public void SetPetDetails(PetDetails p_pet) {
			this.PetDetails = p_pet;
		}

		public override bool IsValid {
            get {
				return base.IsValid && PetID != string.Empty;
            }
        }
	}
}
