using System;
using System.IO;

namespace CoreLib
{
	public class FileUtils
	{
		/// <summary>
		/// Turns a path written with either separator into the platform's.
		/// </summary>
		public static string FormatPath(string path)
		{
			return path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
		}
	}
}
