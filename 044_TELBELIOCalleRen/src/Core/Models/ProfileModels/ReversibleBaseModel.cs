/*
 * Base class for profile sections that parse from bytes and serialize back to bytes. It keeps the
 * raw data and a forward-only read cursor. The Take helpers return the byte at the cursor and
 * advance it, so a derived Parse must read fields in their exact on-wire order, and Serialize must
 * write them in that same order. The constructor calls Parse, which runs before the derived
 * constructor body, so Parse must not rely on values that body assigns.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    public abstract class ReversibleBaseModel
    {
        private IEnumerable<byte> RawData { get; set; }
        private int ReadOffset { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rawData">包含设置的字节数组</param>
        /// <param name="autoParse">是否自动解析相应型号数据</param>
        public ReversibleBaseModel(IEnumerable<byte> rawData, bool autoParse = true)
        {
            RawData = rawData;
            if (autoParse) Parse();
        }

        protected byte TakeAByte()
        {
            // ElementAt throws ArgumentOutOfRangeException when the cursor passes the end of the
            // data.
            return RawData.ElementAt(ReadOffset++);
        }

        protected int TakeAInt()
        {
            // Reads one byte, so the result is always between 0 and 255.
            return RawData.ElementAt(ReadOffset++);
        }
        protected bool TakeABool()
        {
            // Only a byte equal to 1 reads as true, and 0, 2 or 255 all read as false.
            return RawData.ElementAt(ReadOffset++) == 1;
        }

        /// <summary>
        /// 读取一个位
        /// </summary>
        /// <param name="bitIndex">索引位置，0：LSB 7：MSB</param>
        /// <returns></returns>
        protected bool ReadABit(int bitIndex)
        {
            // Does not advance the cursor, so several bits of one byte can be read, and MoveToNext
            // must follow before the next field.
            return RawData.ElementAt(ReadOffset).IsBitSet(bitIndex);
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
            // The offset is fixed now, but the bytes are taken lazily. Reading past the end
            // returns fewer bytes instead of throwing, while the cursor still advances by the full
            // count.
            var bytes = RawData.Skip(ReadOffset).Take(countOfBytes);
            ReadOffset += countOfBytes;
            return bytes;
        }

        public abstract IEnumerable<byte> Serialize();

        public abstract void Parse();        
    }
}
