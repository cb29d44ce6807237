/*
 * Wraps a settable TLV byte array; IFiscalStorage.PutAcknowledge returns one.
 */
namespace Draveren
{
    public interface IMessage
    {
		byte[] TLV { get; set; }
	}
}
