using System;
using System.Diagnostics;
using System.IO;

namespace Khronos.LocalConsole.Contexts
{
	/// <summary>
	/// The console requires this context. Main enters it first, and "destroy" falls back to it.
	/// </summary>
	[ContextName("Root")]
	public class Root : Context
	{
		private Process p;

		public Root(DataRoot dataRoot) : base(dataRoot)
		{
			p = new Process();
			name = "Root";
		}

		public override void EnterContext()
		{
			dataRoot.WriteLine("Entering Root Context");
		}

		public override void HandleCommand(string command, string arguments)
		{
			if(command.ToLower().Equals("startglacier"))
			{
				// Refuses to start if any process with this name exists, even one not started
				// here.
				if(!Process.GetProcessesByName("glacier2router").Length.Equals(0))
				{
					dataRoot.WriteLine("Process already exists");
					return;
				}

				ProcessStartInfo psi = new ProcessStartInfo("glacier2router", "--Ice.Config=config.glacier2");

				psi.UseShellExecute = true;
				psi.WindowStyle = ProcessWindowStyle.Minimized;
				// A relative config path is resolved from this directory.
				psi.WorkingDirectory = System.IO.Path.GetFullPath(".");

				p.StartInfo = psi;

				if(!p.Start())
					dataRoot.WriteLine("Could not start glacer2rotuer.exe");

 		 		dataRoot.WriteLine("Router started!");
			}
		}

		public override void LeaveContext(){}

		public override void Destroy()
		{
			// Kills every process with this name, including ones this context did not start.
			foreach(Process n in Process.GetProcessesByName("glacier2router"))
				n.Kill();
		}
	}
}
