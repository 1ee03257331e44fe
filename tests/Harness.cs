using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Launcher;
using Microsoft.Win32;
using UpdateLib;

namespace Launcher.Tests
{
	/// <summary>
	/// Runs the launcher's forms on the test's thread as Main does, answers their dialogs, and sets
	/// up the registry and the stand-in web server.
	/// </summary>
	static class Harness
	{
		public static string Folder = Application.StartupPath;
		public static string GameKey = FirstString("LoadLocalisation");
		public static string Game = (string)new CoreLib.XmlDoc(Path.Combine(Folder, "Config/config.xml"))
			.GetNode("config/actions/action[@type='game']", 0).Attribute("file", "");
		public static ArrayList Boxes = new ArrayList();
		static Action<Form> s_answer;
		static ContextMenu s_menu;
		static Action<ContextMenu> s_choice;
		static System.Threading.Timer s_timer;

		static Harness()
		{
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
		}

		/// <summary>
		/// The first string that a method of the form loads: for LoadLocalisation, the game's registry key.
		/// </summary>
		static string FirstString(string method)
		{
			MethodInfo info = typeof(LauncherMainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
			byte[] il = info.GetMethodBody().GetILAsByteArray();
			int i = 0;
			while (il[i] != 0x72)
			{
				// Only nop and call come before it.
				i += il[i] == 0x28 ? 5 : 1;
			}
			return info.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
		}

		public static LauncherMainForm Start(params string[] args)
		{
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			if (s_timer == null)
			{
				// A dialog's or a menu's modal loop blocks the test's thread, but still runs what is
				// invoked on it: the next answer set by OnMenu or OnDialog takes the menu or dialog, and
				// a message box that no answer waits for is noted and closed.
				Control invoker = new Control();
				invoker.CreateControl();
				s_timer = new System.Threading.Timer(delegate { invoker.BeginInvoke(new MethodInvoker(Answer)); }, null, 50, 50);
			}
			LauncherMainForm main = new LauncherMainForm(args);
			main.Show();
			// The update check runs on a thread of its own; its event comes after it ends.
			Thread check = (Thread)typeof(UpdateCore).GetField("m_check", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Pump(10000, () => check == null || !check.IsAlive);
			Pump(200);
			return main;
		}

		static void Answer()
		{
			if (s_menu != null)
			{
				ContextMenu menu = s_menu;
				s_menu = null;
				s_choice(menu);
				menu.GetType().GetMethod("Hide", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(menu, null);
				return;
			}
			// The newest modal form is the one whose loop runs.
			Form dialog = null;
			foreach (Form form in Application.OpenForms)
			{
				if (form.Modal && form.Visible)
				{
					dialog = form;
				}
			}
			Action<Form> answer = s_answer;
			if (dialog != null && answer != null)
			{
				s_answer = null;
				answer(dialog);
			}
			else if (dialog != null && !(dialog is ConnectionSettingsForm))
			{
				Boxes.Add(dialog.Text);
				dialog.Close();
			}
		}

		/// <summary>
		/// Runs the test on a form started as Main starts it, and closes the form after.
		/// </summary>
		public static void With(Action<LauncherMainForm> test, params string[] args)
		{
			LauncherMainForm form = Start(args);
			try
			{
				test(form);
			}
			finally
			{
				form.Close();
			}
		}

		public static Control Find(Control parent, string name)
		{
			return parent.Controls.Find(name, true)[0];
		}

		public static void OnDialog(Action<Form> answer)
		{
			s_answer = answer;
		}

		/// <summary>
		/// Chooses from the menu once it is open (its tracking loop blocks the test's thread too).
		/// </summary>
		public static void OnMenu(ContextMenu menu, Action<ContextMenu> choice)
		{
			s_menu = menu;
			s_choice = choice;
		}

		public static bool Pump(int ms, Func<bool> done = null)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while ((done == null || !done()) && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return done != null && done();
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static void Call(object owner, string name, params object[] args)
		{
			owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}

		/// <summary>
		/// Puts a shipped file back as it was before a test changed it.
		/// </summary>
		public static void Restore(string file)
		{
			File.Copy(Path.Combine(Folder, "../../../../src", file), Path.Combine(Folder, file), true);
		}

		public static void AddMod(string kind, string key, string displayName, string exe)
		{
			using (RegistryKey mod = Registry.LocalMachine.CreateSubKey(GameKey + @"\Mods\" + kind + @"\" + key))
			{
				mod.SetValue("DisplayName", displayName);
				mod.SetValue("Path", @"mods\" + key);
				mod.SetValue("ConfigFile", key + ".cfg");
				mod.SetValue("GameExe", exe);
			}
		}

		public static void ClearRegistry()
		{
			Registry.LocalMachine.DeleteSubKeyTree(GameKey, false);
		}

		/// <summary>
		/// The stand-in web server on the port that the shipped databases name.
		/// </summary>
		public static Process Serve()
		{
			ProcessStartInfo info = new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1 --directory " +
				Path.GetFullPath(Path.Combine(Folder, "../../../../stubs/www")));
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			Process server = Process.Start(info);
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", 8765).Close();
					break;
				}
				catch (SocketException)
				{
					Thread.Sleep(50);
				}
			}
			return server;
		}

		public static string[] GameLog(int lines)
		{
			string log = Path.Combine(Folder, "game.log");
			Pump(10000, () => File.Exists(log) && File.ReadAllLines(log).Length >= lines);
			return File.ReadAllLines(log);
		}
	}
}
