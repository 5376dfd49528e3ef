/*
 * Base shop entry with id, title, description, price, currency and reward type, set in the
 * constructor. IsValid needs a currency and a reward other than NONE, a title and description not
 * equal to string.Empty and a price of zero or more, so a free entry is valid. Subclasses fix the
 * reward type and extend IsValid by requiring base.IsValid plus their own checks.
 */
namespace Models
{
	public class ShopData
	{
        public ShopData(string p_id, string p_title, string p_description , int p_price, CurrencyEnum p_currency, RewardsType p_reward) {
		    ID = p_id;
            Title = p_title;
            Description = p_description;
            Price = p_price;
            Currency = p_currency;
            Reward = p_reward;
        }

        public string ID { get; protected set; }
        public string Title { get; protected set; }
        public string Description { get; protected set; }
        public int Price { get; protected set; }
        public CurrencyEnum Currency { get; protected set; }
        public RewardsType Reward { get; protected set; }

		public virtual bool IsValid {
            get {
                return  Currency != CurrencyEnum.NONE &&
						Reward != RewardsType.NONE &&
                        Title != string.Empty &&
                        Description != string.Empty &&
                        Price >= 0;
            }
        }
	}
}
