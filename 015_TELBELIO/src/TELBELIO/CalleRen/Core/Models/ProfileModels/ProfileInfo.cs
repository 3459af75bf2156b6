/*
 * Parses a whole controller profile from one byte sequence. It cuts the sequence into fixed-length
 * slices in a set order and hands each slice to a child model. Serialize rebuilds the sequence by
 * concatenating each child's serialized bytes in that same order. The order in Parse and in
 * Serialize must match exactly, since nothing in the data marks where one block ends. The string
 * indexer returns the basic key settings for a key by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class ProfileInfo : ReversibleBaseModel
	{
		/// <summary>
		/// This array sets both the names and the order of the sixteen normal key blocks in the
		/// data, and Parse and Serialize each walk it.
		/// </summary>
		public static readonly string[] NORMAL_KEYS = new string[16]
		{
			"Up", "Down", "Left", "Right", "L1", "R1", "L3", "R3", "CRO", "CIR",
			"SQU", "TRI", "HOME", "SEL", "STA", "Camera"
		};

		public IEnumerable<byte> CustomData { get; set; }

		/// <summary>
		/// Stored inverted: a stored byte of 1 reads as false and any other byte as true, and
		/// Serialize writes 0 when this is true and 1 when it is false.
		/// </summary>
		public bool LiftToWakeupEn { get; set; }

		/// <summary>
		///     配置指定的回报率的值
		/// </summary>
		public byte ReportRate { get; set; }

		public MotorModule MotorModule { get; set; }

		public AudioModule AudioModule { get; set; }

		public SensorModule SensorModule { get; set; }

		public ShiftModule ShiftModule { get; set; }

		public ExtendModule ExtendModule { get; set; }

		public IEnumerable<KeyProfile> KeyProfiles { get; set; }

		/// <summary>
		///     自定义功能按键1
		/// </summary>
		public FunctionKeyProfile M1 { get; set; }

		/// <summary>
		///     自定义功能按键2
		/// </summary>
		public FunctionKeyProfile M2 { get; set; }

		/// <summary>
		///     左扳机按键
		/// </summary>
		public TriggerKeyProfile L2 { get; set; }

		/// <summary>
		///     右扳机按键
		/// </summary>
		public TriggerKeyProfile R2 { get; set; }

		/// <summary>
		///     左摇杆按键
		/// </summary>
		public StickKeyProfile LeftStick { get; set; }

		/// <summary>
		///     右摇杆按键
		/// </summary>
		public StickKeyProfile RightStick { get; set; }

		/// <summary>
		///     灯效
		/// </summary>
		public LightProfile Light { get; set; }

		/// <summary>
		///     扩展模块
		/// </summary>
		public ExtendModule1 ExtendModule1 { get; set; }

		/// <summary>
		/// M1, M2, L2 and R2 are answered from their own properties. Any other name, including
		/// LeftStick and RightStick, is looked up among the sixteen normal keys and yields null
		/// when absent.
		/// </summary>
		public KeyProfile this[string keyName]
		{
			get
			{
				if (keyName == "M1")
				{
					return M1.BasicKeyProfile;
				}
				if (keyName == "M2")
				{
					return M2.BasicKeyProfile;
				}
				if (keyName == "L2")
				{
					return L2.BasicKeyProfile;
				}
				if (keyName == "R2")
				{
					return R2.BasicKeyProfile;
				}
				return KeyProfiles.FirstOrDefault((KeyProfile x) => x.KeyName == keyName);
			}
		}

		/// <summary>
		///     用于构造profile对象
		/// </summary>
		public ProfileInfo(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public static int GetProfilePacketLength()
		{
			// The normal keys add 8 × 16 = 128 bytes and the two function keys add 2 × 169 = 338.
			return 58 + KeyProfile.PACKET_LENGTH * NORMAL_KEYS.Length + FunctionKeyProfile.GetPacketLength() * 2 + 30 + 32 + LightProfile.GetPacketLength() + ExtendModule1.PACKET_LENGTH;
		}

		public override void Parse()
		{
			// CustomData keeps the 32 leading bytes as they came, and Serialize writes them back
			// unchanged, first.
			CustomData = TakeBytes(32);
			LiftToWakeupEn = !TakeABool();
			ReportRate = TakeAByte();
			MotorModule = new MotorModule(TakeBytes(MotorModule.PACKET_LENGTH));
			AudioModule = new AudioModule(TakeBytes(AudioModule.PACKET_LENGTH));
			SensorModule = new SensorModule(TakeBytes(SensorModule.PACKET_LENGTH));
			ShiftModule = new ShiftModule(TakeBytes(ShiftModule.PACKET_LENGTH));
			ExtendModule = new ExtendModule(TakeBytes(ExtendModule.PACKET_LENGTH));
			List<KeyProfile> list = new List<KeyProfile>();
			foreach (string key in NORMAL_KEYS)
			{
				list.Add(new KeyProfile(key, TakeBytes(KeyProfile.PACKET_LENGTH)));
			}
			KeyProfiles = list;
			M1 = new FunctionKeyProfile("M1", TakeBytes(FunctionKeyProfile.GetPacketLength()));
			M2 = new FunctionKeyProfile("M2", TakeBytes(FunctionKeyProfile.GetPacketLength()));
			L2 = new TriggerKeyProfile("L2", TakeBytes(TriggerKeyProfile.PACKET_LENGTH));
			R2 = new TriggerKeyProfile("R2", TakeBytes(TriggerKeyProfile.PACKET_LENGTH));
			LeftStick = new StickKeyProfile("LeftStick", TakeBytes(StickKeyProfile.PACKET_LENGTH));
			RightStick = new StickKeyProfile("RightStick", TakeBytes(StickKeyProfile.PACKET_LENGTH));
			Light = new LightProfile(TakeBytes(LightProfile.GetPacketLength()));
			ExtendModule1 = new ExtendModule1(TakeBytes(ExtendModule1.PACKET_LENGTH));
		}

		public override IEnumerable<byte> Serialize()
		{
			List<byte> list = new List<byte>();
			list.AddRange(CustomData);
			list.Add(Convert.ToByte(!LiftToWakeupEn));
			list.Add(ReportRate);
			list.AddRange(MotorModule.Serialize());
			list.AddRange(AudioModule.Serialize());
			list.AddRange(SensorModule.Serialize());
			list.AddRange(ShiftModule.Serialize());
			list.AddRange(ExtendModule.Serialize());
			foreach (string key in NORMAL_KEYS)
			{
				// Emits the keys in NORMAL_KEYS order whatever the list order is; First throws if
				// a name is missing, and a duplicated name yields its first match.
				list.AddRange(KeyProfiles.First((KeyProfile x) => x.KeyName == key).Serialize());
			}
			list.AddRange(M1.Serialize());
			list.AddRange(M2.Serialize());
			list.AddRange(L2.Serialize());
			list.AddRange(R2.Serialize());
			list.AddRange(LeftStick.Serialize());
			list.AddRange(RightStick.Serialize());
			list.AddRange(Light.Serialize());
			list.AddRange(ExtendModule1.Serialize());
			return list;
		}
	}
}
