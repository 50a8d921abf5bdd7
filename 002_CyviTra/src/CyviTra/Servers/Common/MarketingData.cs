/*
 * Holds one promotion with its messages, link, identifier, active time window and condition list,
 * and defines value equality between promotions.
 */
using System.Reflection;

namespace CyviTra.Servers.Common
{
	[Obfuscation(Exclude = true)]
	public class MarketingData
	{
		public List<string> Conditions = new List<string>();
		public string LongMessage { get; set; }
		public string ShortMessage { get; set; }
		public string URL { get; set; }
		public string ID { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Two nulls or the same instance are equal; otherwise the result comes from Equals on the
		/// left operand, so a null left operand with a non-null right one gives false.
		/// </summary>
		public static bool operator ==(MarketingData? a, MarketingData b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			return a?.Equals(b) == true;
		}
		public static bool operator !=(MarketingData? a, MarketingData b) => !(a == b);
		public override bool Equals(object? obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			MarketingData? other = obj as MarketingData;
			if (other == null)
			{
				return false;
			}
			// Conditions and URL are not compared, so two promotions that differ only in those are
			// equal.
			MarketingData rhs = this as MarketingData;
			return (rhs.LongMessage == other.LongMessage && rhs.ShortMessage == other.ShortMessage &&
				rhs.ID == other.ID && rhs.StartTime == other.StartTime && rhs.EndTime == other.EndTime);
		}
	}
}
