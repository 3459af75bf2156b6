using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	/// <summary>
	/// One light animation: brightness, speed, the number of keyframes in play, then the
	/// MAX_KEYFRAME_COUNT keyframes (up to 8 can be played, see the lights view models).
	/// </summary>
	public class AnimationInfo : ReversibleBaseModel
	{
		public const int MAX_KEYFRAME_COUNT = 8;

		public int Brightness { get; set; }

		public int Speed { get; set; }

		public int ActiveKeyframeCount { get; set; }

		public IEnumerable<KeyframeProfile> Keyframes { get; set; }

		public AnimationInfo(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public static int GetPacketLength()
		{
			return 3 + MAX_KEYFRAME_COUNT * KeyframeProfile.GetPacketLength();
		}

		public override void Parse()
		{
			Brightness = TakeAInt();
			Speed = TakeAInt();
			ActiveKeyframeCount = TakeAInt();
			List<KeyframeProfile> list = new List<KeyframeProfile>();
			for (int i = 0; i < MAX_KEYFRAME_COUNT; i++)
			{
				list.Add(new KeyframeProfile(TakeBytes(KeyframeProfile.GetPacketLength())));
			}
			Keyframes = list;
		}

		public override IEnumerable<byte> Serialize()
		{
			List<byte> list = new List<byte> { (byte)Brightness, (byte)Speed, (byte)ActiveKeyframeCount };
			list.AddRange(Keyframes.SelectMany((KeyframeProfile x) => x.Serialize()));
			return list;
		}

		public override string ToString()
		{
			return $"Brightness={Brightness}, Speed={Speed}, ActiveKeyframeCount={ActiveKeyframeCount}";
		}
	}
}
