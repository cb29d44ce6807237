/*
 * Required TLV fields for a correction's cause: a 256-length name, a date defaulting to today's
 * date, and a 32-length number.
 */
using System;

namespace Draveren.Model
{
	public class CorrectionCause
	{
		[TLVAttribute (IsRequired = true, Length = 256)]
		public string Name = "<нет>";
		[TLVAttribute (IsRequired = true)]
		public DateTime DT = DateTime.Now.Date;
		[TLVAttribute (IsRequired = true, Length = 32)]
		public string Number = "<нет>";
	}
}
