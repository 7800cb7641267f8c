/*
 * Groups the reply to the postAdminQun order: an Admin record whose times arrive as strings, a
 * list of UserItem entries and a Statistics block.
 */
namespace Socket.DataPackRecive
{
    using System.Collections.Generic;

    public class PostAdminQun
    {
        public Admin admin { get; set; }

        public List<UserItem> user { get; set; }

        public Statistics statistics { get; set; }
    }

    public class Admin
    {
        public string id { get; set; }

        public string username { get; set; }

        public string over_time { get; set; }

        public string on_line_time { get; set; }

        public string sub_login_time { get; set; }
    }
}
