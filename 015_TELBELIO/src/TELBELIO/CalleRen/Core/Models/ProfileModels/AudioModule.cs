using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	/// <summary>
	/// Five-byte audio block of the profile. No field of it is read or set in this code, so its
	/// bytes are kept and written back as they came.
	/// </summary>
	public class AudioModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 5;

		private byte[] bytes;

		public AudioModule(IEnumerable<byte> rawData)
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
