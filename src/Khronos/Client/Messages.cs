using System;

namespace Khronos.Client
{
	/// <summary>What the login server answers a client; it checks the account on every call.</summary>
	public interface ILoginTwoWay
	{
		string Permissions(string userID, string password);
		string ExecuteCommand(string command, string userID, string password, string arguments);
	}

	/// <summary>The game server: opens one session for each client that connects.</summary>
	public interface IGameServer
	{
		IGameTwoWay Connect(string userID, MessageNotifier notifier);
	}

	/// <summary>A client's game session; the server answers through the client's MessageNotifier.</summary>
	public interface IGameTwoWay : Ice.Proxy
	{
		void GetCharacterList();
		bool SelectCharacter(string name);
		void AddToWorld();
		void CreateCharacter(Character character);
		void Destroy();
	}

	public class ReceiverEvents
	{
		public delegate void Disconnect(string reason);
		public delegate void SendCharacter(Character character, string objectID);
		/// <summary>
		/// regionId travels beside the position and is separate from Position.ZoneID.
		/// </summary>
		public delegate void SendPosition(Position pos, short regionId);
	}

	/// <summary>The client's side of a session: the server raises these events on it.</summary>
	public class MessageNotifier
	{
		public event ReceiverEvents.Disconnect		 DisconnectEvent;
		public event ReceiverEvents.SendCharacter	 SendCharacterEvent;
		public event ReceiverEvents.SendPosition	 SendPositionEvent;

		/// <summary>
		/// Each raiser does nothing when no handler is subscribed. An exception from a handler
		/// propagates back to whoever raised the event.
		/// </summary>
		public void Disconnect(string reason)
		{
			if(DisconnectEvent != null) DisconnectEvent(reason);
		}

		public void SendCharacter(Character character, string objectID)
		{
			if(SendCharacterEvent != null) SendCharacterEvent(character, objectID);
		}

		public void SendPosition(Position pos, short regionId)
		{
			if(SendPositionEvent != null) SendPositionEvent(pos, regionId);
		}
	}

	public class Character
	{
		private string name;

		public string Name{get{return name;} set{name = value;}}
	}

	/// <summary>
	/// Read-only after construction: a new position means a new object.
	/// </summary>
	public class Position
	{
		private float x;
		private int	  zoneID;

		public Position(float x, int zoneID)
		{
			this.x = x;
			this.zoneID = zoneID;
		}

		public float X{get{return x;}}
		public int ZoneID{get{return zoneID;}}
	}
}
