/*
 * Builds a shift-opening document, takes its TLV encoding and reads it back with TLVWrapper, both
 * by tag lookup and as the printable line list.
 */
using System;
using Draveren.Model;
using Xunit;

namespace Draveren.Tests
{
    public class TlvDocumentTests
    {
        [Fact]
        public void ShiftOpenDocument_TlvReadsBack()
        {
            var dt = new DateTime(2024, 3, 15, 10, 20, 30);
            var doc = new ShiftOpenDocument
            {
                FsId = "9999078900012345",
                FsSignature = new byte[6],
                MsgSignature = new byte[6],
                RegId = "0000000001012345",
                DT = dt.AddMilliseconds(400),
                Operator = "Иванов И.И.",
                Title = "Отчет об открытии смены",
                OwnerName = "ООО Ромашка",
                OwnerTaxId = "7700000000",
                LocationAddress = "г. Москва",
            };
            doc._ecrFfdVersion = 2;

            var wrapper = new TLVWrapper<TLVTag>(((ITlvDocument)doc).Tlv);

            string op = null;
            DateTime readDt = DateTime.MinValue;
            Assert.True(wrapper.TryFind(TLVTag.Operator, ref op));
            Assert.True(wrapper.TryFind(TLVTag.DateTime, ref readDt));
            Assert.Equal("Иванов И.И.", op);
            // The 400 ms added to DT is not kept: the value read back equals dt, whole seconds
            // only.
            Assert.Equal(dt, readDt);

            // Lines carry indentation, hence TrimStart; each starts with the tag number in
            // brackets.
            string[] lines = wrapper.ToStringArray();
            Assert.Contains(lines, l => l.TrimStart() == "[1000] Наименование документа:[Отчет об открытии смены]");
            // No record tagged 65535 may appear in the listing.
            Assert.DoesNotContain(lines, l => l.Contains("[65535]"));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("[2] "));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("[1021] ") && l.Contains("Иванов И.И."));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("[1012] "));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("[1041] ") && l.Contains("9999078900012345"));

            // DisplayValue of a single record is its value text alone.
            Assert.Equal("Иванов И.И.", new TLVWrapper<TLVTag>(new FsTlv(TLVTag.Operator, "Иванов И.И.")).DisplayValue);
        }
    }
}
