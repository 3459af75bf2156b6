/*
 * Models a whole controller profile as one fixed byte layout. The base constructor calls Parse,
 * which walks the shared read cursor through the leading fields, the 16 normal keys, M1, M2, the
 * two triggers, the two sticks, the light block and ExtendModule1, in that order. Serialize writes
 * the same sections in the same order, so changing the size or position of any section shifts
 * every field after it. The indexer gives uniform KeyProfile access across plain keys and the
 * composite M and trigger keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    public class ProfileInfo : ReversibleBaseModel
    {
        /// <summary>
        /// This order fixes the position of each 4-byte key block in the profile bytes, in both
        /// Parse and Serialize.
        /// </summary>
        public static readonly string[] NORMAL_KEYS = new string[] { "Up", "Down", "Left", "Right", "L1", "R1", "L3", "R3", "CRO", "CIR", "SQU", "TRI", "HOME", "SEL", "STA", "Camera" };

        public static int GetProfilePacketLength()
        {
            // The 58 covers the leading fields (32 custom bytes, 1, 1, 2, 5, 10, 2 and 5), and the
            // closing 9 is ExtendModule1. The total sizes a full profile transfer.
            return 58 + NORMAL_KEYS.Length * 4 + FunctionKeyProfile.GetPacketLength() * 2 + 22 + 32 + LightProfile.GetPacketLength() + 9;
        }

        public ProfileInfo(IEnumerable<byte> rawData)
            : base(rawData)
        {
        }

        /// <summary>
        /// M1, M2, L2 and R2 resolve to the basic key inside their composite profile. Any other
        /// name is searched in KeyProfiles, and an unknown name gives null.
        /// </summary>
        public KeyProfile this[string keyName]
        {
            get
            {
                if (keyName == "M1") return M1.BasicKeyProfile;
                if (keyName == "M2") return M2.BasicKeyProfile;
                if (keyName == "L2") return L2.BasicKeyProfile;
                if (keyName == "R2") return R2.BasicKeyProfile;
                return KeyProfiles.FirstOrDefault(x => x.KeyName == keyName);
            }
        }

        public IEnumerable<byte> CustomData { get; set; }

        public bool LiftToWakeupEn { get; set; }

        public byte ReportRate { get; set; }
        public MotorModule MotorModule { get; set; }
        public AudioModule AudioModule { get; set; }
        public SensorModule SensorModule { get; set; }
        public ShiftModule ShiftModule { get; set; }
        public ExtendModule ExtendModule { get; set; }

        public IEnumerable<KeyProfile> KeyProfiles { get; set; }
        public FunctionKeyProfile M1 { get; set; }
        public FunctionKeyProfile M2 { get; set; }
        public TriggerKeyProfile L2 { get; set; }
        public TriggerKeyProfile R2 { get; set; }
        public StickKeyProfile LeftStick { get; set; }
        public StickKeyProfile RightStick { get; set; }
        public LightProfile Light { get; set; }
        public ExtendModule1 ExtendModule1 { get; set; }
        public override void Parse()
        {
            // TakeBytes returns a deferred query over the raw data, so CustomData re-reads those
            // 32 bytes each time it is enumerated.
            CustomData = base.TakeBytes(32);
            // Stored inverted: a byte of 1 means false and any other value means true. Serialize
            // writes 0 for true and 1 for false, so a stored 2 comes back as 0.
            LiftToWakeupEn = !TakeABool();
            ReportRate = TakeAByte();
            MotorModule = new MotorModule(TakeBytes(2));
            AudioModule = new AudioModule(TakeBytes(5));
            SensorModule = new SensorModule(TakeBytes(10));
            ShiftModule = new ShiftModule(TakeBytes(2));
            ExtendModule = new ExtendModule(TakeBytes(5));

            var items = new List<KeyProfile>();
            foreach (var key in NORMAL_KEYS)
            {
                // Each normal key consumes 4 bytes, in NORMAL_KEYS order.
                items.Add(new KeyProfile(key, TakeBytes(4), true));
            }
            KeyProfiles = items;
            M1 = new FunctionKeyProfile("M1", TakeBytes(FunctionKeyProfile.GetPacketLength()));
            M2 = new FunctionKeyProfile("M2", TakeBytes(FunctionKeyProfile.GetPacketLength()));
            L2 = new TriggerKeyProfile("L2", TakeBytes(TriggerKeyProfile.PACKET_LENGTH));
            R2 = new TriggerKeyProfile("R2", TakeBytes(TriggerKeyProfile.PACKET_LENGTH));
            LeftStick = new StickKeyProfile("LeftStick", TakeBytes(StickKeyProfile.PACKET_LENGTH));
            RightStick = new StickKeyProfile("RightStick", TakeBytes(StickKeyProfile.PACKET_LENGTH));
            Light = new LightProfile(TakeBytes(LightProfile.GetPacketLength()));
            ExtendModule1 = new ExtendModule1(TakeBytes(9));
        }
        /// <summary>
        /// Sections are written in exactly the order Parse reads them, so a parsed profile can be
        /// sent back unchanged.
        /// </summary>
        public override IEnumerable<byte> Serialize()
        {
            var bytes = new List<byte>();
            bytes.AddRange(CustomData);
            bytes.Add(LiftToWakeupEn ? (byte)0x00 : (byte)0x01);
            bytes.Add(ReportRate);
            bytes.AddRange(MotorModule.Serialize());
            bytes.AddRange(AudioModule.Serialize());
            bytes.AddRange(SensorModule.Serialize());
            bytes.AddRange(ShiftModule.Serialize());
            bytes.AddRange(ExtendModule.Serialize());
            foreach (var key in NORMAL_KEYS)
            {
                // First throws if a NORMAL_KEYS name is missing from KeyProfiles, and any extra
                // entries are not written.
                bytes.AddRange(KeyProfiles.First(x => x.KeyName == key).Serialize());
            }
            bytes.AddRange(M1.Serialize());
            bytes.AddRange(M2.Serialize());
            bytes.AddRange(L2.Serialize());
            bytes.AddRange(R2.Serialize());
            bytes.AddRange(LeftStick.Serialize());
            bytes.AddRange(RightStick.Serialize());
            bytes.AddRange(Light.Serialize());
            bytes.AddRange(ExtendModule1.Serialize());
            return bytes;
        }
    }
}
