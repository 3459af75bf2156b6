/*
 * Reads five single-byte values in a fixed order and writes them back as five bytes, each int cut
 * to its low 8 bits.
 */
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class LinearModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 5;

		public int LinearValue { get; set; }

		public int OriginalData1 { get; set; }

		public int TargetData1 { get; set; }

		public int OriginalData2 { get; set; }

		public int TargetData2 { get; set; }

		public LinearModule(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		/// <summary>
		/// The field order here must match Serialize, so that a parsed block serializes back to
		/// identical bytes.
		/// </summary>
		public override void Parse()
		{
			LinearValue = TakeAInt();
			OriginalData1 = TakeAInt();
			TargetData1 = TakeAInt();
			OriginalData2 = TakeAInt();
			TargetData2 = TakeAInt();
		}

		public override IEnumerable<byte> Serialize()
		{
			return new byte[PACKET_LENGTH]
			{
				(byte)LinearValue,
				(byte)OriginalData1,
				(byte)TargetData1,
				(byte)OriginalData2,
				(byte)TargetData2
			};
		}
	}
}
