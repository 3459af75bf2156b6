/*
 * Base for byte-backed models: it keeps the raw bytes and a read cursor, and each subclass
 * consumes the bytes in order from Parse through the Take helpers. The constructor runs Parse
 * before any derived constructor body, so Parse can rely on field initializers but not on values
 * those bodies assign.
 */
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Architecture.Basic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public abstract class ReversibleBaseModel
	{
		private IEnumerable<byte> RawData { get; set; }

		private int ReadOffset { get; set; }

		public ReversibleBaseModel(IEnumerable<byte> rawData, bool autoParse = true)
		{
			RawData = rawData;
			if (autoParse)
			{
				Parse();
			}
		}

		public abstract IEnumerable<byte> Serialize();

		public abstract void Parse();

		protected byte TakeAByte()
		{
			return RawData.ElementAt(ReadOffset++);
		}

		protected int TakeAInt()
		{
			return RawData.ElementAt(ReadOffset++);
		}

		protected bool TakeABool()
		{
			return RawData.ElementAt(ReadOffset++) == 1;
		}

		/// <summary>
		/// Looks at the current byte without moving the cursor.
		/// </summary>
		protected bool ReadABit(int bitIndex)
		{
			return BitCalc.IsBitSet(RawData.ElementAt(ReadOffset), bitIndex);
		}

		protected void MoveToNext()
		{
			ReadOffset++;
		}

		protected IEnumerable<byte> GetRawData()
		{
			return RawData;
		}

		protected IEnumerable<byte> TakeBytes(int countOfBytes)
		{
			// Skip and Take are deferred, but the cursor value is captured now. A short source
			// yields fewer bytes, and a later ElementAt past the end throws.
			IEnumerable<byte> result = RawData.Skip(ReadOffset).Take(countOfBytes);
			ReadOffset += countOfBytes;
			return result;
		}
	}
}
