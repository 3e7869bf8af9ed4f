// Stand-in for the login server's console (see Server.cs beside it): returns
// its answer, and nothing for a command it doesn't know.
using System;

namespace Khronos.Login.Console
{
	public class Console
	{
		private Server server;

		public Console(Server server)
		{
			this.server = server;
		}

		public string HandleCommand(string command, ConsoleSender sender)
		{
			if(!command.Equals("users"))
				return String.Empty;

			string reply = "Accounts: " + server.Accounts.Count;

			foreach(string[] account in server.Accounts)
				reply += "\n " + account[0] + " (" + account[2] + ")";

			return reply;
		}
	}

	public class ConsoleSender
	{
		public enum SenderType { LOCAL, REMOTE }

		private SenderType type;
		private string	   arguments;

		public ConsoleSender(SenderType type, string arguments)
		{
			this.type = type;
			this.arguments = arguments;
		}

		public SenderType Type{get{return type;}}
		public string Arguments{get{return arguments;}}
	}
}
