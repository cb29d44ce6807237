/*
 * Cashier identity written into documents. A null name is stored as empty, and NameAndPosition
 * prefixes a non-empty position plus a space, e.g. "Senior" and "A" give "Senior A".
 */
namespace Draveren.Ecr
{
	public class EcrOperator
	{
		public string Name;
		public string Position = string.Empty;
		public string TaxId = string.Empty;

		public EcrOperator(string operatorName)
		{
			this.Name = operatorName ?? string.Empty;
		}

		public string NameAndPosition
		{
			get
			{
				return (string.IsNullOrEmpty(this.Position) ? string.Empty : this.Position + " ") + this.Name;
			}
		}
	}
}
