using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	/// <summary>
	/// The nine extension bytes at the end of the profile. No field of it is read or set in this
	/// code, so its bytes are kept and written back as they came.
	/// </summary>
	public class ExtendModule1 : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 9;

		private byte[] bytes;

		public ExtendModule1(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public override void Parse()
		{
			bytes = TakeBytes(PACKET_LENGTH).ToArray();
		}

		public override IEnumerable<byte> Serialize()
		{
			return bytes;
		}
	}
}
