/*
 * Keeps a connection up in the background around the Connect and Disconnect that derived classes
 * supply, through a Disconnected, Connecting, Connected, Disconnecting state machine. Open and
 * Close only set flags and queue ManageConnection on the thread pool. ManageConnection picks a
 * transaction under _lockState and runs it outside the lock, and isBusy allows only one at a time.
 * Failed connects are retried, and an optional keep-alive timer drops the connection when a ping
 * fails. Each state change raises notifications and pulses waiters on _lockState.
 */
namespace ZalraVo.Common.Communication
{
    using System;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceProcess;
    using System.Threading;
    using System.Timers;
    using ZalraVo.Common.ComponentModel;

    public abstract class SmartConnection : ObservableObject, IDisposable
    {
        protected object _lockState = new object();

        public SmartConnection()
        {
            State = ConnectionState.Disconnected;

            // One-shot retry timer: each firing queues a single ManageConnection pass, and its
            // interval stays at the System.Timers.Timer default of 100 ms until ReconnectInterval
            // is set.
            wakeupTimer = new System.Timers.Timer();
            wakeupTimer.Elapsed += (s, a) => InvokeManageConnection();
            wakeupTimer.AutoReset = false;
        }

        protected void InitKeepAlive(TimeSpan pingInterval)
        {
            keepAliveTimer = new System.Timers.Timer();
            keepAliveTimer.Interval = pingInterval.TotalMilliseconds;
            keepAliveTimer.Elapsed += new ElapsedEventHandler(keepAliveTimer_Elapsed);
            keepAliveTimer.AutoReset = true;
            keepAliveTimer.Start();
        }

        public double ReconnectInterval
        {
            get { return wakeupTimer.Interval; }
            set { wakeupTimer.Interval = value; }
        }

        protected abstract bool Connect();

        protected abstract void Disconnect();

        protected virtual void OnConnectionAttempt() { }

        protected virtual void OnFatalError(string method, Exception ex) { }

        protected virtual bool OnKeepAlive() { return true; }

        /// <summary>
        /// True only between Open and Close; ManageConnection connects while this is true and
        /// disconnects once it is false.
        /// </summary>
        protected bool IsEnabled { get { return isOpened && !isClosed; } }

        /// <summary>
        /// Lets a derived class report a lost link. While a transaction is running it only marks
        /// the state, and ConnectTransaction then treats the attempt as failed. Otherwise
        /// ManageConnection runs on the calling thread and reconnects if the connection is still
        /// enabled.
        /// </summary>
        protected void SetDisconnected()
        {
            lock (_lockState)
            {
                ChangeState(ConnectionState.Disconnected);

                if (isBusy)
                    return;
            }
            ManageConnection();
        }

        private void InvokeManageConnection()
        {
            ThreadPool.QueueUserWorkItem(s => ManageConnection());
        }

        /// <summary>
        /// Chooses at most one transaction: Connected while disabled leads to a disconnect, and
        /// Disconnected while enabled leads to a connect. Connecting, Disconnecting or a busy flag
        /// mean there is nothing to do. Exceptions, including ones thrown by Connect or Disconnect,
        /// go to OnFatalError and are returned rather than thrown.
        /// </summary>
        private Exception ManageConnection()
        {
            try
            {
                Action action = null;

                lock (_lockState)
                {
                    if (isBusy)
                        return null;

                    var isDisabled = !IsEnabled;

                    if (State == ConnectionState.Connected && isDisabled)
                    {
                        ChangeState(ConnectionState.Disconnecting);
                        action = DisconnectTransaction;
                    }
                    else if (State == ConnectionState.Disconnected && !isDisabled)
                    {
                        ChangeState(ConnectionState.Connecting);
                        action = ConnectTransaction;
                    }

                    isBusy = action != null;
                }

                if (action != null)
                    action();

                return null;
            }
            catch (Exception ex)
            {
                OnFatalError("ManageConnection", ex);
                return ex;
            }
        }

        /// <summary>
        /// Finishes under the lock whatever Connect does. On a failure while enabled, the first
        /// retry is queued at once and isReconnect is set, so later failures wait for the wakeup
        /// timer; a success clears the flag. Example: fail, retry now, fail, wait
        /// ReconnectInterval, succeed; the next failure then retries at once again.
        /// </summary>
        private void ConnectTransaction()
        {
            OnConnectionAttempt();

            var connected = false;

            try
            {
                connected = Connect();
            }
            finally
            {
                lock (_lockState)
                {
                    isBusy = false;

                    // A state already forced to Disconnected during Connect, by SetDisconnected or
                    // a fault, counts as a failed attempt even if Connect returned true.
                    if (connected && State != ConnectionState.Disconnected)
                    {
                        ChangeState(ConnectionState.Connected);
                        isReconnect = false;
                        if (!IsEnabled)
                            InvokeManageConnection();
                    }
                    else
                    {
                        if (IsEnabled)
                        {
                            if (isReconnect)
                                wakeupTimer.Start();
                            else
                                InvokeManageConnection();

                            isReconnect = true;
                        }

                        ChangeState(ConnectionState.Disconnected);
                    }
                }
            }
        }

        private void DisconnectTransaction()
        {
            try
            {
                Disconnect();
            }
            finally
            {
                lock (_lockState)
                {
                    isBusy = false;
                    ChangeState(ConnectionState.Disconnected);
                }
            }
        }

        private void client_Faulted(object sender, EventArgs e)
        {
            lock (_lockState)
            {
                ChangeState(ConnectionState.Disconnected);
                if (isBusy)
                    return;
            }

            ManageConnection();
        }

        /// <summary>
        /// Blocks until the state is Connected or the connection is disabled, then throws if
        /// disabled. The caller must hold _lockState, since Monitor.Wait requires it. Close pulses
        /// the monitor so waiters wake and throw.
        /// </summary>
        protected void WaitForConnection()
        {
            while (!IsConnected && IsEnabled)
                Monitor.Wait(_lockState);

            if (!IsEnabled)
                throw new InvalidOperationException("SmartConnection is disabled. Cannot execute requests.");
        }

        public virtual void Open()
        {
            lock (_lockState)
            {
                if (isOpened)
                    throw new InvalidOperationException("Connection has been already opened.");
                if (isClosed)
                    throw new InvalidOperationException("Connection is closed.");

                isOpened = true;
                InvokeManageConnection();
            }
        }

        /// <summary>
        /// Marks the connection closed, wakes WaitForConnection callers so they throw, and blocks
        /// until the state is Disconnected. Monitor.Wait releases the lock so the queued pass can
        /// disconnect. A second call throws.
        /// </summary>
        public virtual void Close()
        {
            lock (_lockState)
            {
                if (isClosed)
                    throw new InvalidOperationException("Connection is already closed.");

                isClosed = true;
                InvokeManageConnection();
                Monitor.PulseAll(_lockState);
                while (State != ConnectionState.Disconnected)
                    Monitor.Wait(_lockState);
            }

            if (keepAliveTimer != null)
                keepAliveTimer.Close();
        }

        public bool IsConnected { get { return State == ConnectionState.Connected; } }

        public ConnectionState State { get; private set; }

        public event Action<SmartConnection, ConnectionState> StateChanged = (s, v) => { };

        /// <summary>
        /// Must run while holding _lockState, because Monitor.PulseAll needs it. State is set
        /// before any handler runs, and handler exceptions go to OnFatalError instead of escaping.
        /// </summary>
        protected void ChangeState(ConnectionState newState)
        {
            try
            {
                if (State != newState)
                {
                    var oldState = State;
                    State = newState;
                    try
                    {
                        OnPropertyChanged("State");
                        OnPropertyChanged("IsConnected");
                        OnStateChanged(oldState, newState);
                    }
                    finally
                    {
                        // Pulses in finally so Close and WaitForConnection still wake if a handler
                        // throws; only the two settled states wake them.
                        if (newState == ConnectionState.Connected || newState == ConnectionState.Disconnected)
                            Monitor.PulseAll(_lockState);
                    }
                }
            }
            catch (Exception ex)
            {
                OnFatalError("ChangeState", ex);
            }
        }

        protected virtual void OnStateChanged(ConnectionState oldState, ConnectionState newState)
        {
            StateChanged(this, newState);
        }

        public virtual void Dispose()
        {
            wakeupTimer.Dispose();
            if (keepAliveTimer != null)
                keepAliveTimer.Dispose();
        }

        /// <summary>
        /// Each ping runs outside the lock. A tick that finds a ping still running returns without
        /// pinging, and OnKeepAlive returning false marks the connection lost through
        /// SetDisconnected.
        /// </summary>
        private void keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool dead = false;

            try
            {
                lock (_lockState)
                {
                    if (State != ConnectionState.Connected || isKeepAliveBusy)
                        return;

                    isKeepAliveBusy = true;
                }

                dead = !OnKeepAlive();
            }
            finally
            {
                if (dead) SetDisconnected();

                lock (_lockState)
                    isKeepAliveBusy = false;
            }
        }

        private bool isBusy;
        private System.Timers.Timer wakeupTimer;
        private System.Timers.Timer keepAliveTimer;
        private bool isReconnect;
        private bool isOpened;
        private bool isClosed;
        private bool isKeepAliveBusy;
    }
}
