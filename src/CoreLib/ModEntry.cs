using System;

namespace CoreLib
{
	/// <summary>
	/// A mod as the registry lists it; the launcher reads its name and what starts it.
	/// </summary>
	public class ModEntry
	{
		private string m_displayName;
		private string m_path;
		private string m_configFile;
		private string m_gameExe;

		public ModEntry(string fullName, string displayName, string version, string author, string distributionSource,
			string path, string configFile, string language, string gameExe)
		{
			m_displayName = displayName;
			m_path = path;
			m_configFile = configFile;
			m_gameExe = gameExe;
		}

		public string DisplayName
		{
			get
			{
				return m_displayName;
			}
		}

		public string Path
		{
			get
			{
				return m_path;
			}
		}

		public string ConfigFile
		{
			get
			{
				return m_configFile;
			}
		}

		public string GameExe
		{
			get
			{
				return m_gameExe;
			}
		}
	}
}
