/*
 * Parses a macro block as one step-count byte followed by 32 five-byte steps, 1 + 32 × 5 = 161
 * bytes, and writes it back in that order.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class MacroKeyProfile : ReversibleBaseModel
	{
		private const int STEP_COUNT_PACKET_LENGTH = 1;

		public const int MAX_AllOWED_STEPS = 32;

		public List<MacroStepInfo> Steps { get; set; } = new List<MacroStepInfo>();

		public int ActiveStepCount { get; set; }

		public MacroKeyProfile(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public static int GetPacketLength()
		{
			return 161;
		}

		/// <summary>
		/// All 32 steps are read whatever ActiveStepCount says; Serialize emits 161 bytes only
		/// while Steps holds exactly 32 entries.
		/// </summary>
		public override void Parse()
		{
			ActiveStepCount = TakeAByte();
			for (int i = 0; i < MAX_AllOWED_STEPS; i++)
			{
				Steps.Add(new MacroStepInfo(TakeBytes(MacroStepInfo.PACKET_LENGTH)));
			}
		}

		public override IEnumerable<byte> Serialize()
		{
			List<byte> list = new List<byte> { (byte)ActiveStepCount };
			list.AddRange(Steps.SelectMany((MacroStepInfo x) => x.Serialize()));
			return list;
		}
	}
}
