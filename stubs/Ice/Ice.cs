// Stand-in for ZeroC Ice, which no registry here serves: a proxy that can be
// pinged, and one process-wide table of objects by name. A server adds its
// object when it starts; a client of the same process looks it up (a
// collocated call), and finds nothing once that server has stopped.
using System.Collections;

namespace Ice
{
	public interface Proxy
	{
		void ice_ping();
	}

	public class Registry
	{
		private static Hashtable objects = Hashtable.Synchronized(new Hashtable());

		public static void Add(string name, object servant)
		{
			objects[name] = servant;
		}

		public static void Remove(string name, object servant)
		{
			if(objects[name] == servant)
				objects.Remove(name);
		}

		public static object Find(string name)
		{
			return objects[name];
		}
	}
}
