/*
 * Serializes small classes whose fields carry TLV attributes and checks the bytes: number
 * encodings chosen by Type, a required string left null, and strings cut or padded by Length.
 * Field names match the TLVTag members that are looked up afterwards.
 */
using System;
using Draveren.Model;
using Xunit;

namespace Draveren.Tests
{
    public class TlvSerializerTests
    {
        public class Amounts
        {
            [TLV(Type = TLVType.VLN)]
            public decimal Total;
            [TLV(Type = TLVType.FVLN)]
            public decimal Item_Quantity;
        }

        public class Texts
        {
            [TLV(Length = 64)]
            public string Operator;
            [TLV(Length = 12, LengthType = TLVLength.Fixed)]
            public string OwnerTaxId;
        }

        /// <summary>
        /// Fails the test if the tag is absent; otherwise returns the decoded value.
        /// </summary>
        private static T Find<T>(byte[] tlv, TLVTag tag)
        {
            T value = default(T);
            Assert.True(new TLVWrapper<TLVTag>(tlv).TryFind(tag, ref value));
            return value;
        }

        [Fact]
        public void AmountIsVln_QuantityIsFvln()
        {
            byte[] tlv = TLVSerializer.Serialize(new Amounts { Total = 12.34m, Item_Quantity = 1.5m });

            // The exact bytes pin down both encodings, and the lookups below confirm they decode
            // back to 12.34 and 1.5.
            Assert.Equal(new byte[]
            {
                0xFC, 0x03, 0x02, 0x00, 0xD2, 0x04,
                0xFF, 0x03, 0x03, 0x00, 0x04, 0x98, 0x3A,
            }, tlv);
            Assert.Equal(12.34m, Find<decimal>(tlv, TLVTag.Total));
            Assert.Equal(1.5m, Find<decimal>(tlv, TLVTag.Item_Quantity));
        }

        [Fact]
        public void NullRequiredRequisite_Throws()
        {
            // ThrowsAny is used because only the message is fixed, and it must name the null
            // field.
            var ex = Assert.ThrowsAny<Exception>(() => TLVSerializer.Serialize(new Texts { OwnerTaxId = "7700000000" }));
            Assert.Contains("Operator", ex.Message);
        }

        [Fact]
        public void LongStringIsCut_FixedStringIsPadded()
        {
            byte[] tlv = TLVSerializer.Serialize(new Texts { Operator = new string('x', 70), OwnerTaxId = "7700" });

            Assert.Equal(new string('x', 64), Find<string>(tlv, TLVTag.Operator));
            // Each record starts with a ushort tag and a ushort length, so the value length sits
            // at offset 2 and was cut from 70 to 64.
            Assert.Equal(64, BitConverter.ToUInt16(tlv, 2));
            // Operator's record takes 4 header bytes plus 64 value bytes, so OwnerTaxId's record
            // starts at 68.
            int taxIdAt = 4 + 64;
            Assert.Equal((ushort)TLVTag.OwnerTaxId, BitConverter.ToUInt16(tlv, taxIdAt));
            Assert.Equal(12, BitConverter.ToUInt16(tlv, taxIdAt + 2));
            // The fixed length pads "7700" with eight spaces to 12 characters.
            Assert.Equal("7700        ", TLV<TLVTag>.Encoding.GetString(tlv, taxIdAt + 4, 12));
        }
    }
}
