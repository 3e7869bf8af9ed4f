/*
 * Base class for console contexts. LConsole builds each subclass through a constructor taking the
 * shared DataRoot and files it under its ContextName attribute, while name is the prompt shown.
 * protect defaults to false, so destroy is allowed unless a subclass sets it.
 */
using System;

namespace Khronos.LocalConsole.Contexts
{
	public abstract class Context
	{
		protected DataRoot dataRoot;

		protected bool	 protect = false;
		protected string name;

		public Context(DataRoot dataRoot)
		{
			this.dataRoot = dataRoot;
		}

		public abstract void HandleCommand(string command, string arguments);
		public abstract void EnterContext();
		public abstract void LeaveContext();
		public abstract void Destroy();

		public bool Protect{get{return this.protect;}}
		public string Name	{get{return this.name;}}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ContextName : System.Attribute
	{
		private string name;

		public ContextName(string value)
		{
			name = value;
		}

		public string Name{get{return name;}}
	}
}
