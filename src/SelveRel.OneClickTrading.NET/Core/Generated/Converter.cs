/*
 * Wraps an IClient so that each MetaSymbolInfo function becomes one method call. Each call creates
 * an argument buffer, writes the handle, invokes by category and function number, lets
 * TypesSerializer.Throw raise on a negative status, then reads the results back from the same
 * buffer. The reads follow a fixed order that has to match how the other side fills the buffer;
 * moving one Read call shifts every value after it. Each Is_..._Supported property asks the client
 * whether a category or function is available, so callers can check before invoking. Every buffer
 * is disposed at the end of its using block.
 */
using System;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core.Generated
{
    using _Double = System.Double;
    using _Int32 = System.Int32;
    using _String = System.String;
    using _MetaOrder = SelveRel.OneClickTrading.NET.Core.MetaOrder;
	
	/// <remarks>
	/// Converter is special class which incapsulates all conversions between 
	/// IClient and concrete types. General objects which are used in Converter 
	/// are: handles, descriptors, pixel buffers. These objects are unmanaged 
	/// pointers, i.e. .NET understands them as some unmanaged chMT46Core part 
	/// with no any context. Nevertheless these objects are used as a part of some
	/// managed classes which become language objects on client side.
	/// Converter also contains a buffer which is used to exchange data between 
	/// plugin and LRP library. Buffer is constantly used by converter. And time of 
	/// buffer being in use is the only time when we properly own the memory within
	/// the buffer.
	/// </remarks>
    internal class Converter
    {
        /// <summary>
        /// Category number passed with every Invoke and support query in this class; all four
        /// functions share it.
        /// </summary>
        private static class FunctionCategories
        {
            internal const ushort MetaSymbolInfo = 1;
        }

        /// <summary>
        /// Function numbers within the category; together with the category they select which
        /// function the client runs.
        /// </summary>
        private static class MetaSymbolInfoFunctions
        {
            internal const ushort MetaSymbolInfoFromHandle = 0;
            internal const ushort MetaOrdersInfoFromHandle = 1;
            internal const ushort MetaSubscribeOnSymbolFromHandle = 2;
            internal const ushort MetaUnsubscribeOnSymbolFromHandle = 3;
        }

        private readonly IClient m_client;

        /// <summary>
        /// Rejects null up front so that later calls always have a client to use.
        /// </summary>
        public Converter(IClient client)
        {
            if (null == client)
                throw new ArgumentNullException("client", "Client argument can not be null");
            
            m_client = client;
        }

        /// <summary>
        /// Asks about the whole category, not one function.
        /// </summary>
        public bool IsSupported { get { return m_client.IsSupported(FunctionCategories.MetaSymbolInfo); } }
        
        public bool Is_MetaSymbolInfoFromHandle_Supported { get { return m_client.IsSupported(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaSymbolInfoFromHandle); } }
        
        /// <summary>
        /// Fifteen results come back from one call. The single string, accCurrency, sits between
        /// swapSell and mrgn in the buffer.
        /// </summary>
        public void MetaSymbolInfoFromHandle(LPtr handle, out _Double bid, out _Double ask, out _Double low, out _Double high, out _Double buyPos, out _Double sellPos, out _Double buyAvg, out _Double sellAvg, out _Double pl, out _Double swapBuy, out _Double swapSell, out _String accCurrency, out _Double mrgn, out _Double mrgnLvl, out _Double fEquity)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaSymbolInfoFromHandle, args);
                // Runs before any read, so on failure the exception leaves the method and no out
                // value reaches the caller.
                TypesSerializer.Throw(status, args);
                
                bid = args.ReadDouble();
                ask = args.ReadDouble();
                low = args.ReadDouble();
                high = args.ReadDouble();
                buyPos = args.ReadDouble();
                sellPos = args.ReadDouble();
                buyAvg = args.ReadDouble();
                sellAvg = args.ReadDouble();
                pl = args.ReadDouble();
                swapBuy = args.ReadDouble();
                swapSell = args.ReadDouble();
                accCurrency = args.ReadAString();
                mrgn = args.ReadDouble();
                mrgnLvl = args.ReadDouble();
                fEquity = args.ReadDouble();
            }
        }
        
        public bool Is_MetaOrdersInfoFromHandle_Supported { get { return m_client.IsSupported(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaOrdersInfoFromHandle); } }
        
        /// <summary>
        /// The orders come last as a count-prefixed array decoded by ReadMetaOrderArray, so that
        /// read must stay after the scalar fields.
        /// </summary>
        public void MetaOrdersInfoFromHandle(LPtr handle, out _Int32 serverTime, out _Int32 nLeverage, out _Double fEquity, out _String accCurrency, out _MetaOrder[] orders)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaOrdersInfoFromHandle, args);
                TypesSerializer.Throw(status, args);
                
                serverTime = args.ReadInt32();
                nLeverage = args.ReadInt32();
                fEquity = args.ReadDouble();
                accCurrency = args.ReadAString();
                orders = args.ReadMetaOrderArray();
            }
        }
        
        public bool Is_MetaSubscribeOnSymbolFromHandle_Supported { get { return m_client.IsSupported(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaSubscribeOnSymbolFromHandle); } }
        
        /// <summary>
        /// The symbol is read first, then the depth.
        /// </summary>
        public void MetaSubscribeOnSymbolFromHandle(LPtr handle, out _String symbol, out _Int32 depth)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaSubscribeOnSymbolFromHandle, args);
                TypesSerializer.Throw(status, args);
                
                symbol = args.ReadAString();
                depth = args.ReadInt32();
            }
        }
        
        public bool Is_MetaUnsubscribeOnSymbolFromHandle_Supported { get { return m_client.IsSupported(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaUnsubscribeOnSymbolFromHandle); } }
        
        /// <summary>
        /// Only a symbol comes back from this call.
        /// </summary>
        public void MetaUnsubscribeOnSymbolFromHandle(LPtr handle, out _String symbol)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.MetaSymbolInfo, MetaSymbolInfoFunctions.MetaUnsubscribeOnSymbolFromHandle, args);
                TypesSerializer.Throw(status, args);
                
                symbol = args.ReadAString();
            }
        }
    }
}
