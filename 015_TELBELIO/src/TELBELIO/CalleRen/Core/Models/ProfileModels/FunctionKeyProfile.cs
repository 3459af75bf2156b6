/*
 * Splits a function key's bytes into a basic key block followed by a macro block, and concatenates
 * their serialized bytes in that same order.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class FunctionKeyProfile : ReversibleBaseModel
	{
		public string KeyName { get; set; }

		public KeyProfile BasicKeyProfile { get; set; }

		public MacroKeyProfile MacroKeyProfile { get; set; }

		public FunctionKeyProfile(string keyName, IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
			KeyName = keyName;
		}

		/// <summary>
		/// 8 bytes for the key block plus 161 for the macro block, 169 in all.
		/// </summary>
		public static int GetPacketLength()
		{
			return KeyProfile.PACKET_LENGTH + MacroKeyProfile.GetPacketLength();
		}

		public override void Parse()
		{
			BasicKeyProfile = new KeyProfile(KeyName, TakeBytes(KeyProfile.PACKET_LENGTH), autoParse: true);
			MacroKeyProfile = new MacroKeyProfile(TakeBytes(MacroKeyProfile.GetPacketLength()));
		}

		public override IEnumerable<byte> Serialize()
		{
			return BasicKeyProfile.Serialize().Concat(MacroKeyProfile.Serialize());
		}
	}
}
