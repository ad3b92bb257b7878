/*
 * Extension methods on MemoryBuffer that encode and decode the records passed through IClient,
 * plus Throw, which turns a failed call status into an exception. An array is an Int32 count
 * followed by its items, and a record is its fields in a fixed order. Each Read mirrors its Write
 * field by field. Object initializers assign in textual order, so the order of properties in each
 * Read initializer is the order on the wire.
 */
using System;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core.Generated
{
    using _Double = System.Double;
    using _MetaOrder = SelveRel.OneClickTrading.NET.Core.MetaOrder;
    using _AsciiChar = System.Byte;
    using _Boolean = System.Boolean;
    using _Int32 = System.Int32;
    using _Level2Storage = SelveRel.OneClickTrading.NET.Core.Level2Storage;
    using _PriceVolume = SelveRel.OneClickTrading.NET.Core.PriceVolume;
    using _MT4Exception = SelveRel.OneClickTrading.NET.Core.MT4Exception;
	
    internal static class TypesSerializer
    {
        /// <summary>
        /// The only negative status that Throw decodes further; any other negative value becomes a
        /// generic exception.
        /// </summary>
        private static class FaultCategories
        {
            internal const int Error = -536870910;
        }
        
        /// <summary>
        /// The message string comes first, then an Int32 code. The initializer runs after the
        /// constructor, so the code is read after the message.
        /// </summary>
        public static _MT4Exception ReadMT4Exception(this MemoryBuffer buffer)
        {
            var data1 = buffer.ReadAString();
            return new _MT4Exception(data1) { Code = buffer.ReadInt32() };
        }
                
        public static _PriceVolume ReadPriceVolume(this MemoryBuffer buffer)
        {
            return new _PriceVolume() { Price = buffer.ReadDouble(), Volume = buffer.ReadDouble() };
        }
        public static void WritePriceVolume(this MemoryBuffer buffer, _PriceVolume arg)
        {
            buffer.WriteDouble(arg.Price);
            buffer.WriteDouble(arg.Volume);
        }
        
        
        /// <summary>
        /// The count is read with ReadCount and written with WriteInt32 in the matching Write; a
        /// count of zero gives an empty array.
        /// </summary>
        public static _PriceVolume[] ReadPriceVolumeArray(this MemoryBuffer buffer)
        {
            var count = buffer.ReadCount();
            var result = new _PriceVolume[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ReadPriceVolume(buffer);
            }
            
            return result;
        }
        
        public static void WritePriceVolumeArray(this MemoryBuffer buffer, _PriceVolume[] arg)
        {
            // A null array throws NullReferenceException here, before anything is written.
            buffer.WriteInt32(arg.Length);
            foreach (var item in arg)
            {
                WritePriceVolume(buffer, item);
            }
        }
        
        
        /// <summary>
        /// Bids, asks, creation time, receiving time; ArDepth is neither read nor written.
        /// </summary>
        public static _Level2Storage ReadLevel2Storage(this MemoryBuffer buffer)
        {
            return new _Level2Storage() { ArBid = buffer.ReadPriceVolumeArray(), ArAsk = buffer.ReadPriceVolumeArray(), CreationTime = buffer.ReadInt32(), ReceivingTime = buffer.ReadInt32() };
        }
        public static void WriteLevel2Storage(this MemoryBuffer buffer, _Level2Storage arg)
        {
            buffer.WritePriceVolumeArray(arg.ArBid);
            buffer.WritePriceVolumeArray(arg.ArAsk);
            buffer.WriteInt32(arg.CreationTime);
            buffer.WriteInt32(arg.ReceivingTime);
        }
        
        
        /// <summary>
        /// Nine fields in wire order; OrderOpenUtcTime and MarginRate are not part of the record.
        /// </summary>
        public static _MetaOrder ReadMetaOrder(this MemoryBuffer buffer)
        {
            return new _MetaOrder() { Symbol = buffer.ReadAString(), OrderType = buffer.ReadInt32(), MarginCalcMode = buffer.ReadInt32(), OrderVolume = buffer.ReadDouble(), OrderOpenTime = buffer.ReadInt32(), OrderOpenPrice = buffer.ReadDouble(), ContractSize = buffer.ReadDouble(), InitialMargin = buffer.ReadDouble(), TickSize = buffer.ReadDouble()};
        }
        public static void WriteMetaOrder(this MemoryBuffer buffer, _MetaOrder arg)
        {
            buffer.WriteAString(arg.Symbol);
            buffer.WriteInt32(arg.OrderType);
            buffer.WriteInt32(arg.MarginCalcMode);
            buffer.WriteDouble(arg.OrderVolume);
            buffer.WriteInt32(arg.OrderOpenTime);
            buffer.WriteDouble(arg.OrderOpenPrice);
            buffer.WriteDouble(arg.ContractSize);
            buffer.WriteDouble(arg.InitialMargin);
            buffer.WriteDouble(arg.TickSize);
        }
        
        
        public static _MetaOrder[] ReadMetaOrderArray(this MemoryBuffer buffer)
        {
            var count = buffer.ReadCount();
            var result = new _MetaOrder[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ReadMetaOrder(buffer);
            }
            
            return result;
        }
        
        public static void WriteMetaOrderArray(this MemoryBuffer buffer, _MetaOrder[] arg)
        {
            buffer.WriteInt32(arg.Length);
            foreach (var item in arg)
            {
                WriteMetaOrder(buffer, item);
            }
        }
        
        
        public static _Double[] ReadDoubleArray(this MemoryBuffer buffer)
        {
            var count = buffer.ReadCount();
            var result = new _Double[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = buffer.ReadDouble();
            }
            
            return result;
        }
        
        public static void WriteDoubleArray(this MemoryBuffer buffer, _Double[] arg)
        {
            buffer.WriteInt32(arg.Length);
            foreach (var item in arg)
            {
                var it = (_Double)item;
                buffer.WriteDouble(it);
            }
        }
        
        
        
        /// <summary>
        /// A status of zero or above returns. Any negative status other than FaultCategories.Error
        /// throws a generic exception without reading the buffer. For Error, an Int32 flag is read:
        /// 0 means an MT4Exception (message then code) follows, and any other value means a plain
        /// message string follows. For example, a status of -1 throws "Unexpected exception has
        /// been encountered".
        /// </summary>
        public static void Throw(int status, MemoryBuffer buffer)
        {
            if (status >= 0)
                return;
            
            if (FaultCategories.Error != status)
                throw new Exception("Unexpected exception has been encountered");
            
            var isTypedException = buffer.ReadInt32();
            if (0 == isTypedException)
                throw ReadMT4Exception(buffer);
            
            var message = buffer.ReadAString();
            throw new Exception(message);
        }
    }
}
