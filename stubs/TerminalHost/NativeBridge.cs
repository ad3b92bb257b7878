// Stand-in for the trading terminal's native bridge DLL, which cannot be had: the native side
// behind the plug-in's LocalClient. It queues the terminal's events per adviser handle for
// GetMessage, answers the Converter calls from the event they name, prints every PushLevel2 and
// PushMargin, and prints, and refuses, every call it can't answer.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using SelveRel.Lrp;

namespace TerminalHost
{
    public sealed class NativeBridge
    {
        /// <summary>
        /// The status of a failed call whose buffer carries the error: kind 0, the terminal's trade
        /// error (text, code).
        /// </summary>
        public const int ErrorStatus = -536870910;

        /// <summary>
        /// What the terminal answers a trade it does not carry out: there is no trade server here.
        /// </summary>
        public const string NoTradeServer = "The terminal stand-in has no trade server";
        public const int TradeDisabled = 133;

        private static readonly string[] TraderFunctions = { "GetMessage", "DispatchMessage", "OrderSend", "CloseAll", "CloseProfit",
            "CloseLoss", "ClosePending", "CloseByVolumePercentage", "PushLevel2", "PushMargin", "CloseAllBuy", "CloseAllSell" };

        private readonly ConcurrentDictionary<long, BlockingCollection<Message>> _queues = new ConcurrentDictionary<long, BlockingCollection<Message>>();
        private readonly ConcurrentDictionary<long, Message> _delivered = new ConcurrentDictionary<long, Message>();
        private readonly Action<string> _print;
        private long _lastMessage;

        public NativeBridge(Action<string> print)
        {
            _print = print;
        }

        /// <summary>
        /// Queues a terminal event for the adviser with this handle: its code and what the Converter
        /// calls that read it get. The result is set once the adviser has dispatched the event, or,
        /// for a negative code, once GetMessage has handed it over.
        /// </summary>
        public ManualResetEventSlim Post(int handle, int code, Action<MemoryBuffer> answer = null)
        {
            var message = new Message { Code = code, Answer = answer };
            _queues.GetOrAdd(handle, h => new BlockingCollection<Message>()).Add(message);
            return message.Done;
        }

        /// <summary>
        /// The native function of the signature's category (0 OneClickTrader, 1 Converter) and
        /// number; called from several threads at once.
        /// </summary>
        public int Invoke(ushort category, ushort function, MemoryBuffer args)
        {
            long handle = args.ReadLocalPointer().Value.ToInt64();
            Message message;
            if (category == 1 && function <= 3 && _delivered.TryGetValue(handle, out message) && message.Answer != null)
            {
                message.Answer(args);
                return 0;
            }
            if (category != 0 || function >= TraderFunctions.Length)
            {
                _print(string.Format("call {0}.{1} for {2} not answered", category, function, handle));
                return -1;
            }

            switch (function)
            {
                case 0:
                    return GetMessage(handle, args);
                case 1:
                    if (_delivered.TryRemove(args.ReadLocalPointer().Value.ToInt64(), out message))
                        message.Done.Set();
                    return 0;
                case 8:
                    string symbol = args.ReadAString();
                    _print(string.Format("PushLevel2 {0} bids{1} asks{2}", symbol, Side(args), Side(args)));
                    return 0;
                case 9:
                    _print("PushMargin " + args.ReadDouble().ToString(CultureInfo.InvariantCulture));
                    return 0;
                default:
                    return Refuse(function, args);
            }
        }

        /// <summary>
        /// Waits up to 100 ms for an event; 0 when none came.
        /// </summary>
        private int GetMessage(long handle, MemoryBuffer args)
        {
            Message message;
            if (!_queues.GetOrAdd(handle, h => new BlockingCollection<Message>()).TryTake(out message, 100))
            {
                args.WriteLocalPointer(LPtr.Zero);
                args.WriteInt32(0);
                return 0;
            }

            long id = 0;
            if (message.Code > 0)
            {
                id = Interlocked.Increment(ref _lastMessage);
                _delivered[id] = message;
            }
            args.WriteLocalPointer(new LPtr(new IntPtr(id)));
            args.WriteInt32(message.Code);
            if (message.Code < 0)
                message.Done.Set();
            return 0;
        }

        private static string Side(MemoryBuffer args)
        {
            int count = args.ReadInt32();
            string levels = string.Empty;
            for (int i = 0; i < count; i++)
            {
                double price = args.ReadDouble();
                levels += string.Format(CultureInfo.InvariantCulture, " {0}x{1}", price, args.ReadDouble());
            }
            return string.Format("[{0}]{1}", count, levels);
        }

        /// <summary>
        /// Orders and closes need the terminal's trade server: the call is printed with its
        /// arguments and fails with the terminal's trade error.
        /// </summary>
        private int Refuse(ushort function, MemoryBuffer args)
        {
            string layout = function == 2 ? "siddiddsiii" : function == 6 || function == 7 ? "i" : string.Empty;
            string[] values = layout.Select(type => type == 's' ? args.ReadAString()
                : type == 'i' ? args.ReadInt32().ToString(CultureInfo.InvariantCulture)
                : args.ReadDouble().ToString(CultureInfo.InvariantCulture)).ToArray();
            _print(string.Format("{0}({1}) not answered: {2}", TraderFunctions[function], string.Join(", ", values), NoTradeServer));

            args.WriteInt32(0);
            args.WriteAString(NoTradeServer);
            args.WriteInt32(TradeDisabled);
            return ErrorStatus;
        }

        private sealed class Message
        {
            internal int Code;
            internal Action<MemoryBuffer> Answer;
            internal readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }
    }
}
