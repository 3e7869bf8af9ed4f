/*
 * Runs the built LocalConsole.dll under the dotnet host in a fresh temporary folder holding copies
 * of config/ and config.glacier2, types commands on its standard input and asserts on everything
 * it printed. The constructor prepares the folder, and Start launches the process and collects
 * output asynchronously. Run types the commands with a final quit and waits for the exit. Tests
 * that run the console twice clear the buffer in between.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Xunit;

namespace Khronos.Tests
{
	// Each test starts the built console in a scratch folder with a copy of config/,
	// types on its standard input and reads what it prints. One class, so none runs
	// beside another (quitting kills every glacier2router on the machine).
	public class ConsoleTests
	{
		private string folder;
		private Process process;
		private StringBuilder output = new StringBuilder();

		public ConsoleTests()
		{
			string root = AppContext.BaseDirectory;
			// Climbs to the first ancestor that holds config/log.xml. TrimEnd drops the trailing
			// '/' of BaseDirectory, since GetDirectoryName of "a/b/" gives "a/b" and the loop
			// would not move.
			while(!File.Exists(Path.Combine(root, "config/log.xml")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));

			// Each test class instance gets its own uniquely named folder, so files written by one
			// test do not reach another.
			folder = Directory.CreateTempSubdirectory("khronos").FullName;
			Directory.CreateDirectory(Path.Combine(folder, "config"));
			foreach(string file in Directory.GetFiles(Path.Combine(root, "config")))
				File.Copy(file, Path.Combine(folder, "config", Path.GetFileName(file)));
			File.Copy(Path.Combine(root, "config.glacier2"), Path.Combine(folder, "config.glacier2"));
		}

		private void Start()
		{
			ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LocalConsole.dll"));
			// Relative paths the console uses, such as config/ and scripts/, resolve against this
			// folder, while the dll itself is taken from beside the test assembly.
			psi.WorkingDirectory = folder;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			process = Process.Start(psi);
			// The handler runs on another thread, hence the lock; at end of stream e.Data is null
			// and only a newline is appended.
			process.OutputDataReceived += (s, e) => { lock(output) output.Append(e.Data + "\n"); };
			process.BeginOutputReadLine();
		}

		private void Type(string lines)
		{
			// ';' separates commands, so "echo a;quit;" is typed as the lines "echo a", "quit" and
			// an empty one.
			process.StandardInput.Write(lines.Replace(";", "\n") + "\n");
			process.StandardInput.Flush();
		}

		private void WaitFor(string text)
		{
			// Polls every 100 ms for up to 200 tries, about 20 seconds, and returns without
			// failing on timeout; the caller's assertions catch that.
			for(int i = 0;i < 200 && !Output.Contains(text);i++)
				Thread.Sleep(100);
		}

		// Types the lines (';' between them), then quit, and returns all that was printed
		private string Run(string lines)
		{
			Start();
			Type(lines + ";quit;");
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(60000));
			// Without a timeout, WaitForExit also waits until the asynchronous output handler has
			// received end of stream, so Output is complete.
			process.WaitForExit();
			return Output;
		}

		private string Output{get{lock(output) return output.ToString();}}

		private void Write(string file, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
			File.WriteAllText(Path.Combine(folder, file), text);
		}

		[Fact]
		public void StartsAndRunsTheBuiltInCommands()
		{
			string o = Run("echo hello there;enter nowhere;enter;enter scripting;anything;destroy scripting;echo back");

			Assert.StartsWith("[ The Apostles Of Khronos Server Console ]", o);
			Assert.Contains("Entering Root Context\n\nRoot> hello there\nRoot> [System] Context Does not exist\nRoot> [System] Context Does not exist\n", o);
			Assert.Contains("Scripting> Error While Compiling. See Logs for more information\n", o);
			Assert.Contains("Scripting> [System] Context is in scope. Leaving Context First.\nRoot> back\n", o);
			Assert.Contains("Root> [System] Destroying all contexts\n[System] Console destroyed.", o);
			Assert.Equal(0, process.ExitCode);
		}

		[Fact]
		public void RunsScriptFiles()
		{
			Write("autoexec.cfg", "echo from autoexec\n");
			Write("test.cfg", "echo one;echo %who% %n%/%n%/%n% // a comment\n// a comment line\ntest:%who%:bob:echo is bob:echo not bob\n"
				+ "clrvar who;test:%who%:bob:echo is bob:echo not bob\ngoto 6\necho skipped\necho after goto;halt\necho after halt\n");

			// bob, 1 and alice answer the script's prompts 'who? ' and 'n? '; %n% is asked once
			// and reused, giving 1/1/1, and clrvar makes the next %who% ask again.
			string o = Run("exec test.cfg;bob;1;alice;echo done");

			Assert.Contains("from autoexec\nEntering Root Context", o);
			// goto 6 resumes at the seventh line, counting from 0, so 'echo skipped' never runs;
			// halt ends the script before its last line.
			Assert.Contains("Root> one\nwho? n? bob 1/1/1 \nis bob\nwho? not bob\nafter goto\nRoot> done", o);
			Assert.DoesNotContain("skipped", o);
			Assert.DoesNotContain("after halt", o);
		}

		[Fact]
		public void ExecPassesTheFileToTheConsoleOnly()
		{
			Write("users.cfg", "users\n");

			string o = Run("enter locallogin;start;exec users.cfg");

			Assert.Equal(2, o.Split("Accounts: 2").Length); // once, not again for the file's last line
		}

		[Fact]
		public void CompilesScriptedContexts()
		{
			Write("scripts/hello.cs", "namespace Scripts { using Khronos.LocalConsole; using Khronos.LocalConsole.Contexts;\n"
				+ "[ContextName(\"Hello\")] public class Hello : Context { public Hello(DataRoot d) : base(d) { name = \"Hi\"; }\n"
				+ "public override void HandleCommand(string c, string a) { dataRoot.WriteLine(\"hello \" + c + \" \" + a); }\n"
				+ "public override void EnterContext() {} public override void LeaveContext() {} public override void Destroy() {} } }\n");

			// The class registers as context 'Hello' through ContextName, and its prompt shows the
			// name field 'Hi'; the first word arrives as c, the rest as a.
			Assert.Contains("Hi> hello wave both hands\n", Run("enter hello;wave both hands"));

			output.Clear();
			// One broken file fails the whole compilation, so Hello no longer exists in the second
			// run.
			Write("scripts/broken.cs", "class Broken {\n");

			string o = Run("enter hello;enter scripting");

			Assert.Contains("Root> [System] Context Does not exist\nRoot> \nScripting> ", o);
			// Errors are logged under the test's base directory, not the scratch folder; (1,15) is
			// just past the '{' of 'class Broken {'.
			Assert.Contains("scripts/broken.cs(1,15): error CS1513", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs/console.log")));
		}

		[Fact]
		public void RunsTheLocalGameServer()
		{
			string o = Run("enter localgame;who;start;who;dance;stop;who");

			// Before start and after stop, 'who' prints nothing after its prompt.
			Assert.Contains("LGame> LGame> Game Server started!\nLGame> Characters in the world: 0\nLGame> Unknown command 'dance'\nLGame> LGame> LGame> [System]", o);
		}

		[Fact]
		public void RunsTheLocalLoginServer()
		{
			string o = Run("enter locallogin;start;users;stop;users");

			Assert.Contains("LLogin> Login Server Started\nLLogin> Accounts: 2\n", o);
			Assert.Contains("(Administrator)\n", o);
			Assert.Contains("\nLLogin> \nLLogin> LLogin> [System]", o);

			output.Clear();
			File.Delete(Path.Combine(folder, "config/accounts.cfg"));

			Assert.Contains("LLogin> Could not init login server. Check login server logs for more information.\n", Run("enter locallogin;start"));
		}

		[Fact]
		public void ConnectsToTheLoginServer()
		{
			string o = Run("enter remotelogin;connect admin khronos;enter locallogin;start;enter remotelogin;connect admin khronos;mypermissions;users;echo next;destroy remotelogin;enter locallogin;users");

			Assert.Contains("RLogin> Could not connect to login server. Reason: the login server is not running\n", o);
			Assert.Contains("Root> \nLLogin> Accounts: 2\n", o); // destroying the remote context leaves the server running
			Assert.Contains("RLogin> Successfully connected to login server\nRLogin> Your permissions are: Administrator\n\nRLogin> Accounts: 2\n", o);

			output.Clear();
			// A wrong password gives permissions 'none' and 'Access denied'; after the server
			// stops, the two remote 'users' print nothing.
			o = Run("enter locallogin;start;enter remotelogin;connect player wrong;mypermissions;users;enter locallogin;stop;enter remotelogin;users;users");

			Assert.Contains("RLogin> Your permissions are: none\nAccess denied\nRLogin> Access denied\nRLogin> \nLLogin> \nLLogin> \nRLogin> RLogin> RLogin> [System]", o);
		}

		[Fact]
		public void PlaysOnTheGameServer()
		{
			string o = Run("enter remotegame;connect ann;createchar;connect ann pw;enter localgame;start;enter remotegame;connect ann pw;createchar Alice;selectchar Bob;selectchar Alice;"
				+ "enter localgame;who;stop");

			Assert.Contains("RGame> Usage: connect <user> <password>\nRGame> Usage: createchar <name>\n", o);
			// Replace maps the reason text to 'Could not connect', so the assertion holds
			// whichever of the two is printed after the prompt.
			Assert.Contains("RGame> Could not connect", o.Replace("the game server is not running", "Could not connect"));
			Assert.Contains("RGame> Connected.\nRGame> Received character. Name: Alice objectID: 0\n", o);
			Assert.Contains("RGame> System.Exception: Couldn't select character", o);
			Assert.Contains("RGame> selected char, adding to world!\nreceived position update x: 0 zoneid: 1 region: 0\n", o);
			Assert.Contains("LGame> Characters in the world: 1\n Alice\nLGame> Disconnected: the game server stopped\n", o);
		}

		[Fact]
		public void StartsAndStopsTheGlacierRouter()
		{
			// Drives the process by hand instead of through Run, to check the router while the
			// console is still running.
			Start();
			Type("startglacier");
			WaitFor("Router started!");
			Assert.NotEmpty(Process.GetProcessesByName("glacier2router"));

			Type("startglacier;echo still here;quit;");
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(60000));

			Assert.Contains("Root> Router started!\nRoot> Process already exists\nRoot> still here\n", Output);
			Assert.Empty(Process.GetProcessesByName("glacier2router"));
		}
	}
}
