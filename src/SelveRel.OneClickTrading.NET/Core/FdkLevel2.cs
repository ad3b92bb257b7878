/*
 * Bridges a native one-click trading client and a data feed. The constructor connects the feed,
 * hooks its tick and stop events, then starts a worker thread that opens a local client on the DLL
 * path and pumps its messages. Order-info, subscribe and unsubscribe messages are handled before
 * each message is dispatched back, and ticks for subscribed symbols are pushed to the client as
 * level-2 snapshots. The symbol-depth dictionary is shared by the worker thread and tick callbacks
 * under one lock. When the loop ends, the remaining subscriptions are released and the handlers
 * detached.
 */
using System;
using System.Threading;
using SelveRel.Extended;
using SelveRel.Extended.Events;
using SelveRel.Lrp;
using SelveRel.OneClickTrading.NET.Core.Generated;
using System.Collections.Generic;

namespace SelveRel.OneClickTrading.NET.Core
{
	internal class FdkLevel2 : OneClickTraderBase
	{
		private const int MSG_META_ORDERS_INFO = 3;
		private const int MSG_META_SUBSCRIBE_ON_SYMBOL = 11;
		private const int MSG_META_UNSUBSCRIBE_ON_SYMBOL = 12;
		private readonly DataFeedEnvironment _dfe;

		private readonly object m_synchronizer = new object();
		private LPtr m_handle;
		private string m_dllPath;
		private DataFeed m_dataFeed;

		/// <summary>
		/// Keyed by the client symbol plus SymbolPostfix. Each value's Depth is the depth currently
		/// subscribed on the feed for that key.
		/// </summary>
		private Dictionary<string, SymbolProperties> _symbolDepthDictionary;
		private Thread m_thread;
		private Generated.OneClickTrader m_oneClickTrader;
		private SelveRel.OneClickTrading.NET.Core.Generated.Converter m_converter;

		#region Control events
		internal event EventHandler Closing;
		internal event EventHandler<MarginInfoEventArgs> MarginCalculated;
		#endregion

		#region Lifecycle
		internal
		FdkLevel2(Parameters parameters)
			: base(parameters)
		{
			m_dllPath = parameters.DllPath;
			m_handle = parameters.Handle;

			IsServerAllowed = parameters.IsServerAllowed;
			_symbolDepthDictionary = new Dictionary<string, SymbolProperties>();

			// The builder must be created and reconnected before _dfe is read, because the
			// environment is taken from DataFeedBuilder._dfe afterwards.
			DataFeedBuilder.Create(parameters, this);
			DataFeedBuilder.Reconnect(MetaCompany.ToString(), L2Required, IsServerAllowed, IsDemo, ConnType, SymbolPostfix, SymbolPlusPostfix);
			_dfe = DataFeedBuilder._dfe;
			_dfe.FeedStopped += OnFeedStopped;
			
			m_dataFeed = _dfe.Instance;
			// If the feed instance is null, no tick handler is attached and no level-2 data is
			// ever pushed.
			if (m_dataFeed != null) m_dataFeed.Tick += OnTick;

			// The thread is started last so that every field the loop uses is already set.
			m_thread = new Thread(ThreadMethod);
			m_thread.Start();
		}
		void
		ThreadMethod()
		{
			try
			{
				// The client and both generated wrappers live only as long as the message loop,
				// and the client is disposed when Loop returns or throws.
				using (LocalClient client = new LocalClient(m_dllPath, "$Exceptions;MT4Exception@52A1D20BFDC244EEABA87A4C46EAFB2E;$OneClickTrader;GetMessage@15756CE49C16F95EB2FDC0F041808FE4;DispatchMessage@D0610DDD9538BC94D00D0EA597A2227E;OrderSend@884856217799F6D4B09EAF357AF98ADD;CloseAll@EFE0E9EB4935F046D09F4C0CE5237590;CloseProfit@F9E29CB62DE612376E75B621051CB503;CloseLoss@21385CD87C4DDD96BED2CA3BB02232F6;ClosePending@42DD5D0939EDACCCEBFFAFE92306EADF;CloseByVolumePercentage@FC213E28732393F38EE00BAE8A19CFBD;PushLevel2@14EB0406635E08C04F95116ADF4FCE8B;PushMargin@9E8B2F5455DC31C2B7CB4132580B5900;CloseAllBuy@9C1BB514989856C70722A75D9ADB3A64;CloseAllSell@6FC850EBAE3964D26D63C4D0BBA50D0D;$Converter;MetaSymbolInfoFromHandle@88646E7DBD99F23C1915B09C48204A13;MetaOrdersInfoFromHandle@D24970728845822ECF445BE1BB774461;MetaSubscribeOnSymbolFromHandle@24A9960DF5E00375EE6C2490C14DC804;MetaUnsubscribeOnSymbolFromHandle@E95910AD3C6DDF6BB7CBE35C936D7299;"))
				{
					m_oneClickTrader = new Generated.OneClickTrader(client);
					m_converter = new SelveRel.OneClickTrading.NET.Core.Generated.Converter(client);

					Loop();
				}
			}
			catch (Exception)
			{
			}
			// Any exception from the loop is swallowed above, so this cleanup runs on every exit
			// path.
			m_converter = null;
			m_oneClickTrader = null;
			if (m_dataFeed != null) m_dataFeed.Tick -= OnTick;
			m_dataFeed = null;

			// This reads the builder's current environment rather than the _dfe field.
			var feed = DataFeedBuilder._dfe;
			if (feed != null) feed.FeedStopped -= OnFeedStopped;
		}
		void
		Loop()
		{
			LPtr data = LPtr.Zero;
			// A negative result ends the loop. Zero means there is nothing to handle or dispatch.
			// A positive result, such as 11, is processed and then dispatched.
			int msg = m_oneClickTrader.GetMessage(m_handle, out data);
			while (msg >= 0)
			{
				if (msg > 0)
				{
					// Exceptions are swallowed inside, so one bad message does not stop the loop,
					// and the message is still dispatched.
					SafeProcessMessage(msg, data);
					m_oneClickTrader.DispatchMessage(m_handle, data);
				}
				data = LPtr.Zero;
				msg = m_oneClickTrader.GetMessage(m_handle, out data);
			}
			// Releases every subscription still recorded once the client stops delivering
			// messages.
			RaiseClosing();
		}
		void
		SafeProcessMessage(int msg, LPtr data)
		{
			try
			{
				if (MSG_META_ORDERS_INFO == msg)
				{
					ProcessMetaOrdersInfo(data);
				}
				else
				if (MSG_META_SUBSCRIBE_ON_SYMBOL == msg)
				{
					ProcessMetaSubscribeOnSymbol(data);
				}
				else
				if (MSG_META_UNSUBSCRIBE_ON_SYMBOL == msg)
				{
					ProcessMetaUnsubscribeOnSymbol(data);
				}
			}
			catch (Exception)
			{
			}
		}

		private void OnTick(object sender, TickEventArgs e)
		{
			// Only ticks for symbols known to the environment are considered; they are mapped to
			// the client-side name before the dictionary lookup.
			if (!String.IsNullOrEmpty(e.Tick.Symbol) && _dfe != null && _dfe._Symbols != null && _dfe._Symbols.ContainsKey(e.Tick.Symbol))
			{
				var metaCompanySymbol = _dfe._Symbols[e.Tick.Symbol].MetaSymbolName;
				lock (m_synchronizer)
				{
					if (_symbolDepthDictionary.ContainsKey(metaCompanySymbol))
					{
						// A fresh snapshot is built from each tick and pushed under the lock, so
						// it cannot interleave with subscription changes.
						Level2Storage storage = new Level2Storage();
						storage.Init(e);
						m_oneClickTrader.PushLevel2(m_handle, _symbolDepthDictionary[metaCompanySymbol].MetaSymbolName, storage);
					}
				}
			}
		}

		private void OnFeedStopped()
		{
			var feedStopped = FeedStopped;
			if (feedStopped != null) feedStopped();
		}

		internal event Action FeedStopped;

		#endregion

		void
		ProcessMetaOrdersInfo(LPtr data)
		{
			// A margin of 0 is pushed when there is no environment or level 2 is not required, so
			// the client always gets a reply.
			double marginRate = 0;
			if (_dfe != null && L2Required)
			{
				MetaOrdersInfoEventArgs info = new MetaOrdersInfoEventArgs(data, m_converter);
				marginRate = _dfe.CalculateMarginRightAway(info, SymbolPostfix);
			}

			m_oneClickTrader.PushMargin(m_handle, marginRate);
		}

		void
		ProcessMetaSubscribeOnSymbol(LPtr data)
		{
			if (_dfe != null)
			{
				MetaSubscribeOnSymbolEventArgs info = new MetaSubscribeOnSymbolEventArgs(data, m_converter);
				if (!String.IsNullOrEmpty(info.Symbol))
				{
					// For example, symbol "EURUSD" with postfix ".m" gives the key "EURUSD.m".
					string metaCompanySymbol = info.Symbol + SymbolPostfix;
					lock (m_synchronizer)
					{
					if (_symbolDepthDictionary.ContainsKey(metaCompanySymbol))
					{
						// The old depth is read before it is overwritten, so the builder sees both
						// the old and the new depth.
						DataFeedBuilder.ChangeSubscriptionDepth(true, metaCompanySymbol, _symbolDepthDictionary[metaCompanySymbol].Depth, info.Depth, IsDemo, ConnType);
						_symbolDepthDictionary[metaCompanySymbol].Depth = info.Depth;
					}
					else
					{
						// A new symbol is recorded first and then subscribed at the requested
						// depth.
						_symbolDepthDictionary.Add(metaCompanySymbol, new SymbolProperties(info.Symbol, info.Depth));
						DataFeedBuilder.SubscribeOnSymbol(true, metaCompanySymbol, info.Depth, IsDemo, IsServerAllowed, ConnType);
					}
					}
				}
			}
		}

		void
		ProcessMetaUnsubscribeOnSymbol(LPtr data)
		{
			if (_dfe != null)
			{
				MetaUnsubscribeOnSymbolEventArgs info = new MetaUnsubscribeOnSymbolEventArgs(data, m_converter);
				if (!String.IsNullOrEmpty(info.Symbol))
				{
					string metaCompanySymbol = info.Symbol + SymbolPostfix;
					lock (m_synchronizer)
					{
					if (_symbolDepthDictionary.ContainsKey(metaCompanySymbol))
					{
						// The unsubscribe call uses the recorded depth, so it must happen before
						// the entry is removed. Unknown symbols are ignored.
						DataFeedBuilder.UnSubscribeOnSymbol(true, metaCompanySymbol, _symbolDepthDictionary[metaCompanySymbol].Depth, IsDemo, ConnType);
						_symbolDepthDictionary.Remove(metaCompanySymbol);
					}
					}
				}
			}
		}

		void 
		RaiseClosing()
		{
			// Unsubscribe symbols
			if (_symbolDepthDictionary != null && _dfe != null)
			{
				// Iterates without taking the lock and leaves the dictionary's entries in place.
				foreach (KeyValuePair<string, SymbolProperties> pair in _symbolDepthDictionary)
				{
					DataFeedBuilder.UnSubscribeOnSymbol(true, pair.Key, pair.Value.Depth, IsDemo, ConnType);
				}
			}
		}

	}
}
