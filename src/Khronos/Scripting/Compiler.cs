using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Khronos.Scripting
{
	using log4net;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Microsoft.CodeAnalysis.Emit;

	/// <summary>
	/// Compiles the scripts in scripts/*.cs into one assembly in memory, so that a
	/// script can add its own contexts to the console.
	/// </summary>
	public class Compiler
	{
		private static readonly ILog log
			= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static Assembly GetScriptedAssembly()
		{
			// Gives null in three cases: no scripts folder, no .cs files, or a failed compile.
			// Callers must handle all of them.
			if(!Directory.Exists("scripts"))
				return null;

			// Relative to the working directory, and not recursive: only files directly in
			// scripts/ are compiled.
			string[] files = Directory.GetFiles("scripts", "*.cs");
			if(files.Length == 0)
				return null;

			if(log.IsDebugEnabled) log.Debug("[Scripting] Compiling " + files.Length + " script(s)");

			List<SyntaxTree> trees = new List<SyntaxTree>();
			foreach(string file in files)
				trees.Add(CSharpSyntaxTree.ParseText(File.ReadAllText(file), null, file));

			// the framework, the packages and the console itself, as this process loaded them
			List<MetadataReference> references = new List<MetadataReference>();
			// This list is filled in by the .NET host. Where it is absent, the cast gives null and
			// Split throws.
			foreach(string file in ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator))
				references.Add(MetadataReference.CreateFromFile(file));

			CSharpCompilation compilation = CSharpCompilation.Create("Scripts", trees, references,
				new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

			MemoryStream stream = new MemoryStream();
			EmitResult result = compilation.Emit(stream);

			if(!result.Success)
			{
				// Only errors are logged; warnings are dropped.
				foreach(Diagnostic d in result.Diagnostics)
					if(d.Severity == DiagnosticSeverity.Error)
						if(log.IsErrorEnabled) log.Error("[Scripting] " + d);

				return null;
			}

			// Every successful call loads one more assembly into the process.
			return Assembly.Load(stream.ToArray());
		}
	}
}
