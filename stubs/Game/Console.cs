// Stand-in for the game server's console (see Server.cs beside it): answers
// through WriteEvent, whoever listens.
using System;

namespace Khronos.Game.Console
{
	public class Console
	{
		public delegate void WriteCallback(string value);
		public event WriteCallback WriteEvent;

		private Server server;

		public Console(Server server)
		{
			this.server = server;
		}

		public void HandleCommand(string command, ConsoleSender sender)
		{
			if(command.Equals("who"))
			{
				Write("Characters in the world: " + server.World.Count);

				foreach(Khronos.Client.Character c in server.World)
					Write(" " + c.Name);
			}
			else
				Write("Unknown command '" + command + "'");
		}

		private void Write(string value)
		{
			if(WriteEvent != null)
				WriteEvent(value + "\n");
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
