/*
 * Shared state handed to every context: console input and output, plus a lazily built script
 * compiler, game server, login server and remote client. Write prints to the console and logs the
 * text with newlines removed; WriteLine appends a newline. Each getter builds its object on first
 * access. Setting a property to null, as the local contexts do on Destroy, makes the next access
 * create a fresh instance.
 */
using System;

namespace Khronos.LocalConsole
{
	using log4net;
	using Khronos.Scripting;
	using Khronos.Game;
	using Khronos.Login;
	using Khronos.Client;

	public class DataRoot
	{
		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public void WriteLine(string value)
		{ Write(value + "\n");}

		public void Write(string value)
		{
			System.Console.Write(value);

			if(log.IsInfoEnabled) log.Info("[Console Write] " + value.Replace("\n",""));
		}

		private Compiler compiler;
		public Compiler Compiler
		{
			get
			{
				if(compiler == null)
					return compiler = new Compiler();

				return compiler;
			}
			set
			{
				compiler = value;
			}
		}

		public string ReadLine()
		{
			return System.Console.ReadLine();
		}

		private Khronos.Game.Server gameServer;
		public Khronos.Game.Server GameServer
		{
			get
			{
				if(gameServer == null)
					return gameServer = new Khronos.Game.Server();

				return gameServer;
			}
			set
			{
				gameServer = value;
			}
		}

		private Khronos.Login.Server loginServer;
		public Khronos.Login.Server LoginServer
		{
			get
			{
				if(loginServer == null)
					return loginServer = new Khronos.Login.Server();

				return loginServer;
			}
			set
			{
				loginServer = value;
			}
		}

		private Khronos.Client.Client remoteConnection;
		public Khronos.Client.Client RemoteConnection
		{
			get
			{
				if(remoteConnection == null)
					return remoteConnection = new Khronos.Client.Client();

				return remoteConnection;
			}
			set
			{
				remoteConnection = value;
			}
		}
	}
}
