/*
 * Listens on one TCP endpoint and turns each accepted connection into a TLorriVio, which is passed
 * to OnNewClientConnected. The constructor binds a non-blocking socket, and Activate starts
 * listening with one asynchronous accept. AsyncAccept starts the next accept each time one
 * completes, so one accept is pending while the server runs. Each accepted socket is wrapped on a
 * pool thread and starts receiving only after the handlers have run. Deactivate or Dispose close
 * the listener, which ends the accept chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LorriVio
{
	/// <summary>
	/// The TCP server
	/// </summary>
	public class TCPServer:IDisposable
	{
		#region variables

		/// <summary>
		/// The Delegate for the new client connection event
		/// </summary>
		public delegate void NewClientConnectedDlg(TCPServer sender,TLorriVio socket);

		/// <summary>
		/// The Delegate instance for the new client connection event
		/// </summary>
		private NewClientConnectedDlg NewClientConnectedHandler;

        /// <summary>
        /// The Core Socket for the TCP server.
        /// </summary>
		protected Socket m_Socket;

		/// <summary>
		/// Set by Activate, cleared by Deactivate: a listening socket is never Connected
		/// </summary>
		private bool m_Active;

		#endregion

		#region events

		/// <summary>
		/// Occurs when a new client has been connected
		/// </summary>
		public event NewClientConnectedDlg OnNewClientConnected
		{
			add
			{
				NewClientConnectedHandler += value;
			}
			remove
			{
				NewClientConnectedHandler -= value;
			}
		}

		#endregion

		#region constructor and destructor

		/// <summary>
		/// Constuctor
		/// </summary>
		/// <param name="address">IPAddress to listen on</param>
		/// <param name="port">Port number to listen on</param>
		public TCPServer(IPAddress address, int port)
		{
			m_Socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
			m_Socket.Bind(new IPEndPoint(address,port));
			// Non-blocking mode is set before Activate, so accepts only happen through
			// BeginAccept.
			m_Socket.Blocking = false;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Invokes asynchronous accept
		/// </summary>
		/// <param name="ar">The Asynchronous state of the accept</param>
		private void AsyncAccept(IAsyncResult ar)
		{
			Socket listener = (Socket)ar.AsyncState;

			// A negative handle ends the accept chain without starting another accept.
			if(listener.Handle.ToInt32() < 0)
				return;
			Socket socket;
			try
			{
				socket = listener.EndAccept(ar);
			}
			catch(SocketException)
			{
				// the client reset its connection before the accept completed: go on accepting the others
				listener.BeginAccept(new AsyncCallback(AsyncAccept),listener);
				return;
			}
			catch(System.Exception)
			{
				// Any other failure, such as EndAccept on a closed listener, ends the chain and no
				// further accept is started.
				return;
			}

			// The next accept starts before the new client is handled, so a slow handler does not
			// delay other connections.
			listener.BeginAccept(new AsyncCallback(AsyncAccept),listener);

			ThreadPool.QueueUserWorkItem(new WaitCallback(NewClientConnectedWorkItem),socket);
		}

        /// <summary>
        /// The New Client Connected Worker item
        /// </summary>
        /// <param name="o_socket">The Socket object that contains client information</param>
		protected void NewClientConnectedWorkItem(object o_socket)
		{
			Socket socket = (Socket)o_socket;
			// This runs on a pool thread, so subscriber code blocks neither the accept callback
			// nor other clients.
			TLorriVio lorrivio = new TLorriVio(socket);

			if(NewClientConnectedHandler != null)
				NewClientConnectedHandler(this,lorrivio);
			lorrivio.StartReceiving(); // only now, when the owner of the new socket has attached its handlers
		}

		#endregion

		/// <summary>
		/// Activates the Server
		/// </summary>
		public void Activate()
		{
			// The backlog of 100 limits how many connections may wait to be accepted.
			m_Socket.Listen(100);
			m_Socket.BeginAccept(new AsyncCallback(AsyncAccept),m_Socket);
			m_Active = true;
		}

		/// <summary>
		/// Deactivates the Server
		/// </summary>
		public void Deactivate()
		{
			m_Active = false;
			m_Socket.Close();
		}

		/// <summary>
		/// Determines if the Server is active or not
		/// </summary>
		public bool Active
		{
			get
			{
				return m_Active;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Shuts down and closes the server socket
		/// </summary>
		public void Dispose()
		{
			// Shutdown and Close are only attempted when a listener socket exists.
			if(m_Socket == null)
				return;

			m_Active = false;
			if(m_Socket.Connected)
				m_Socket.Shutdown(SocketShutdown.Both);

			if(m_Socket.Handle.ToInt32() != -1)
				m_Socket.Close();
		}

		#endregion
	}
}
