/*
 * Keeps one client's connection state. ConnectToLogin and ConnectToGame look their server up by
 * name in Ice.Registry and return String.Empty on success, or else the reason for the failure.
 * Disconnect destroys any game session and clears both references. ConnectToGame passes UserID and
 * the notifier to the server, so Initialize and setting UserID come first.
 */
using System;

namespace Khronos.Client
{
	/// <summary>
	/// A connection to the login and game servers: finds the servers' objects
	/// through Ice and holds the game session and its message notifier.
	/// </summary>
	public class Client
	{
		private string			 userID;
		private string			 password;
		private bool			 connected;
		private ILoginTwoWay	 loginTwoWay;
		private IGameTwoWay		 gameTwoWay;
		private MessageNotifier	 messageNotifier;

		public bool Initialize()
		{
			// Repeated calls keep the same notifier, so handlers already attached to it stay
			// attached.
			if(messageNotifier == null)
				messageNotifier = new MessageNotifier();

			return true;
		}

		public string ConnectToLogin()
		{
			loginTwoWay = Ice.Registry.Find("Login") as ILoginTwoWay;

			if(loginTwoWay == null)
				return "the login server is not running";

			// Either connect sets this flag, so it does not tell which server was found.
			connected = true;
			return String.Empty;
		}

		public string ConnectToGame()
		{
			IGameServer server = Ice.Registry.Find("Game") as IGameServer;

			if(server == null)
				return "the game server is not running";

			gameTwoWay = server.Connect(userID, messageNotifier);
			connected = true;
			return String.Empty;
		}

		public void Disconnect()
		{
			if(gameTwoWay != null)
				gameTwoWay.Destroy();

			gameTwoWay = null;
			loginTwoWay = null;
			connected = false;
		}

		public string UserID{get{return userID;} set{userID = value;}}
		public string Password{get{return password;} set{password = value;}}
		public bool Connected{get{return connected;}}
		public ILoginTwoWay LoginTwoWay{get{return loginTwoWay;}}
		public IGameTwoWay GameTwoWay{get{return gameTwoWay;}}
		public MessageNotifier MessageNotifier{get{return messageNotifier;}}
	}
}
