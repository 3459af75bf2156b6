/*
 * Holds one macro step as five bytes: the key, the hold duration high and low bytes, and the delay
 * high and low bytes. The millisecond properties and KeyName are views that read and write those
 * stored fields through BitCalc and KeyMapDefine, so only the byte fields reach Serialize.
 */
using System.Collections.Generic;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Profiles;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class MacroStepInfo : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 5;

		public int Key { get; set; }

		public byte HoldDurationH { get; set; }

		public byte HoldDurationL { get; set; }

		public int HoldDurationInMs
		{
			get
			{
				return BitCalc.CombineBytesToInt(HoldDurationH, HoldDurationL);
			}
			// Setting the millisecond value overwrites both halves at once; no separate int is
			// stored.
			set
			{
				BitCalc.SplitIntToBytes(value, out var upper, out var lower);
				HoldDurationH = upper;
				HoldDurationL = lower;
			}
		}

		public byte DelayH { get; set; }

		public byte DelayL { get; set; }

		public int DelayInMs
		{
			get
			{
				return BitCalc.CombineBytesToInt(DelayH, DelayL);
			}
			set
			{
				BitCalc.SplitIntToBytes(value, out var upper, out var lower);
				DelayH = upper;
				DelayL = lower;
			}
		}

		public string KeyName
		{
			get
			{
				return KeyMapDefine.GetKey(Key);
			}
			set
			{
				Key = KeyMapDefine.GetKeyIndex(value);
			}
		}

		public MacroStepInfo(IEnumerable<byte> bytes)
			: base(bytes, autoParse: true)
		{
		}

		public override IEnumerable<byte> Serialize()
		{
			return new byte[PACKET_LENGTH]
			{
				(byte)Key,
				HoldDurationH,
				HoldDurationL,
				DelayH,
				DelayL
			};
		}

		/// <summary>
		/// The field order here must mirror Serialize, which writes the key first and the delay low
		/// byte last.
		/// </summary>
		public override void Parse()
		{
			Key = TakeAByte();
			HoldDurationH = TakeAByte();
			HoldDurationL = TakeAByte();
			DelayH = TakeAByte();
			DelayL = TakeAByte();
		}
	}
}
