// Stand-in for the Windows text viewer (notepad.exe): prints the file it is given to standard output.
using System;
using System.IO;

namespace Notepad
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1 || !File.Exists(args[0]))
			{
				Console.Error.WriteLine("notepad: no such file");
				return 1;
			}
			Console.Write(File.ReadAllText(args[0]));
			return 0;
		}
	}
}
