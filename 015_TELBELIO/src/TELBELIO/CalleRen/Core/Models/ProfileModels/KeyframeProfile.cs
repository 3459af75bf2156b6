/*
 * Reads nine three-byte colour entries in sequence and writes them back by concatenating each
 * entry's bytes.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class KeyframeProfile : ReversibleBaseModel
	{
		public const int RGB_COUNT = 9;

		public IEnumerable<KeyframeRGB> RGBs { get; set; }

		public KeyframeProfile(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		/// <summary>
		/// Skips parsing, so RGBs stays null until it is assigned; Serialize and ToString both need
		/// it set.
		/// </summary>
		public KeyframeProfile()
			: base(null, false)
		{
		}

		public override void Parse()
		{
			List<KeyframeRGB> list = new List<KeyframeRGB>();
			for (int i = 0; i < RGB_COUNT; i++)
			{
				list.Add(new KeyframeRGB(TakeBytes(KeyframeRGB.PACKET_LENGTH)));
			}
			RGBs = list;
		}

		public override IEnumerable<byte> Serialize()
		{
			return RGBs.SelectMany((KeyframeRGB x) => x.Serialize());
		}

		public override string ToString()
		{
			return "RGBs=[" + string.Join(", ", RGBs) + "]";
		}

		/// <summary>
		/// Equals RGB_COUNT times KeyframeRGB.PACKET_LENGTH, 9 × 3.
		/// </summary>
		public static int GetPacketLength()
		{
			return 27;
		}
	}
}
