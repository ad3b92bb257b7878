/*
 * Event data for a connection, holding the server string and the login number given at
 * construction; neither can change afterwards.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class ConnectedEventArgs : EventArgs
	{
		private readonly string _server;
		private readonly int _login;

		public ConnectedEventArgs(string server, int login)
		{
			_server = server;
			_login = login;
		}

		public string Server
		{
			get { return _server; }
		}

		public int Login
		{
			get { return _login; }
		}
	}
}
