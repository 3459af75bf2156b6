/*
 * Maps a ten-byte sensor block: a flag byte whose eight bits become eight booleans, a switch byte,
 * then eight single-byte values. The press-to-disable mode has no bit of its own. It is stored as
 * the press-to-enable and press-to-toggle bits both set, and Parse and Serialize translate between
 * the two forms.
 */
using System;
using System.Collections.Generic;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Profiles;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class SensorModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 10;

		public SensorModule(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		private byte ModuleFlag { get; set; }

		public bool MotionEnable { get; set; }

		public bool PressToEnable { get; set; }

		public bool PressToDisable { get; set; }

		public bool IsOutputAsMouse { get; set; }

		public bool FlipX { get; set; }

		public bool FlipY { get; set; }

		public bool DisableX { get; set; }

		public bool DisableY { get; set; }

		public bool PressToToggle { get; set; }

		public bool SensorSwitch { get; set; }

		private int QuickKey { get; set; }

		public int Sensitivity { get; set; }

		public int AntiDeadzone { get; set; }

		public int OriginalData1 { get; set; }

		public int TargetData1 { get; set; }

		public int OriginalData2 { get; set; }

		public int TargetData2 { get; set; }

		public int MapSelection { get; set; }

		public string QuickKeyName
		{
			get
			{
				return KeyMapDefine.GetKey(QuickKey);
			}
			set
			{
				QuickKey = KeyMapDefine.GetKeyIndex(value);
			}
		}

		public override void Parse()
		{
			ModuleFlag = TakeAByte();
			MotionEnable = BitCalc.IsBitSet(ModuleFlag, 0);
			PressToEnable = BitCalc.IsBitSet(ModuleFlag, 1);
			IsOutputAsMouse = BitCalc.IsBitSet(ModuleFlag, 2);
			FlipX = BitCalc.IsBitSet(ModuleFlag, 3);
			FlipY = BitCalc.IsBitSet(ModuleFlag, 4);
			DisableX = BitCalc.IsBitSet(ModuleFlag, 5);
			DisableY = BitCalc.IsBitSet(ModuleFlag, 6);
			PressToToggle = BitCalc.IsBitSet(ModuleFlag, 7);
			// Example: flag byte 0x83 sets bits 0, 1 and 7, so MotionEnable stays true while the
			// two press bits collapse into PressToDisable.
			if (PressToEnable && PressToToggle)
			{
				PressToDisable = true;
				PressToEnable = false;
				PressToToggle = false;
			}
			SensorSwitch = TakeABool();
			QuickKey = TakeAInt();
			Sensitivity = TakeAInt();
			AntiDeadzone = TakeAInt();
			OriginalData1 = TakeAInt();
			TargetData1 = TakeAInt();
			OriginalData2 = TakeAInt();
			TargetData2 = TakeAInt();
			MapSelection = TakeAInt();
		}

		public override IEnumerable<byte> Serialize()
		{
			bool pressToEnable = PressToEnable;
			bool pressToToggle = PressToToggle;
			// PressToDisable takes precedence over the separate flags: both bits are set whatever
			// PressToEnable and PressToToggle hold.
			if (PressToDisable)
			{
				pressToEnable = true;
				pressToToggle = true;
			}
			// Argument i becomes bit i, matching the indices read in Parse; this call also updates
			// the stored ModuleFlag.
			ModuleFlag = BoolsToByte(MotionEnable, pressToEnable, IsOutputAsMouse, FlipX, FlipY, DisableX, DisableY, pressToToggle);
			return new byte[PACKET_LENGTH]
			{
				ModuleFlag,
				Convert.ToByte(SensorSwitch),
				(byte)QuickKey,
				(byte)Sensitivity,
				(byte)AntiDeadzone,
				(byte)OriginalData1,
				(byte)TargetData1,
				(byte)OriginalData2,
				(byte)TargetData2,
				(byte)MapSelection
			};
		}

		private byte BoolsToByte(params bool[] bools)
		{
			// Bool i sets bit i, so (true, false, true) gives 0b101 = 5; more than eight arguments
			// throw.
			if (bools.Length > 8)
			{
				throw new ArgumentException("Cannot convert more than 8 bools to a byte");
			}
			byte b = 0;
			for (int i = 0; i < bools.Length && i < 8; i++)
			{
				if (bools[i])
				{
					b = (byte)(b | (byte)(1 << i));
				}
			}
			return b;
		}
	}
}
