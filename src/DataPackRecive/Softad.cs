/*
 * Empty class that declares no members, so it carries no data.
 */
namespace Socket.DataPackRecive
{
    public class Softad
    {
    }
}
