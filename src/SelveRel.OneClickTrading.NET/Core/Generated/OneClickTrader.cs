/*
 * Exposes the OneClickTrader function category of an IClient as typed methods, one per function
 * number. Every method follows one pattern: create an argument buffer, write the handle and then
 * each argument in parameter order, invoke, let TypesSerializer.Throw turn a negative status into
 * an exception, and read any result from the same buffer. GetMessage and OrderSend read results
 * back; all the other methods only write. The Is_..._Supported properties query the client per
 * category or per function, so callers can test before invoking.
 */
using System;
using SelveRel.Lrp;

namespace SelveRel.OneClickTrading.NET.Core.Generated
{
    using _Int32 = System.Int32;
    using _AsciiString = System.String;
    using _Double = System.Double;
    using _AsciiChar = System.Byte;
    using _Boolean = System.Boolean;
    using _Level2Storage = SelveRel.OneClickTrading.NET.Core.Level2Storage;
	
    internal class OneClickTrader
    {
        /// <summary>
        /// Category number sent with every call from this class; Converter uses a different
        /// category.
        /// </summary>
        private static class FunctionCategories
        {
            internal const ushort OneClickTrader = 0;
        }

        /// <summary>
        /// Function numbers 0 to 11 within the category; each method passes exactly one of them to
        /// Invoke.
        /// </summary>
        private static class OneClickTraderFunctions
        {
            internal const ushort GetMessage = 0;
            internal const ushort DispatchMessage = 1;
            internal const ushort OrderSend = 2;
            internal const ushort CloseAll = 3;
            internal const ushort CloseProfit = 4;
            internal const ushort CloseLoss = 5;
            internal const ushort ClosePending = 6;
            internal const ushort CloseByVolumePercentage = 7;
            internal const ushort PushLevel2 = 8;
            internal const ushort PushMargin = 9;
            internal const ushort CloseAllBuy = 10;
            internal const ushort CloseAllSell = 11;
        }

        private readonly IClient m_client;

        /// <summary>
        /// Rejects a null client at construction, so every later call has one to use.
        /// </summary>
        public OneClickTrader(IClient client)
        {
            if (null == client)
                throw new ArgumentNullException("client", "Client argument can not be null");
            
            m_client = client;
        }

        /// <summary>
        /// Reports whether the category exists at all, regardless of individual functions.
        /// </summary>
        public bool IsSupported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader); } }
        
        public bool Is_GetMessage_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.GetMessage); } }
        
        /// <summary>
        /// Reads an out pointer and then an Int32 result from the buffer, in that order; swapping
        /// the two reads would mix up the values.
        /// </summary>
        public _Int32 GetMessage(LPtr handle, out LPtr meessage)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.GetMessage, args);
                TypesSerializer.Throw(status, args);
                
                meessage = args.ReadLocalPointer();
                var result = args.ReadInt32();
                
                return result;
            }
        }
        
        public bool Is_DispatchMessage_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.DispatchMessage); } }
        
        /// <summary>
        /// Sends the handle and a data pointer, in that order; nothing is read back.
        /// </summary>
        public void DispatchMessage(LPtr handle, LPtr data)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteLocalPointer(data);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.DispatchMessage, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_OrderSend_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.OrderSend); } }
        
        /// <summary>
        /// Writes twelve values after the handle, in exactly the parameter order, with symbol and
        /// comment as ASCII strings through WriteAString. One Int32 comes back as the return value.
        /// No argument is checked on this side, so every value reaches the client as given.
        /// </summary>
        public _Int32 OrderSend(LPtr handle, _AsciiString symbol, _Int32 cmd, _Double volume, _Double price, _Int32 slippage, _Double stoploss, _Double takeprofit, _AsciiString comment, _Int32 magic, _Int32 expiration, _Int32 arrow_color)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteAString(symbol);
                args.WriteInt32(cmd);
                args.WriteDouble(volume);
                args.WriteDouble(price);
                args.WriteInt32(slippage);
                args.WriteDouble(stoploss);
                args.WriteDouble(takeprofit);
                args.WriteAString(comment);
                args.WriteInt32(magic);
                args.WriteInt32(expiration);
                args.WriteInt32(arrow_color);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.OrderSend, args);
                TypesSerializer.Throw(status, args);
                
                // Read only after Throw has passed, so a failing call never returns a value.
                var result = args.ReadInt32();
                
            
                return result;
            }
        }
        
        public bool Is_CloseAll_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAll); } }
        
        /// <summary>
        /// Sends only the handle; the function number alone selects what is closed.
        /// </summary>
        public void CloseAll(LPtr handle)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAll, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_CloseProfit_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseProfit); } }
        
        /// <summary>
        /// Same single-handle call as CloseAll, selected by the CloseProfit function number.
        /// </summary>
        public void CloseProfit(LPtr handle)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseProfit, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_CloseLoss_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseLoss); } }
        
        /// <summary>
        /// Same single-handle call, selected by the CloseLoss function number.
        /// </summary>
        public void CloseLoss(LPtr handle)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseLoss, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_ClosePending_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.ClosePending); } }
        
        /// <summary>
        /// Sends the handle and then cmd as one Int32.
        /// </summary>
        public void ClosePending(LPtr handle, _Int32 cmd)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteInt32(cmd);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.ClosePending, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_CloseByVolumePercentage_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseByVolumePercentage); } }
        
        /// <summary>
        /// The percentage travels as a plain Int32, and no range is enforced here: zero, negative
        /// or over-100 values reach the client unchanged.
        /// </summary>
        public void CloseByVolumePercentage(LPtr handle, _Int32 percentage)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteInt32(percentage);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseByVolumePercentage, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_PushLevel2_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.PushLevel2); } }
        
        /// <summary>
        /// Writes the symbol, then the storage through WriteLevel2Storage: bid array, ask array,
        /// creation time, receiving time. ArDepth is not sent. A null ArBid or ArAsk fails inside
        /// WritePriceVolumeArray before Invoke runs.
        /// </summary>
        public void PushLevel2(LPtr handle, _AsciiString symbol, _Level2Storage l2Storage)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteAString(symbol);
                args.WriteLevel2Storage(l2Storage);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.PushLevel2, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_PushMargin_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.PushMargin); } }
        
        /// <summary>
        /// Sends one double after the handle.
        /// </summary>
        public void PushMargin(LPtr handle, _Double margin)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                args.WriteDouble(margin);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.PushMargin, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_CloseAllBuy_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAllBuy); } }
        
        /// <summary>
        /// Single-handle call, selected by the CloseAllBuy function number.
        /// </summary>
        public void CloseAllBuy(LPtr handle)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAllBuy, args);
                TypesSerializer.Throw(status, args);
            }
        }
        
        public bool Is_CloseAllSell_Supported { get { return m_client.IsSupported(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAllSell); } }
        
        /// <summary>
        /// Single-handle call, selected by the CloseAllSell function number.
        /// </summary>
        public void CloseAllSell(LPtr handle)
        {
            using (var args = m_client.Create())
            {
                args.WriteLocalPointer(handle);
                
                var status = m_client.Invoke(FunctionCategories.OneClickTrader, OneClickTraderFunctions.CloseAllSell, args);
                TypesSerializer.Throw(status, args);
            }
        }
    }
}
