/*
 * Payload for the retrieveThePassword order; property names become the JSON keys.
 */
namespace Socket.DataPackSend
{
    class RetrieveThePassword
    {
        public string username { get; set; }
        public string qq { get; set; }
        public string password { get; set; }
        public string repassword { get; set; }
        public string soft_id { get; set; }
    }
}
