// Stand-in for the game server of The Apostles Of Khronos, which is not part of
// this repository. It keeps the characters in memory, serves each connected
// client a game session through Ice, and has a console that answers 'who'.
using System;
using System.Collections;

namespace Khronos.Game
{
	using log4net;
	using Khronos.Client;

	public class Server : IGameServer
	{
		private ArrayList		 characters = new ArrayList();	// every character; its index is its object id
		private Hashtable		 owners = new Hashtable();		// character -> user id
		private Hashtable		 world = new Hashtable();		// character in the world -> position
		private ArrayList		 sessions = new ArrayList();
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
			return true;
		}

		public bool Start()
		{
			running = true;
			Ice.Registry.Add("Game", this);
			return true;
		}

		public void Stop()
		{
			running = false;
			Ice.Registry.Remove("Game", this);

			foreach(Session s in sessions)
				s.Notifier.Disconnect("the game server stopped");

			sessions.Clear();
			world.Clear();
		}

		public IGameTwoWay Connect(string userID, MessageNotifier notifier)
		{
			if(log.IsDebugEnabled) log.Debug("[Game] " + userID + " connected");

			Session s = new Session(this, userID, notifier);
			sessions.Add(s);
			return s;
		}

		public Console.Console ServerConsole{get{return serverConsole;}}
		public ICollection World{get{return world.Keys;}}

		private class Session : IGameTwoWay
		{
			private Server			 server;
			private string			 userID;
			private MessageNotifier	 notifier;
			private Character		 selected;

			public Session(Server server, string userID, MessageNotifier notifier)
			{
				this.server = server;
				this.userID = userID;
				this.notifier = notifier;
			}

			public MessageNotifier Notifier{get{return notifier;}}

			public void GetCharacterList()
			{
				for(int i = 0;i < server.characters.Count;i++)
					if(userID.Equals(server.owners[server.characters[i]]))
						notifier.SendCharacter((Character)server.characters[i], i.ToString());
			}

			public void CreateCharacter(Character character)
			{
				if(Find(character.Name) != null)
					return;

				server.characters.Add(character);
				server.owners[character] = userID;
			}

			public bool SelectCharacter(string name)
			{
				Character c = Find(name);

				if(c == null || !userID.Equals(server.owners[c]))
					return false;

				selected = c;
				return true;
			}

			public void AddToWorld()
			{
				if(selected == null)
					return;

				if(!server.world.Contains(selected))
					server.world[selected] = new Position(0, 1); // the start zone

				notifier.SendPosition((Position)server.world[selected], 0);
			}

			public void Destroy()
			{
				server.sessions.Remove(this);

				if(selected != null)
					server.world.Remove(selected);
			}

			public void ice_ping()
			{
				if(!server.running || !server.sessions.Contains(this))
					throw new Exception("the game session no longer exists");
			}

			private Character Find(string name)
			{
				foreach(Character c in server.characters)
					if(c.Name.Equals(name))
						return c;

				return null;
			}
		}
	}
}
