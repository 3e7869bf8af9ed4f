/*
 * Talks to a remote login server through the shared DataRoot.RemoteConnection client. "connect"
 * takes a user and password, either from the arguments or by prompting, then initializes the
 * connection and connects. Once connected, every command is sent to the server with the stored
 * credentials and the reply is written out; this includes "connect" and "mypermissions". A failed
 * call marks the context disconnected so "connect" works again. Destroy disconnects if any command
 * was handled.
 */
using System;

namespace Khronos.LocalConsole.Contexts
{
	using log4net;
	using Khronos.Login;
	using Khronos.Client;

	[ContextName("RemoteLogin")]
	public class RemoteLogin : Context
	{
		/// <summary>
		/// Kept after connect because each later server call passes it along with the user ID.
		/// </summary>
		private string	 password;
		private bool	 entered;
		private bool	 connected;
		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public RemoteLogin(DataRoot dataRoot) : base(dataRoot)
		{
			connected = false;
			name = "RLogin";
		}

		public override void EnterContext()
		{
		}

		public override void HandleCommand(string command, string arguments)
		{
			entered = true;

			if(connected)
			{
				if(command.Equals("mypermissions"))
					dataRoot.WriteLine("Your permissions are: " + dataRoot.RemoteConnection.LoginTwoWay.Permissions(dataRoot.RemoteConnection.UserID, password).ToString());

				try
				{
					dataRoot.WriteLine(dataRoot.RemoteConnection.LoginTwoWay.ExecuteCommand(command, dataRoot.RemoteConnection.UserID, password, arguments));
				}
				catch(Exception e)
				{
					if(log.IsErrorEnabled) log.Error("Could not complete message to login server",e);
					connected = false;
				}
			}

			if(command.Equals("connect"))
			{
				if(connected) return;

				// it's possible they are doing an 'easy' connect so username and
				// password are on the same line
				if(arguments.Split(char.Parse(" ")).Length < 2)
				{
					// They aren't and so we need to ask for it
					dataRoot.WriteLine("Username: ");
					dataRoot.RemoteConnection.UserID = dataRoot.ReadLine();
					dataRoot.WriteLine("Password: ");
					password = dataRoot.ReadLine();
				}
				else
				{
					// They are and so we need to get what we can from it
					dataRoot.RemoteConnection.UserID = arguments.Split(char.Parse(" "))[0];
					this.password = arguments.Split(char.Parse(" "))[1];
				}

				if(!dataRoot.RemoteConnection.Initialize())
					dataRoot.WriteLine("Could not initialize remote connection. Check logs for more information");
				else
				{
					string reason = dataRoot.RemoteConnection.ConnectToLogin();

					// ConnectToLogin returns an empty string on success and a reason otherwise.
					if(!reason.Length.Equals(0))
					{
						if(log.IsWarnEnabled) log.Warn("Could not connect to login server. Reason: " + reason);
						dataRoot.WriteLine("Could not connect to login server. Reason: " + reason);
					}
					else
					{
						connected = true;
						dataRoot.WriteLine("Successfully connected to login server");
					}
				}
			}
		}

		public override void LeaveContext()
		{
		}

		public override void Destroy()
		{
			if(entered)
			{
				dataRoot.RemoteConnection.Disconnect();
				connected = false;
			}
		}
	}
}
