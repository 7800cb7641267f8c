/*
 * Shape of the login reply. ReceiveLogin parses over_time and now_time with DateTime.Parse and
 * reads username. Power pairs a name with an integer value.
 */
namespace Socket.DataPackRecive
{
    using System.Collections.Generic;

    public class Login301
    {
        public string code { get; set; }
        public string username { get; set; }
        public string over_time { get; set; }
        public string now_time { get; set; }
        public string token { get; set; }
        public List<Power> powerList { get; set; }
        /// <summary>
        /// Nullable, so a missing or null power in the JSON leaves it null instead of zero.
        /// </summary>
        public int? power { get; set; }
        public bool qun { get; set; }
    }

    public class Power
    {
        public string name { get; set; }
        public int val { get; set; }
    }
}
