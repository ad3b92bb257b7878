/*
 * Fetches the latest version number and changelog on a background thread and reports them through
 * a static event. CheckVersion starts a worker thread unless one is already running. The worker
 * asks Octl2ServiceProxy for a version string and a URL, downloads the URL into a temporary file,
 * reads that file as the changelog and deletes it, then raises VersionInfoReceived with both
 * values. Subscribers are called on that worker thread, not on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using SelveRel.OneClickTrading.NET.Core.OCTL2Service;
using System.Threading;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class VersionChecker
    {
        /// <summary>
        /// Backing delegate for VersionInfoReceived. It is changed only through compare-and-swap in
        /// the accessors, so adds and removes from several threads at once lose no handlers.
        /// </summary>
        private static EventHandler<NewVersionInfoEventArgs> _versionInfoReceived;

        private static Thread _thread;

        /// <summary>
        /// Событие вызывается в фоновом потоке (при необходимости следует использовать BeginInvoke).
        /// </summary>
        internal static event EventHandler<NewVersionInfoEventArgs> VersionInfoReceived
        {
            add
            {
                EventHandler<NewVersionInfoEventArgs> prevHandler;
                EventHandler<NewVersionInfoEventArgs> newHandle;

                // Lock-free add: the combined delegate is built from a snapshot and published only
                // if the field still holds that snapshot. If another thread changed the field in
                // between, the loop retries with the fresh value.
                do
                {
                    prevHandler = _versionInfoReceived;
                    newHandle = (EventHandler<NewVersionInfoEventArgs>)Delegate.Combine(prevHandler, value);
                    // atomically assign handler 
                } while (Interlocked.CompareExchange(ref _versionInfoReceived, newHandle, prevHandler) != prevHandler);
            }
            remove
            {
                EventHandler<NewVersionInfoEventArgs> prevHandler;
                EventHandler<NewVersionInfoEventArgs> newHandle;

                do
                {
                    prevHandler = _versionInfoReceived;
                    newHandle = (EventHandler<NewVersionInfoEventArgs>)Delegate.Remove(prevHandler, value);
                    // atomically assign handler 
                } while (Interlocked.CompareExchange(ref _versionInfoReceived, newHandle, prevHandler) != prevHandler);
            }
        }

        internal static void CheckVersion()
        {
            // A new thread starts when none was made yet or the previous one is no longer in the
            // Running state, for example after it has finished.
            if (_thread == null || _thread.ThreadState != ThreadState.Running)
            {
                _thread = new Thread(CheckVersionInThread);
                _thread.Start();
            }
        }

        private static void CheckVersionInThread()
        {
            // Any exception, for example from the service call or the download, ends the check
            // without raising the event.
            try
            {
                String productCompany = Settings.ConfigurationLoader.GetProductCompany();

                String version, url;
                Octl2ServiceProxy.GetVersionSettings(productCompany, out version, out url);

                // A missing version or URL ends the check quietly, and no event is raised.
                if (String.IsNullOrEmpty(version) || String.IsNullOrEmpty(url))
                {
                    return;
                }

                String changelog = String.Empty;
                
                // A fresh GUID gives the file a unique name in the temp folder, so separate checks
                // never share a file.
                String path = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(url, path);
                }
                // If the file was not created, the changelog stays empty and the event is still
                // raised with the version.
                if (File.Exists(path))
                {
                    changelog = File.ReadAllText(path);
                    File.Delete(path);
                }

                if (_versionInfoReceived != null)
                {
                    // The sender is null because the class is static and has no instance.
                    _versionInfoReceived(null, new NewVersionInfoEventArgs(version, changelog));
                }
            }
            catch (Exception)
            {}
        }
    }
}
