/*
 * Int-backed transport choice: serial (0, the default) or UDP (1).
 */
namespace Draveren
{
    public enum EcrPortType : int
    {
        serial = 0,
        udp = 1,
    }
}
