/*
 * Adapts a WCF client proxy to SmartConnection by overriding its Connect, Disconnect and
 * OnKeepAlive, while subclasses supply how to create the client and how to open, close and ping
 * it. Every Connect replaces the current client, and that client's Faulted event marks the
 * connection disconnected. Callers run work through ExecuteRequest synchronously or through
 * EnqueueRequest on the thread pool. A communication error during a request also marks the
 * connection disconnected.
 */
using System;
using ZalraVo.Common.Communication;
using System.ServiceModel;

namespace ZalraVo.Common.WCF
{
    public abstract class WcfSmartConnection<T> : ZalraVo.Common.Communication.SmartConnection
        where T: class, ICommunicationObject
    {
        private T client;

        protected abstract T CreateClient();
        protected abstract bool OpenRequest(T client);

        public WcfSmartConnection()
        {
        }

        protected virtual void CloseRequest(T client)
        {
        }

        protected virtual void PingRequest(T client)
        {
        }

        protected virtual void OnCommunicationFailed(Exception ex)
        {
        }

        #region SmartConnection

        protected override bool Connect()
        {
            // Stays false if the client cannot be created or opened.
            bool connected = false;
            try
            {
                client = CreateClient();
                client.Faulted += client_Faulted;

                try
                {
                    // Any exception from OpenRequest is swallowed and the result stays false; only
                    // failures while creating the client or subscribing to it reach the outer
                    // handler.
                    connected = OpenRequest(client);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Communication errors are reported and end as a failed connect; any other
                // exception propagates.
                if (ex is CommunicationException)
                    OnCommunicationFailed(ex);
                else
                    throw;
            }

            return connected;
        }

        protected override void Disconnect()
        {
            try
            {
                CloseRequest(client);
                client.Close();
            }
            catch (Exception ex)
            {
                if (ex is CommunicationException)
                    OnCommunicationFailed(ex);
                else
                    throw;
            }
        }

        private void client_Faulted(object sender, EventArgs e)
        {
            SetDisconnected();
        }

        public virtual bool ExecuteRequest(Action<T> request, bool waitForConnection)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            T currentClient;

            // The lock guards only the state check and the client snapshot; the request itself
            // runs outside it, so a slow call doesn't block other callers.
            lock (_lockState)
            {
                if (waitForConnection)
                    WaitForConnection();
                else if (State != ConnectionState.Connected)
                    return false;

                currentClient = client;
            }

            try
            {
                request(currentClient);
            }
            catch (FaultException)
            {
                // FaultException derives from CommunicationException, so catching it first lets
                // service-side faults propagate without marking the connection disconnected.
                throw;
            }
            catch (CommunicationException)
            {
                SetDisconnected();
                throw;
            }

            return true;
        }

        public void EnqueueRequest(Action<T> request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The request runs later on a pool thread and waits for a connection; its failures go
            // to OnFatalError and never back to the caller.
            System.Threading.ThreadPool.QueueUserWorkItem(ExecuteAsyncRequest, request);
        }

        private void ExecuteAsyncRequest(object arg)
        {
            try
            {
                ExecuteRequest((Action<T>)arg, waitForConnection: true);
            }
            catch (Exception ex)
            {
                OnFatalError("ExecuteAsyncRequest", ex);
            }
        }

        public override void Close()
        {
            base.Close();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override bool OnKeepAlive()
        {
            try
            {
                // When the state is not Connected, the ping is skipped and ExecuteRequest returns
                // false, yet this method still returns true.
                ExecuteRequest(PingRequest, waitForConnection: false);
                return true;
            }
            catch (CommunicationException cex)
            {
                OnCommunicationFailed(cex);
                return false;
            }
            catch (Exception ex)
            {
                OnFatalError("OnKeepAlive", ex);
                return false;
            }
        }

        #endregion SmartConnection
    }
}
