/*
 * Tests for the self-reconnecting connection base and its WCF form. The test doubles can fail a
 * set number of times or hold connect open behind a gate. After Open the base retries Connect
 * every ReconnectInterval until it succeeds, and a false OnKeepAlive triggers another connect.
 * Close calls Disconnect. Connecting runs apart from the test thread, which polls state with Wait
 * helpers.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ZalraVo.Common.Communication;
using ZalraVo.Common.WCF;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class SmartConnectionTests
    {
        class Connection : SmartConnection
        {
            /// <summary>
            /// FailuresLeft counts failures still to give. Starting at 2, it decrements to 1 and 0
            /// (fail), then to -1 (success), making three attempts. Gate is open by default and
            /// holds Connect once reset; Entered shows Connect has begun.
            /// </summary>
            public int Attempts, Disconnects, FailuresLeft;
            public bool Alive = true;
            public ManualResetEventSlim Gate = new ManualResetEventSlim(true), Entered = new ManualResetEventSlim();

            public Connection() { ReconnectInterval = 5; }

            public bool Enabled { get { return IsEnabled; } }
            public void StartKeepAlive() { InitKeepAlive(TimeSpan.FromMilliseconds(5)); }

            protected override bool Connect()
            {
                Interlocked.Increment(ref Attempts);
                Entered.Set();
                Gate.Wait();
                return Interlocked.Decrement(ref FailuresLeft) < 0;
            }

            protected override void Disconnect() { Interlocked.Increment(ref Disconnects); }

            /// <summary>
            /// Alive is reset after each read, so setting it false fails exactly one ping.
            /// </summary>
            protected override bool OnKeepAlive()
            {
                var alive = Alive;
                Alive = true;
                return alive;
            }
        }

        [Fact]
        public void RetriesUntilConnectedReconnectsAfterADeadPingAndDisconnectsOnClose()
        {
            var c = new Connection { FailuresLeft = 2 };
            c.Open();
            Assert.True(Wait.Until(() => c.IsConnected));
            Assert.Equal(3, c.Attempts);

            c.Alive = false;
            c.StartKeepAlive();
            // The failed ping forces one more connect, the fourth attempt.
            Assert.True(Wait.Until(() => c.Attempts == 4 && c.IsConnected));

            c.Close();
            Assert.Equal(ConnectionState.Disconnected, c.State);
            Assert.Equal(1, c.Disconnects);
            c.Dispose();
        }

        [Fact]
        public void OpensOnceAndClosesOnce()
        {
            // Open and Close are one-shot: repeating either throws, and a connection closed before
            // opening cannot be opened.
            var c = new Connection();
            c.Open();
            Assert.Throws<InvalidOperationException>(() => c.Open());
            c.Close();
            Assert.Throws<InvalidOperationException>(() => c.Close());
            var closed = new Connection();
            closed.Close();
            Assert.Throws<InvalidOperationException>(() => closed.Open());
        }

        [Fact]
        public void CloseDuringASuccessfulConnectDisconnects()
        {
            var c = new Connection();
            c.Gate.Reset();
            c.Open();
            Assert.True(c.Entered.Wait(Wait.Long));
            var closing = Task.Run(() => c.Close());
            // IsEnabled turns false as soon as Close starts, while Connect is still held at the
            // gate. Once released, the connect succeeds and Close must disconnect it exactly once.
            Assert.True(Wait.Until(() => !c.Enabled));

            c.Gate.Set();
            Assert.True(closing.Wait(Wait.Long));
            Assert.Equal(1, c.Disconnects);
        }

        [Fact]
        public void CloseReturnsWhenAStateChangedHandlerThrows()
        {
            var c = new Connection();
            c.Open();
            Assert.True(Wait.Until(() => c.IsConnected));
            // A throwing handler must not keep Close from returning or the state from reaching
            // Disconnected.
            c.StateChanged += (s, state) => { throw new InvalidOperationException("handler"); };

            var closing = Task.Run(() => c.Close());
            Assert.True(closing.Wait(Wait.Long));
            Assert.Equal(ConnectionState.Disconnected, c.State);
        }
    }

    public class WcfSmartConnectionTests
    {
        [ServiceContract]
        public interface IQuotes
        {
            [OperationContract]
            string Ping();
        }

        // A channel factory opens without a server, so it serves as the WCF client here.
        class Connection : WcfSmartConnection<ChannelFactory<IQuotes>>
        {
            /// <summary>
            /// Each failed attempt gets a fresh client. One refusal means two clients before
            /// connecting, and a later communication failure makes a third.
            /// </summary>
            public int Created, OpenFailuresLeft;

            protected override ChannelFactory<IQuotes> CreateClient()
            {
                Interlocked.Increment(ref Created);
                return new ChannelFactory<IQuotes>(new BasicHttpBinding(), "http://localhost/quotes");
            }

            protected override bool OpenRequest(ChannelFactory<IQuotes> client)
            {
                if (Interlocked.Decrement(ref OpenFailuresLeft) >= 0)
                    throw new CommunicationException("refused");
                client.Open();
                return true;
            }
        }

        [Fact]
        public void ConnectsThroughOpenRequestAndReconnectsAfterACommunicationFailure()
        {
            var c = new Connection { OpenFailuresLeft = 1, ReconnectInterval = 5 };
            // Before Open, a request that does not wait for a connection returns false.
            Assert.False(c.ExecuteRequest(client => { }, waitForConnection: false));
            c.Open();
            Assert.True(Wait.Until(() => c.IsConnected));
            Assert.Equal(2, c.Created);

            ChannelFactory<IQuotes> used = null;
            Assert.True(c.ExecuteRequest(client => used = client, waitForConnection: true));
            Assert.Equal(CommunicationState.Opened, used.State);
            // A FaultException reaches the caller and keeps the connection. A
            // CommunicationException reaches the caller too, but starts a reconnect with a new
            // client.
            Assert.Throws<FaultException>(() => c.ExecuteRequest(client => { throw new FaultException("fault"); }, true));
            Assert.True(c.IsConnected);
            Assert.Throws<CommunicationException>(() => c.ExecuteRequest(client => { throw new CommunicationException(); }, true));
            Assert.True(Wait.Until(() => c.IsConnected && c.Created == 3));

            c.Close();
            Assert.Throws<InvalidOperationException>(() => c.ExecuteRequest(client => { }, true));
        }
    }
}
