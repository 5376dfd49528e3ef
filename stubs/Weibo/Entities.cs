// Stand-in for the NetDimension.Weibo SDK's entity types (user, status).
#pragma warning disable CS8981
using System.Collections.Generic;

namespace NetDimension.Weibo.Entities
{
    public class user
    {
        public class Entity
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public string ProfileImageUrl { get; set; }
        }

        public class Collection
        {
            public IEnumerable<Entity> Users { get; set; }
            public string NextCursor { get; set; }
        }
    }

    public class status
    {
        public class Entity
        {
            public user.Entity User { get; set; }
        }
    }
}
