/*
 * Pairs two key names; ToString renders them as, for example, A=>B.
 */
namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class KeyMapping
	{
		public string OriginalKey { get; set; }

		public string VirtureKey { get; set; }

		public override string ToString()
		{
			return OriginalKey + "=>" + VirtureKey;
		}
	}
}
