/*
 * Holds one leaderboard row: rank, name and score from the constructor, plus account details,
 * reward counts and a title.
 */
using System;

public class LeaderPlayer
{
	public Models.CharacterAccountDetails CharaAccountData;

	public int Rank;
	public string CharaName;
	public int Score;

	public int AmountOfPgcReward;
	public int AmountOfSocialPoint;

	public string Title = System.String.Empty;

	public LeaderPlayer(int p_rank,string p_name,int p_score)
	{
		CharaAccountData = new Models.CharacterAccountDetails();

		Rank = p_rank;
		CharaName = p_name;
		Score = p_score;
	}

	public override string ToString() 
	{
		// Reads exp from the account details object that the constructor creates.
		return base.ToString() + System.String.Format("Rank: {0}, Chara name:{1} , score: {2}, exp: {3}", Rank,  CharaName ,Score, CharaAccountData.exp);
	}
}
