// Stand-in for the login server of The Apostles Of Khronos, which is not part of
// this repository. It reads its accounts from config/accounts.cfg (name,
// password and permissions a line), serves them to clients through Ice, and
// has a console that answers 'users'.
using System;
using System.IO;
using System.Collections;

namespace Khronos.Login
{
	using log4net;
	using Khronos.Client;

	public class Server : ILoginTwoWay
	{
		private Hashtable		 accounts = new Hashtable(); // name -> { name, password, permissions }
		private bool			 running;
		private Console.Console	 serverConsole;

		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public Server()
		{
			serverConsole = new Console.Console(this);
		}

		public bool Initialize()
		{
			if(!File.Exists("config/accounts.cfg"))
			{
				if(log.IsErrorEnabled) log.Error("[Login] Accounts file config/accounts.cfg not found");
				return false;
			}

			foreach(string line in File.ReadAllLines("config/accounts.cfg"))
			{
				string[] account = line.Split(char.Parse(" "));

				if(account.Length == 3)
					accounts[account[0]] = account;
			}

			return true;
		}

		public bool Start()
		{
			running = true;
			Ice.Registry.Add("Login", this);
			return true;
		}

		public void Stop()
		{
			running = false;
			Ice.Registry.Remove("Login", this);
		}

		public string Permissions(string userID, string password)
		{
			string[] account = Account(userID, password);

			if(account == null)
				return "none";

			return account[2];
		}

		public string ExecuteCommand(string command, string userID, string password, string arguments)
		{
			if(!running)
				throw new Exception("the login server is not running");

			if(Account(userID, password) == null)
				return "Access denied";

			return serverConsole.HandleCommand(command, new Console.ConsoleSender(Console.ConsoleSender.SenderType.REMOTE, arguments));
		}

		private string[] Account(string userID, string password)
		{
			string[] account = (string[])accounts[userID];

			if(account == null || !account[1].Equals(password))
				return null;

			return account;
		}

		public Console.Console ServerConsole{get{return serverConsole;}}
		public ICollection Accounts{get{return accounts.Values;}}
	}
}
