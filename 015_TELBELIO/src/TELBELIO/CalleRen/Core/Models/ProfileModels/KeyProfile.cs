/*
 * Holds one key's settings parsed from a byte block in this order: an index byte, a flag byte
 * wrapped in KeyBasicFlag, a turbo byte, optionally two dead-range bytes, then five mapped key
 * indexes. MapKeyName and MapTo both rewrite the five-slot MapValue array, one from
 * comma-separated key names and one from raw indexes. Serialize writes the fields back in the same
 * order, cutting each int to a byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Profiles;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class KeyProfile : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 8;

		public const int MAP_VALUE_COUNT = 5;

		public const int PACKET_LENGTH_WITH_DEAD_MODULE = 10;

		public bool EnableDeadModule { get; set; }

		public int Index { get; set; }

		public KeyBasicFlag KeyBasicFlag { get; set; }

		public int TurboSpeed { get; set; }

		public int DeadRange { get; set; }

		public int EdgeDeadRange { get; set; }

		/// <summary>
		/// The initializer runs before the base constructor calls Parse, so the array already
		/// exists when Parse fills it.
		/// </summary>
		public int[] MapValue { get; private set; } = new int[MAP_VALUE_COUNT];

		public string KeyName { get; set; }

		public string MapKeyName
		{
			get
			{
				if (MapValue != null)
				{
					return string.Join(",", MapValue.Select((int x) => KeyMapDefine.GetKey(x)));
				}
				return string.Empty;
			}
			set
			{
				// Example: "A,,B" gives two non-blank names, so MapValue becomes their two indexes
				// followed by three zeros; a null value leaves all five slots zero, and names past
				// the fifth are dropped.
				int[] keyIndexes = ((value != null) ? value.Split(new char[1] { ',' }).Where((string x) => !string.IsNullOrWhiteSpace(x)).Select((string x) => KeyMapDefine.GetKeyIndex(x))
					.ToArray() : null);
				if (keyIndexes == null)
				{
					keyIndexes = new int[0];
				}
				int[] mapValue = new int[MAP_VALUE_COUNT];
				for (int i = 0; i < Math.Min(keyIndexes.Length, MAP_VALUE_COUNT); i++)
				{
					mapValue[i] = keyIndexes[i];
				}
				MapValue = mapValue;
			}
		}

		public KeyProfile(string keyName, IEnumerable<byte> rawData, bool autoParse = true)
			: base(rawData, autoParse)
		{
			KeyName = keyName;
		}

		public void MapTo(IEnumerable<int> mapValues)
		{
			// Rejects more than five values or any value absent from KeyIndexMappings; slots
			// beyond the given values are reset to 0, and the sequence is enumerated several
			// times.
			if (mapValues.Count() > MapValue.Length)
			{
				throw new ArgumentException("mapValues");
			}
			if (mapValues.Any((int x) => !KeyMapDefine.KeyIndexMappings.ContainsValue(x)))
			{
				throw new ArgumentException("mapValues");
			}
			for (int i = 0; i < MapValue.Length; i++)
			{
				if (i < mapValues.Count())
				{
					MapValue[i] = mapValues.ElementAt(i);
				}
				else
				{
					MapValue[i] = 0;
				}
			}
		}

		public override void Parse()
		{
			Index = TakeAInt();
			KeyBasicFlag = new KeyBasicFlag(TakeBytes(1));
			TurboSpeed = TakeAInt();
			// The block takes 10 bytes only when this is already true; during the constructor's
			// automatic parse it still holds its default false, so the 8-byte layout is read.
			if (EnableDeadModule)
			{
				DeadRange = TakeAInt();
				EdgeDeadRange = TakeAInt();
			}
			for (int i = 0; i < MapValue.Length; i++)
			{
				MapValue[i] = TakeAInt();
			}
		}

		public override IEnumerable<byte> Serialize()
		{
			List<byte> list = new List<byte>
			{
				(byte)Index
			};
			list.AddRange(KeyBasicFlag.Serialize());
			list.Add((byte)TurboSpeed);
			if (EnableDeadModule)
			{
				list.Add((byte)DeadRange);
				list.Add((byte)EdgeDeadRange);
			}
			for (int i = 0; i < MAP_VALUE_COUNT; i++)
			{
				if (i < MapValue.Length)
				{
					list.Add((byte)MapValue[i]);
				}
				else
				{
					list.Add(0);
				}
			}
			return list;
		}
	}
}
