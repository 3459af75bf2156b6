/*
 * Parses a lighting block in this order: an active animation index byte, four fixed-length
 * animation entries, an audio rhythm flag byte and a reserve byte. Serialize writes them back in
 * that same order. ToString describes only the animation that the index points at.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class LightProfile : ReversibleBaseModel
	{
		public const int ANIMATION_COUNT = 4;

		private const int OTHER_BYTES_LENGTH = 3;

		public int ActiveAnimationIndex { get; set; }

		public IEnumerable<AnimationInfo> Animations { get; set; }

		public bool AudioRhythmEn { get; set; }

		public byte ReserveByte { get; set; }

		public LightProfile(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public static int GetPacketLength()
		{
			// The three extra bytes are the index, the audio flag and the reserve byte that
			// surround the four animation entries.
			return ANIMATION_COUNT * AnimationInfo.GetPacketLength() + OTHER_BYTES_LENGTH;
		}

		public override void Parse()
		{
			ActiveAnimationIndex = TakeAInt();
			List<AnimationInfo> list = new List<AnimationInfo>();
			for (int i = 0; i < ANIMATION_COUNT; i++)
			{
				list.Add(new AnimationInfo(TakeBytes(AnimationInfo.GetPacketLength())));
			}
			Animations = list;
			AudioRhythmEn = TakeABool();
			ReserveByte = TakeAByte();
		}

		public override IEnumerable<byte> Serialize()
		{
			List<byte> list = new List<byte> { (byte)ActiveAnimationIndex };
			list.AddRange(Animations.SelectMany((AnimationInfo x) => x.Serialize()));
			list.Add(Convert.ToByte(AudioRhythmEn));
			list.Add(ReserveByte);
			return list;
		}

		public override string ToString()
		{
			List<AnimationInfo> list = Animations?.ToList();
			if (list == null || !list.Any())
			{
				return $"ActiveAnimationIndex={ActiveAnimationIndex}: No Animations";
			}
			// Guards the list lookup below: an index of 4 with four animations reports out of
			// range instead of throwing.
			if (ActiveAnimationIndex < 0 || ActiveAnimationIndex >= list.Count)
			{
				return $"ActiveAnimationIndex={ActiveAnimationIndex}: Out of range, AnimationCount={list.Count}";
			}
			return $"ActiveAnimationIndex={ActiveAnimationIndex}: {list[ActiveAnimationIndex]}";
		}
	}
}
