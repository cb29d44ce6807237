/*
 * Carries a raw TLV byte payload as an IMessage.
 */
namespace Draveren.Model
{
    #region OFD-Related messages
    public class OfdMessageToKkt : IMessage
    {
        public byte[] TLV { get; set; }
    }
    #endregion
}
