/*
 * Drives a network game client from the console. EnterContext creates and initializes a single
 * Client and starts a 10-second timer whose handler pings the server while connected; LeaveContext
 * stops that timer. "connect" logs in and requests the character list, and "createchar" and
 * "selectchar" act on the server through the client's two-way proxy. The MessageNotifier handlers
 * print what the server sends back. Destroy disconnects and swallows any error.
 */
using System;

namespace Khronos.LocalConsole.Contexts
{
	using Khronos.Game;
	using Khronos.Client;
	using Ice;

	[ContextName("remotegame")]
	public class RemoteGame : Context
	{
		private Client				client;
		private System.Timers.Timer	timer;
		private bool				entered;

		public RemoteGame(DataRoot dataRoot) : base(dataRoot)
		{
			name = "RGame";
			// The interval is in milliseconds, so noop fires every 10 seconds once the timer is
			// started.
			timer = new System.Timers.Timer(10000d);
			timer.Elapsed += new System.Timers.ElapsedEventHandler(noop);
		}

		public override void EnterContext()
		{
			// The client is created only once; entering again after leaving skips this block, so
			// the timer is not restarted.
			if(client == null)
			{
				entered = true;
				timer.Start();
				Console.WriteLine("Starting up... ");

				client = new Client();

				if(!client.Initialize())
					Console.WriteLine("Could not init client.");

			}
		}

		public override void LeaveContext()
		{
			timer.Stop();
		}

		public override void Destroy()
		{
			if(entered)
			{
				try
				{
					client.Disconnect();
					client = null;
				}
				catch{}
			}
		}

		public override void HandleCommand(string command, string arguments)
		{
			// Arguments are split on single spaces, so "connect bob pw" gives args {"bob", "pw"};
			// empty arguments leave args empty.
			String[] args = new String[0];

			if(arguments.Length > 0)
				args = arguments.Split(char.Parse(" "));

			if(command.Equals("connect"))
			{
				if(args.Length < 2)
				{
					Console.WriteLine("Usage: connect <user> <password>");
					return;
				}

				client.UserID = args[0];
				client.Password = args[1];

				// create our event handlers
				client.MessageNotifier.DisconnectEvent += new ReceiverEvents.Disconnect(MessageNotifier_DisconnectEvent);

				// An empty string means success; any other text is the reason the connection
				// failed.
				string result = client.ConnectToGame();

				if(result.Length > 0)
				{
					Console.WriteLine(result);
					return;
				}

				Console.WriteLine("Connected.");

				// These need to be added after we are connected because they are on
				// channel specific objects
				client.MessageNotifier.SendCharacterEvent += new ReceiverEvents.SendCharacter(MessageNotifier_SendCharacterEvent);
				client.MessageNotifier.SendPositionEvent += new ReceiverEvents.SendPosition(MessageNotifier_SendPositionEvent);

				try
				{
					client.GameTwoWay.GetCharacterList();
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}

			if(command.Equals("selectchar"))
			{
				try
				{
					// With no argument, args[0] throws, and the catch below prints the exception.
					if(client.Connected)
					{
						if(!client.GameTwoWay.SelectCharacter(args[0]))
							throw new Exception("Couldn't select character");

						Console.WriteLine("selected char, adding to world!");
						client.GameTwoWay.AddToWorld();
					}
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
					return;
				}
			}

			if(command.Equals("createchar"))
			{
				if(args.Length == 0)
				{
					Console.WriteLine("Usage: createchar <name>");
					return;
				}

				Character c = new Character();
				c.Name = args[0];

				try
				{
					// The character list is requested whether or not the create call ran.
					if(client.Connected)
						client.GameTwoWay.CreateCharacter(c);

					client.GameTwoWay.GetCharacterList();
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}
		}

		private void MessageNotifier_SendCharacterEvent(Character @char, String objectID)
		{
			Console.WriteLine("Received character. Name: " + @char.Name + " objectID: " + objectID);
		}

		private void MessageNotifier_DisconnectEvent(string reason)
		{
			Console.WriteLine("Disconnected: " + reason);
		}

		private void MessageNotifier_SendPositionEvent(Position pos, short regionId)
		{
			Console.WriteLine("received position update x: " + pos.X + " zoneid: " + pos.ZoneID + " region: " + regionId);
		}

		/// <summary>
		/// Runs on a thread-pool thread; any exception from the ping is printed here.
		/// </summary>
		private void noop(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if(client == null)
					return;

				if(client.Connected)
					client.GameTwoWay.ice_ping();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void PositionUpdate(short sessionId, Position pos)
		{

		}
	}
}
