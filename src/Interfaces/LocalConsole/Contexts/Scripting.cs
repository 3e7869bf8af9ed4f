/*
 * Every command in this context only prints a fixed compile-error message, and entering, leaving
 * and destroying do nothing.
 */
namespace Khronos.LocalConsole.Contexts
{
	[ContextName("Scripting")]
	public class Scripting : Context
	{
		public Scripting(DataRoot dataRoot) : base(dataRoot)
		{
			name = "Scripting";
		}

		public override void EnterContext()
		{
		}

		public override void HandleCommand(string command, string arguments)
		{
			dataRoot.WriteLine("Error While Compiling. See Logs for more information");
		}

		public override void LeaveContext()
		{
		}

		public override void Destroy()
		{
		}
	}
}
