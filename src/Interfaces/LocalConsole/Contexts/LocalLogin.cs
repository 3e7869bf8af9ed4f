/*
 * Runs the in-process login server. "start" initializes and then starts it, and "stop" stops it.
 * Once started, each other command goes to the server console, and the text it returns is written
 * out. Unlike the game context no output event is hooked, so EnterContext and LeaveContext do
 * nothing. Destroy stops a running server and, if "start" was ever issued, drops it from DataRoot
 * so the next access builds a new one.
 */
using System;

namespace Khronos.LocalConsole.Contexts
{
	using log4net;
	using Khronos.Login;
	using Khronos.Login.Console;

	[ContextName("LocalLogin")]
	public class LocalLogin : Context
	{
		private bool	 started;
		private bool	 entered;

		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public LocalLogin(DataRoot dataRoot) : base(dataRoot)
		{
			started = false;
			name = "LLogin";
		}

		public override void EnterContext()
		{
		}

		public override void HandleCommand(string command, string arguments)
		{

			// Start is checked before forwarding, so the server console never receives it; a
			// repeated start returns without effect.
			if(command.Equals("start"))
			{
				entered = true;
				if(started) return;

 		 		if(log.IsDebugEnabled) log.Debug("Initializing login server");

				// Now that config is finished, init our login server
				if(!dataRoot.LoginServer.Initialize())
				{
					if(log.IsErrorEnabled) log.Error("Could not init login server. Check login server logs for more information.");
					dataRoot.WriteLine("Could not init login server. Check login server logs for more information.");
					return;
				}

				if(log.IsDebugEnabled) log.Debug("login server initialized. starting");

				// Now that the login server is initialized, start it
				if(!dataRoot.LoginServer.Start())
				{
					if(log.IsErrorEnabled) log.Error("Could not start login server. Check login server logs for more information.");
					dataRoot.WriteLine("Could not start login server. Check login server logs for more information.");
					return;
				}

				started = true;

 			 	if(log.IsDebugEnabled) log.Debug("login server started!");
				dataRoot.WriteLine("Login Server Started");
				return;
			}

			// This runs before the stop branch, so "stop" is first passed to the server console
			// and then stops the server.
			if(started)
				dataRoot.WriteLine(dataRoot.LoginServer.ServerConsole.HandleCommand(command, new ConsoleSender(ConsoleSender.SenderType.LOCAL, arguments)));

			if(command.Equals("stop"))
			{
				if(!started) return;
				started = false;

		 		if(log.IsDebugEnabled) log.Debug("Stopping login server");
				dataRoot.LoginServer.Stop();
				if(log.IsDebugEnabled) log.Debug("login server stopped");
			}
		}

		public override void LeaveContext()
		{
		}

		public override void Destroy()
		{
			if(log.IsDebugEnabled) log.Debug("Destorying context");
			if(started)
				dataRoot.LoginServer.Stop();

			if(entered)
				dataRoot.LoginServer = null;
		}
	}
}
