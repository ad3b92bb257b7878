// Stand-in for SelveRel.Extended's data-feed event arguments.
using System;

namespace SelveRel.Extended.Events
{
    public delegate void TickHandler(object sender, TickEventArgs e);

    public class LogonEventArgs : EventArgs
    {
    }

    public enum LogoutReason
    {
        ClientInitiated,
        NetworkError,
        ServerShutdown
    }

    public class LogoutEventArgs : EventArgs
    {
        public LogoutEventArgs(LogoutReason reason, string text)
        {
            Reason = reason;
            Text = text;
        }

        public LogoutReason Reason { get; private set; }

        public string Text { get; private set; }
    }

    public class SymbolInfoEventArgs : EventArgs
    {
        public SymbolInfoEventArgs(SymbolInfo[] information)
        {
            Information = information;
        }

        public SymbolInfo[] Information { get; private set; }
    }

    public class TickEventArgs : EventArgs
    {
        public TickEventArgs(Quote tick)
        {
            Tick = tick;
        }

        public Quote Tick { get; private set; }
    }
}
