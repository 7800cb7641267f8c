/*
 * Holds the customer-service contact fields deserialized from the customerServiceQQ reply.
 */
namespace Socket.DataPackRecive
{
    public class CustomerServiceQQ
    {
        public string title { get; set; }
        public string qq { get; set; }
        public string Qgroup { get; set; }
        public string url { get; set; }
    }
}
