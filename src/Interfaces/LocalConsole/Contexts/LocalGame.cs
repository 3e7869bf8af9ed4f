/*
 * Runs the in-process game server from the console. "start" initializes and then starts it, and
 * "stop" stops it. While the server runs, every other command, including a repeated "start", goes
 * to the server's own console. EnterContext and LeaveContext hook and unhook the server console's
 * output to DataRoot.Write, so server output reaches the screen only while this context is
 * current. Destroy stops a running server and drops it from DataRoot, which then builds a fresh
 * one on next access.
 */
using System;

namespace Khronos.LocalConsole.Contexts
{
	using log4net;
	using Khronos.Game;
	using Khronos.Game.Console;

	[ContextName("LocalGame")]
	public class LocalGame : Context
	{
		private bool	 started;
		/// <summary>
		/// Set by any "start", even one that fails; Destroy uses it to decide whether to drop the
		/// shared server.
		/// </summary>
		private bool	 entered;

		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public LocalGame(DataRoot dataRoot) : base(dataRoot)
		{
			started = false;
			name = "LGame";
		}

		public override void EnterContext()
		{
			dataRoot.GameServer.ServerConsole.WriteEvent += new Console.WriteCallback(dataRoot.Write);
		}

		public override void HandleCommand(string command, string arguments)
		{
			// Stop is handled before forwarding, so the server console never sees it.
			if(command.Equals("stop"))
			{
				if(!started) return;
				started = false;

		 		if(log.IsDebugEnabled) log.Debug("Stopping game server");
				dataRoot.GameServer.Stop();
				if(log.IsDebugEnabled) log.Debug("Game server stopped");
				return;
			}

		  	if(started)
				dataRoot.GameServer.ServerConsole.HandleCommand(command, new ConsoleSender(ConsoleSender.SenderType.LOCAL, arguments));

			if(command.Equals("start"))
			{
				entered = true;
				if(started) return;

 		 		if(log.IsDebugEnabled) log.Debug("Initializing game server");

				// Now that config is finished, init our game server
				if(!dataRoot.GameServer.Initialize())
				{
					if(log.IsErrorEnabled) log.Error("Could not init game server. Check game server logs for more information.");
					dataRoot.WriteLine("Could not init game server. Check game server logs for more information.");
					return;
				}

				if(log.IsDebugEnabled) log.Debug("game server initialized. starting");

				// Now that the game server is initialized, start it
				if(!dataRoot.GameServer.Start())
				{
					if(log.IsErrorEnabled) log.Error("Could not start game server. Check game server logs for more information.");
					dataRoot.WriteLine("Could not start game server. Check game server logs for more information.");
					return;
				}

				started = true;

 			 	if(log.IsDebugEnabled) log.Debug("Game server started!");
				dataRoot.WriteLine("Game Server started!");
				return;
			}
		}

		public override void LeaveContext()
		{
			// A new delegate on the same target and method compares equal, so this removes the
			// handler added on entry.
			dataRoot.GameServer.ServerConsole.WriteEvent -= new Console.WriteCallback(dataRoot.Write);
		}

		public override void Destroy()
		{
			if(log.IsDebugEnabled) log.Debug("Destorying context");
			if(started)
				dataRoot.GameServer.Stop();

			if(entered)
				dataRoot.GameServer = null;
		}
	}
}
