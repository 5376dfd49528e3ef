// Stand-in for the NetDimension.Weibo SDK's API client; with no sign-in service every call answers empty.
using System.Collections.Generic;
using NetDimension.Weibo.Entities;

namespace NetDimension.Weibo
{
    public class Client
    {
        public Client(OAuth oauth)
        {
            OAuth = oauth;
            API = new APIs();
        }

        public OAuth OAuth { get; private set; }
        public APIs API { get; private set; }

        public class APIs
        {
            public AccountAPI Account = new AccountAPI();
            public FriendshipsAPI Friendships = new FriendshipsAPI();
            public StatusesAPI Statuses = new StatusesAPI();
            public UsersAPI Users = new UsersAPI();
        }

        public class AccountAPI
        {
            public string GetUID()
            {
                return string.Empty;
            }

            public object GetPrivacy()
            {
                return null;
            }
        }

        public class FriendshipsAPI
        {
            public user.Collection Friends(string uid, string screenName, int count, int cursor, bool trimStatus)
            {
                user.Collection collection = new user.Collection();
                collection.Users = new List<user.Entity>();
                collection.NextCursor = "0";
                return collection;
            }
        }

        public class UsersAPI
        {
            public user.Entity Show(string uid)
            {
                return null;
            }
        }

        public class StatusesAPI
        {
            public status.Entity Show(string id)
            {
                return null;
            }

            /// <summary>
            /// Nothing is posted and null comes back; the SDK sends the status to Weibo and returns
            /// the created status.
            /// </summary>
            public status.Entity Update(string status, float lat = 0, float @long = 0, string annotations = "")
            {
                return null;
            }
        }
    }
}
