/*
 * Entry point of the text console. Main configures log4net and registers every Context subclass
 * found in the scripted and executing assemblies under its lowercased ContextName. It requires a
 * "Root" context, runs autoexec.cfg, then loops reading lines and passing them to HandleCommand.
 * HandleCommand handles console-level commands (echo, enter, quit, destroy, exec) itself and hands
 * everything else to the current context. ExecuteFile feeds script lines back through
 * HandleCommand, so scripts can switch contexts. Stop leaves the current context, destroys all
 * contexts and exits the process.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

namespace Khronos.LocalConsole
{
	using log4net;
	using log4net.Config;
	using Khronos.Scripting;
	using Khronos.LocalConsole.Contexts;


	class LConsole
	{
		private static DataRoot dataRoot;

		private static Hashtable     contexts;
		private static Context		 currentContext;
		private static string		 line;
		private static string		 command;
		private static string		 arguments;
		private static bool		 running			= true;

		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		[STAThread]
		static void Main(string[] args)
		{
			XmlConfigurator.Configure(new FileInfo("config/log.xml"));

			if(log.IsDebugEnabled) log.Debug("[Console] Starting up..");

			dataRoot = new DataRoot();
			contexts = new Hashtable();

			System.Console.WriteLine("[ The Apostles Of Khronos Server Console ]");
			System.Console.WriteLine("This program is free software; you can redistribute it and/or");
			System.Console.WriteLine("modify it under the terms of the GNU General Public License");
			System.Console.WriteLine("as published by the Free Software Foundation; either version 2");
			System.Console.WriteLine("of the License, or (at your option) any later version.\n");

			if(log.IsDebugEnabled) log.Debug("[Console] Looking for contexts");

			FindAllContexts();

			if(log.IsDebugEnabled) log.Debug("[Console] Looking for Root context");

			currentContext = FindContext("Root");
			if(currentContext == null)
			{
				dataRoot.WriteLine("Root context not found. Giving up. Press enter to exit.");
				System.Console.ReadLine();
				System.Environment.Exit(0);
			}

			if(log.IsDebugEnabled) log.Debug("[Console] Looking for an autoexec file");

			// The script runs before EnterContext is called on the current context; an enter
			// inside it changes which context that call reaches.
			ExecuteFile("autoexec.cfg");

			if(currentContext == null)
				currentContext = FindContext("root");

			currentContext.EnterContext();
			dataRoot.WriteLine(String.Empty);

			while(running)
			{
				dataRoot.Write(currentContext.Name + "> ");
				line = dataRoot.ReadLine();
				HandleCommand(line);
			}

			Stop();
		}


		private static void Stop()
		{
			dataRoot.WriteLine("[System] Destroying all contexts");

			// Each context is destroyed, and only the current one is left first.
			foreach(Context c in contexts.Values)
			{
				if(currentContext == c)
					c.LeaveContext();

				c.Destroy();
			}

			dataRoot.WriteLine("[System] Console destroyed. Press enter to close window");
			dataRoot.ReadLine();
			System.Environment.Exit(0);
		}

		private static void HandleCommand(string line)
		{
			if(log.IsDebugEnabled) log.Debug("[Console] Line '" + line + "' inputed");

			// Example: "enter LocalGame" gives command "enter" and arguments "LocalGame"; the
			// arguments keep their case while commands are compared lowercased.
			command = line.Split(char.Parse(" "))[0];

			if(line.Split(char.Parse(" ")).Length == 1)
				arguments = string.Empty;
			else
				arguments = line.Substring(command.Length+1);

			if(command.ToLower().Equals("echo")) // writes back whatever was in
				dataRoot.WriteLine(arguments);
			else if(command.ToLower().Equals("enter")) // switches output context, pass in the name
			{
				if(!contexts.Contains(arguments.ToLower()))
					dataRoot.WriteLine("[System] Context Does not exist");
				else
				{
					currentContext.LeaveContext();
					currentContext = FindContext(arguments);
					currentContext.EnterContext();
					dataRoot.WriteLine(String.Empty);
				}
			}
			else
			{
				if(command.ToLower().Equals("quit"))
				{
					if(log.IsDebugEnabled)
						log.Debug("[Console] Quit by user");

					running = false;
					Stop();
					return;
				}

				if(command.ToLower().Equals("destroy"))
				{
					Context c = FindContext(arguments.ToLower());

					if(c == null)
						dataRoot.WriteLine("[System] Context Does not exist");
					else if(c.Protect)
						dataRoot.WriteLine("[System] Context is protected from being destroyed");
					else
					{
						if(c.Equals(currentContext))
						{
							dataRoot.WriteLine("[System] Context is in scope. Leaving Context First.");
							currentContext.LeaveContext();
							// The root context is made current without EnterContext being called
							// on it. The destroyed context stays in the table and can be entered
							// again.
							currentContext = FindContext("root"); // we need to go back to the root context
						}

						c.Destroy();
					}
				}
				else
				{
					if(command.ToLower().Equals("exec"))
					{
						ExecuteFile(arguments);
						return;
					}
					// Contexts receive the command lowercased but the arguments as typed.
					currentContext.HandleCommand(command.ToLower(), arguments);
				}
			}
		}

		private static void FindAllContexts()
		{
			try
			{
				if(log.IsDebugEnabled)
					log.Debug("[Console] Clearing contexts table");

				contexts.Clear();

				if(log.IsDebugEnabled)
					log.Debug("[Console] Looking for scripted contexts");

				// Scripted contexts are added first. An internal context with the same name then
				// fails on the duplicate key and is logged, leaving the scripted one in place.
				FindContexts(Compiler.GetScriptedAssembly());

				if(log.IsDebugEnabled)
					log.Debug("[Console] Looking for internal contexts");

				FindContexts(Assembly.GetExecutingAssembly());
			}
			catch(Exception e)
			{
				if(log.IsErrorEnabled)
					log.Error("[Console] Error loading handlers",e);
			}
		}

		private static void ExecuteFile(string file)
		{
			if(System.IO.File.Exists(file))
			{
				NameValueCollection nvc = new NameValueCollection();

				StreamReader sr = new StreamReader(file);
				int lines = 0;
				int ignore = 0;

				// Reads into the shared static line field. lines counts the physical lines read,
				// which goto uses to work out how many to skip.
				while((line = sr.ReadLine()) != null)
				{
					lines++;

					if(ignore != 0)
					{
						ignore--;
						continue;
					}

					if(line.Length == 0)
						continue;

					// A line may hold several commands separated by semicolons; each runs in turn,
					// even after a goto on the same line.
					foreach(string s in line.Split(char.Parse(";")))
					{
						string command = s;

						if(command.StartsWith("//"))
							continue;

						bool test = false;

						// Cuts the command at the first pair of adjacent slashes. For "echo hi //
						// note" the second slash is at 9, so Substring(0, 8) keeps "echo hi ".
						for(int i = 0;i < command.Length;i++)
							if(command[i] == char.Parse("/"))
							{
								if(test == true)
								{
									command = command.Substring(0,i-1);
									break;
								}

								test = true;
							}
							else
								test = false;

						bool parse = false, skip = false;

						int start = 0;

						// Replaces %name% with a variable's value, asking on the console the first
						// time a name is seen in this run. For "echo %who%" the opening % is at 5
						// and the closing one at 9, so the name is Substring(6, 3), "who". After
						// replacement, scanning resumes just past the inserted value, and skip
						// stops the closing % from opening a new variable.
						for(int i = 0;i < command.Length;i++)
						{
							if(command[i] == char.Parse("%"))
							{
								if(parse) // we got a match
								{
									if(nvc[command.Substring(start+1, i-1-start)] == null)
									{
										System.Console.Write(command.Substring(start+1, (i-1-start)) + "? ");
										nvc.Add(command.Substring(start+1, (i-1-start)), System.Console.ReadLine());
									}

									string value = nvc[command.Substring(start+1, (i-1-start))];
									command = command.Replace(command.Substring(start, i-start+1), value);
									i = start + value.Length - 1; // go on after the value
									parse = false;
									skip  = true;
								}

								if(!skip)
								{
									start = i;
									parse = true;
								}

								skip  = false;
							}
						}

						if(command.ToLower().StartsWith("halt"))
							return;

						if(command.ToLower().StartsWith("goto"))
						{
							ignore = int.Parse(command.Substring(5)) - lines;

							if(ignore < 0)
							{
								ignore = int.Parse(command.Substring(5));
								lines = 0;
								sr = new StreamReader(file);
							}
						}
						else
						{

							// clrvar removes a variable so its next use prompts again; the line
							// then also reaches HandleCommand below.
							if(command.ToLower().StartsWith("clrvar"))
								nvc.Remove(command.Substring(7));

							if(command.ToLower().StartsWith("test"))
							{
								// The format is test:a:b:then[:else]. For "test:%ans%:yes:goto
								// 20:echo no", the goto runs when the answer is yes and the echo
								// runs otherwise. Both branches may be a goto or any console
								// command.
								string[] sTest = command.Split(char.Parse(":"));

								if(sTest[1].Equals(sTest[2]))
								{
									if(sTest[3].ToLower().StartsWith("goto"))
									{
										ignore = int.Parse(sTest[3].Substring(5)) - lines;

										if(ignore < 0)
										{
											ignore = int.Parse(sTest[3].Substring(5));
											lines = 0;
											sr = new StreamReader(file);
										}

									}
									else
										HandleCommand(sTest[3]);
								}
								else
								{
									if(sTest.Length > 4)
									{
										if(sTest[4].ToLower().StartsWith("goto"))
										{
											ignore = int.Parse(sTest[4].Substring(5)) - lines;

											if(ignore < 0)
											{
												ignore = int.Parse(sTest[4].Substring(5));
												lines = 0;
												sr = new StreamReader(file);
											}

										}
										else
											HandleCommand(sTest[4]);
									}
								}
							}
							else
								HandleCommand(command);
						}
					}

				}

				sr.Close();
			}
		}

		private static void FindContexts(Assembly assembly)
		{
			if(assembly == null) return;

			foreach(Type type in assembly.GetTypes())
			{
				try
				{
					if(type == null)
						continue;

					if(!type.IsClass)
						continue;

					if(!type.IsSubclassOf(typeof(Context)))
						continue;

					if(log.IsInfoEnabled) log.Info("[Console] Found Context '" + type.ToString() + "'");

					// Takes the first custom attribute as the ContextName and calls the
					// constructor taking a DataRoot; a type lacking either throws and is logged by
					// the catch below.
					contexts.Add((type.GetCustomAttributes(true)[0] as ContextName).Name.ToLower(), Activator.CreateInstance(type, new object[]{dataRoot}));
				}
				catch(Exception e)
				{
					if(log.IsErrorEnabled) log.Error("[Console] Could not load context", e);
				}
			}
		}

		private static Context FindContext(string name)
		{
			// Lookup is case-insensitive because keys and names are both lowercased; an unknown
			// name returns null.
			if(contexts.Contains(name.ToLower()))
				return (Context)contexts[name.ToLower()];

			return null;
		}
	}
}
