using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CoreLib
{
	/// <summary>
	/// Runs the action that Config/config.xml names for a control: the game, or a program,
	/// document or address.
	/// </summary>
	public class ActionManager
	{
		public delegate void ModTriggerEvent();
		public static event ModTriggerEvent ModTrigger;

		public static ModEntry SelectedMod;
		public static bool ModListVisible;
		public static bool ModsPresent;

		private static string m_arguments = "";
		private static XmlDoc m_actions;

		public static void SetArguments(string[] args)
		{
			m_arguments = "";
			foreach (string arg in args)
			{
				m_arguments += Quote(arg) + " ";
			}
		}

		/// <summary>
		/// Starts afresh: reads the action table and drops the previous mod state and subscribers.
		/// </summary>
		public static void Init()
		{
			m_actions = new XmlDoc(Application.StartupPath + FileUtils.FormatPath(@"/Config/config.xml"));
			ModTrigger = null;
			SelectedMod = null;
			ModListVisible = false;
			ModsPresent = false;
		}

		public static void Trigger(string controlName)
		{
			XmlNode action = m_actions.GetNode("config/actions/action[@control='" + controlName.Replace("'", "") + "']", 0);
			string file = (string)action.Attribute("file", "");

			if ((string)action.Attribute("type", "") != "game")
			{
				if (file.Length != 0)
				{
					Start(file.Contains("://") ? file : Path.Combine(Application.StartupPath, FileUtils.FormatPath(file)),
						(string)action.Attribute("arguments", ""));
				}
			}
			else if (ModsPresent && !ModListVisible)
			{
				// The form shows the mod menu; choosing from it triggers this action again.
				if (ModTrigger != null)
				{
					ModTrigger();
				}
			}
			else if (SelectedMod == null)
			{
				Start(Path.Combine(Application.StartupPath, FileUtils.FormatPath(file)), m_arguments);
			}
			else
			{
				Start(Path.Combine(Application.StartupPath, FileUtils.FormatPath(SelectedMod.GameExe)),
					m_arguments + Quote(SelectedMod.Path) + " " + Quote(SelectedMod.ConfigFile));
			}
		}

		private static void Start(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments.Trim());
			info.WorkingDirectory = Application.StartupPath;
			info.UseShellExecute = !file.EndsWith(".exe");
			Process.Start(info);
		}

		private static string Quote(string arg)
		{
			return "\"" + arg + "\"";
		}
	}
}
