/*
 * Extended COM-visible item attributes: payment kind, flags, measure, codes, customs id and excise
 * amount. It also exposes a read-only transfer that holds agent and supplier details.
 */
using Draveren.Model;
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
	public interface IFiscalDocItemExOA
	{
		ItemPaymentKind Payment { get; set; }
		ItemFlags Kind { get; set; }
		String Measure { get; set; }
		String Code { get; set; }
		String OriginalOf { get; set; }
		String CustomsId { get; set; }
		Double ExciseAmount { get; set; }
		ITransferOA Transfer { get; }
	}
}
