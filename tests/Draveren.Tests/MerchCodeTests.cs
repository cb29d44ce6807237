/*
 * Checks that MerchCode and GS1Data parse marking codes given as ASCII bytes with group separators
 * between fields. A well-formed GS1 code yields the marking kind, GTIN and serial; malformed
 * inputs are either refused or parsed with default values.
 */
using System.Text;
using Xunit;

namespace Draveren.Tests
{
    public class MerchCodeTests
    {
        /// <summary>
        /// GS1 group separator (0x1D), which starts the code and ends each variable-length field.
        /// </summary>
        private const string GS = "\u001d";

        private static byte[] Bytes(string code)
        {
            return Encoding.ASCII.GetBytes(code);
        }

        [Fact]
        public void Gs1DataMatrix_GivesGtinAndSerial()
        {
            string code = GS + "01" + "04600000000017" + "21" + "ABC123xyz" + GS + "91" + "EE06" + GS + "92" + "c2lnbmF0dXJl";

            MerchCode mc;
            Assert.True(MerchCode.TryParse(Bytes(code), out mc, Encoding.ASCII));
            Assert.Equal(MerchCode.LabelKind.GS1, mc.MarkingType);
            Assert.Equal(4600000000017UL, mc.GTIN);
            Assert.Equal("ABC123xyz", mc.Serial);
        }

        [Fact]
        public void BrokenCode_IsRefused()
        {
            MerchCode mc;
            // Without a leading separator parsing fails. A separator followed by a truncated GTIN
            // still parses, but yields an unspecified kind and GTIN 0.
            Assert.False(MerchCode.TryParse(Bytes("0104600000000017"), out mc, Encoding.ASCII));

            Assert.True(MerchCode.TryParse(Bytes(GS + "01" + "046000"), out mc, Encoding.ASCII));
            Assert.Equal(MerchCode.LabelKind.Unspecified, mc.MarkingType);
            Assert.Equal(0UL, mc.GTIN);

            Assert.False(MerchCode.TryParse(Bytes(GS + "21" + "ABC123xyz" + GS + "91" + "EE06"), out mc, Encoding.ASCII));

            GS1Data gs;
            Assert.False(GS1Data.TryParse(Bytes("]d2" + "01" + "04600000000017" + "17" + "2612"), out gs, Encoding.ASCII));
            Assert.NotNull(gs.ParseException);
        }
    }
}
