// Stand-in for the game's server (friends, gifts, leaderboards); no real game server on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public partial class GameServer
    {
        void AddSocialRoutes()
        {
            Add("GET", "api/friends/approved", "vid,did,offset", KeyKind.None, true, c => A(Others(c.Account.Friends).Skip(c.Int("offset")).Take(100).Select(f => (JsonNode)FriendJson(c.Account, f, true))));
            Add("GET", "api/friends/pending", "vid,did,offset", KeyKind.None, true, c => A(Others(c.Account.Pending).Skip(c.Int("offset")).Take(100).Select(f => (JsonNode)FriendJson(c.Account, f, false))));
            Add("GET", "api/allies/list", "vid,did", KeyKind.None, true, c => O("friends", A(Others(c.Account.Friends).Select(f => (JsonNode)FriendJson(c.Account, f, true))),
                "stranger", A(Strangers(c.Account).Select(f => (JsonNode)FriendJson(c.Account, f, false)))));
            Add("POST", "api/friend/add", "", KeyKind.Session, true, AddFriend);
            Add("POST", "api/friend/approve", "", KeyKind.Session, true, ApproveFriend);
            Add("POST", "api/friend/deny", "", KeyKind.Session, true, DenyFriend);
            Add("POST", "api/friend/remove", "", KeyKind.Session, true, RemoveFriend);
            Add("POST", "api/friend/block", "", KeyKind.Session, true, BlockFriend);
            Add("POST", "api/friend/facebook_multi_add", "", KeyKind.Session, true, c => AddNetworkFriends(c, "facebook_friend_id", a => a.FacebookId));
            Add("POST", "api/friend/weibo_multi_add", "", KeyKind.Session, true, c => AddNetworkFriends(c, "weibo_friend_id", a => a.WeiboId));
            Add("POST", "api/account/send_free_premium_gacha_gift", "", KeyKind.Session, true, SendGift);
            Add("GET", "api/leaderboard/global", "offset,vid,did", KeyKind.None, true, c => LeaderboardJson(c.Account, Accounts.Values, c.Int("offset")));
            Add("GET", "api/leaderboard/local", "vid,did,offset", KeyKind.None, true, c => LeaderboardJson(c.Account, Others(c.Account.Friends).Append(c.Account), c.Int("offset")));
            Add("POST", "api/leaderboard/save_score", "", KeyKind.Session, true, SaveScore);
        }

        IEnumerable<Account> Others(IEnumerable<string> p_ids)
        {
            return p_ids.Where(id => Accounts.ContainsKey(id)).Select(id => Accounts[id]).ToList();
        }

        List<Account> Strangers(Account p_account)
        {
            return Accounts.Values.Where(a => a != p_account && !p_account.Friends.Contains(a.ValladorId) && !p_account.Pending.Contains(a.ValladorId)
                && !a.Pending.Contains(p_account.ValladorId) && !p_account.Blocked.Contains(a.ValladorId) && !a.Blocked.Contains(p_account.ValladorId)).Take(10).ToList();
        }

        // "cooldown" is the friend's assist cool-down in seconds, -1 when the friend can assist.
        JsonObject FriendJson(Account p_account, Account p_friend, bool p_withCooldown)
        {
            JsonObject result = O("vallador_id", p_friend.ValladorId, "device_id", p_friend.DeviceId, "name", p_friend.Name, "character", CharacterJson(p_friend));
            if (p_withCooldown)
            {
                long used;
                long left = p_account.AssistUsed.TryGetValue(p_friend.ValladorId, out used) ? used + Setting("friend_assists_reset_time") - Now : 0;
                result["cooldown"] = N(left > 0 ? left : -1);
            }
            return result;
        }

        Account Target(Call p_call)
        {
            Account target;
            if (!Accounts.TryGetValue(p_call.Get("to_vallador_id"), out target))
            {
                throw new ServerError(305, "Character not found");
            }
            return target;
        }

        void MakeFriends(Account p_a, Account p_b)
        {
            if (p_a.Friends.Count >= p_a.Character.FriendLimit || p_b.Friends.Count >= p_b.Character.FriendLimit)
            {
                throw new ServerError(500, "Friend limit exceeded");
            }
            p_a.Pending.Remove(p_b.ValladorId);
            p_b.Pending.Remove(p_a.ValladorId);
            p_a.Friends.Add(p_b.ValladorId);
            p_b.Friends.Add(p_a.ValladorId);
        }

        // A request from A is listed as pending for B; a request to someone who already asked approves both.
        JsonNode AddFriend(Call p_call)
        {
            Account account = p_call.Account;
            if (p_call.Get("to_vallador_id") == account.ValladorId)
            {
                throw new ServerError(508, "Cannot add yourself");
            }
            Account target = Target(p_call);
            if (target.Blocked.Contains(account.ValladorId) || account.Blocked.Contains(target.ValladorId))
            {
                throw new ServerError(501, "Friend request blocked");
            }
            if (account.Friends.Contains(target.ValladorId))
            {
                throw new ServerError(502, "Already friends");
            }
            if (target.Pending.Contains(account.ValladorId))
            {
                throw new ServerError(505, "Already requested");
            }
            if (account.Pending.Contains(target.ValladorId))
            {
                MakeFriends(account, target);
                return null;
            }
            if (account.Friends.Count >= account.Character.FriendLimit || target.Friends.Count >= target.Character.FriendLimit)
            {
                throw new ServerError(500, "Friend limit exceeded");
            }
            target.Pending.Add(account.ValladorId);
            return null;
        }

        JsonNode ApproveFriend(Call p_call)
        {
            Account target = Target(p_call);
            if (!p_call.Account.Pending.Contains(target.ValladorId))
            {
                throw new ServerError(503, "Friend request missing");
            }
            MakeFriends(p_call.Account, target);
            return null;
        }

        JsonNode DenyFriend(Call p_call)
        {
            if (!p_call.Account.Pending.Remove(Target(p_call).ValladorId))
            {
                throw new ServerError(503, "Friend request missing");
            }
            return null;
        }

        JsonNode RemoveFriend(Call p_call)
        {
            Account target = Target(p_call);
            if (!p_call.Account.Friends.Remove(target.ValladorId))
            {
                throw new ServerError(507, "Not a friend");
            }
            target.Friends.Remove(p_call.Account.ValladorId);
            return null;
        }

        JsonNode BlockFriend(Call p_call)
        {
            Account account = p_call.Account;
            Account target = Target(p_call);
            account.Friends.Remove(target.ValladorId);
            target.Friends.Remove(account.ValladorId);
            account.Pending.Remove(target.ValladorId);
            target.Pending.Remove(account.ValladorId);
            if (!account.Blocked.Contains(target.ValladorId))
            {
                account.Blocked.Add(target.ValladorId);
            }
            return null;
        }

        // Friends from a social network who play are added as friends directly; unknown ids are skipped.
        JsonNode AddNetworkFriends(Call p_call, string p_field, Func<Account, string> p_networkId)
        {
            Account account = p_call.Account;
            foreach (string id in p_call.Numbered(p_field, 0))
            {
                Account other = Accounts.Values.FirstOrDefault(a => a != account && id != string.Empty && p_networkId(a) == id);
                if (other != null && !account.Friends.Contains(other.ValladorId) && !account.Blocked.Contains(other.ValladorId) && !other.Blocked.Contains(account.ValladorId))
                {
                    MakeFriends(account, other);
                }
            }
            return null;
        }

        // A premium gacha gift ticket to a friend, once per gift_cooldown for that friend.
        JsonNode SendGift(Call p_call)
        {
            Account account = p_call.Account;
            Account target = Target(p_call);
            if (!account.Friends.Contains(target.ValladorId))
            {
                throw new ServerError(507, "Not a friend");
            }
            long sent;
            if (account.GiftSent.TryGetValue(target.ValladorId, out sent) && Now < sent + Int(m_catalog["gift_cooldown"]))
            {
                throw new ServerError(506, "Friend in cool down");
            }
            account.GiftSent[target.ValladorId] = Now;
            target.Character.PremiumGachaGiftTicket += Math.Max(1, p_call.Int("amount"));
            target.GiftSenders.Add(account.Name);
            return CurrenciesJson(account);
        }

        // The end of the week's ranking, Monday 00:00 UTC; the week closes at the first call after it.
        public long WeekEnd = NextWeekEnd();

        // The last ended week: its end and its standings by rank (account id, name, score).
        long m_previousWeekEnd;
        List<(string Id, string Name, int Score)> m_previousStandings;

        static long NextWeekEnd()
        {
            DateTime today = DateTime.UtcNow.Date;
            int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            return new DateTimeOffset(today.AddDays(days == 0 ? 7 : days), TimeSpan.Zero).ToUnixTimeSeconds();
        }

        // Once the week has ended, its standings are kept as the previous leaderboard, each player gets the reward of
        // the rank, and the new week starts from no score.
        void CloseWeek()
        {
            if (Now < WeekEnd)
            {
                return;
            }
            List<Account> ranking = Ranking(Accounts.Values);
            m_previousWeekEnd = WeekEnd;
            m_previousStandings = ranking.Select(a => (a.ValladorId, a.Name, a.Score)).ToList();
            for (int i = 0; i < ranking.Count; i++)
            {
                int[] reward = RankReward(i + 1);
                Earn(ranking[i], "premium", reward[0]);
                Earn(ranking[i], "social", reward[1]);
                ranking[i].Score = 0;
            }
            WeekEnd = NextWeekEnd();
        }

        // The diamonds and social points of a rank in an ended week: diamonds for the first, the top 10 and the top 100,
        // social points for the rest of the top 1000.
        int[] RankReward(int p_rank)
        {
            int premium = p_rank < 1 ? 0 : p_rank == 1 ? Setting("reward_lb_global_1st_premium") : p_rank <= 10 ? Setting("reward_lb_global_top_10_premium")
                : p_rank <= 100 ? Setting("reward_lb_global_top_100_premium") : 0;
            return new int[] { premium, p_rank > 100 && p_rank <= 1000 ? Setting("reward_lb_global_top_1000_social") : 0 };
        }

        // The ended week's result as the client reads it: its first three, the player's rank, score and reward, and the
        // week's end.
        void AddPreviousLeaderboard(JsonObject p_payload, Account p_account)
        {
            if (m_previousStandings == null)
            {
                return;
            }
            int rank = m_previousStandings.FindIndex(s => s.Id == p_account.ValladorId) + 1;
            int[] reward = RankReward(rank);
            p_payload["previous_leaderboard"] = O("top3", A(m_previousStandings.Take(3).Select((s, i) => (JsonNode)O("rank", i + 1, "name", s.Name, "score", s.Score))),
                "user", O("rank", rank, "score", rank > 0 ? m_previousStandings[rank - 1].Score : 0),
                "reward", O("global_premium", reward[0], "global_social", reward[1]),
                "timestamp", m_previousWeekEnd);
        }

        JsonNode LeaderboardJson(Account p_account, IEnumerable<Account> p_accounts, int p_offset)
        {
            List<Account> ranking = Ranking(p_accounts);
            Func<Account, JsonNode> entry = a => O("rank", ranking.IndexOf(a) + 1, "score", a.Score, "character", CharacterJson(a));
            int rank = ranking.IndexOf(p_account);
            return O("rankings", A(ranking.Skip(p_offset).Take(20).Select(entry)),
                "user_area", O("user", entry(p_account), "area", A(ranking.Skip(Math.Max(0, rank - 2)).Take(5).Select(entry))),
                "expiry", WeekEnd);
        }

        JsonNode SaveScore(Call p_call)
        {
            p_call.Account.Score = Math.Max(p_call.Account.Score, p_call.Int("new_score"));
            return null;
        }
    }
}
