/*
 * Compares each file that the server's versions.xml lists with the local version database and
 * downloads the newer ones on a background thread. CheckForUpdates records the caller's
 * synchronization context and the current check thread. Check works on that thread, and Raise
 * posts its outcome back through the context, where it fires only if that thread is still the
 * current check. Proxy settings are attributes of update/proxy in the update database and are read
 * from it again on each access.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CoreLib;

namespace UpdateLib
{
	/// <summary>
	/// Keeps the launcher's files up to date from the server that the update database names,
	/// and keeps the proxy settings in that database.
	/// </summary>
	public class UpdateCore
	{
		public delegate void UpdatePerformed();
		public delegate void ConnectionFailure();
		public static event UpdatePerformed UpdateEvent;
		public static event ConnectionFailure FailureEvent;

		private static XmlDoc m_updateDb;
		private static XmlDoc m_versionDb;
		private static SynchronizationContext m_context;
		/// <summary>
		/// Marks the current check; a newer CheckForUpdates or Shutdown replaces it, so an older
		/// thread stops downloading and its events are dropped. Volatile because the worker reads
		/// it while the caller's thread writes it.
		/// </summary>
		private static volatile Thread m_check;

		/// <summary>
		/// Reads both databases; with checkNow the update check starts at once.
		/// </summary>
		public static void Init(string updateDbPath, string versionDbPath, bool checkNow)
		{
			m_updateDb = new XmlDoc(updateDbPath);
			m_versionDb = new XmlDoc(versionDbPath);

			if (checkNow)
			{
				CheckForUpdates();
			}
		}

		/// <summary>
		/// Checks the server on a thread of its own; the events reach the caller's thread.
		/// </summary>
		public static void CheckForUpdates()
		{
			// Outside a message loop there is no current context, and the plain one posts the
			// events to the thread pool.
			m_context = SynchronizationContext.Current ?? new SynchronizationContext();
			m_check = new Thread(new ThreadStart(Check));
			m_check.IsBackground = true;
			m_check.Start();
		}

		public static void Shutdown()
		{
			m_check = null;
			UpdateEvent = null;
			FailureEvent = null;
		}

		private static void Check()
		{
			Thread self = Thread.CurrentThread;
			bool updated = false;
			try
			{
				WebClient client = new WebClient();
				// Null first, so the client uses no proxy unless the database enables one.
				client.Proxy = null;
				if (UseProxy)
				{
					WebProxy proxy = new WebProxy(ProxyAddress, int.Parse(ProxyPort));
					if (Username.Length != 0)
					{
						proxy.Credentials = new NetworkCredential(Username, Password);
					}
					client.Proxy = proxy;
				}

				string server = (string)m_updateDb.GetNode("update/server", 0).Attribute("url", "");
				System.Xml.XmlDocument versions = new System.Xml.XmlDocument();
				versions.LoadXml(client.DownloadString(server + "versions.xml"));

				foreach (System.Xml.XmlElement file in versions.SelectNodes("versions/file"))
				{
					string name = file.GetAttribute("name");
					XmlNode local = m_versionDb.GetNode("versions/file[@name='" + name.Replace("'", "") + "']", 0);
					// A superseded check skips every remaining file. A file absent locally
					// compares as 0.0, so any listed version downloads; server 1.1 against local
					// 1.0 downloads, while equal versions are skipped.
					if (m_check != self || new Version(file.GetAttribute("version")) <= new Version((string)local.Attribute("version", "0.0")))
					{
						continue;
					}

					string target = Application.StartupPath + FileUtils.FormatPath("/" + name);
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					client.DownloadFile(server + name, target);
					local.SetAttribute("version", file.GetAttribute("version"));
					// Saved after each file, so a failure partway keeps the versions of the files
					// already fetched.
					m_versionDb.Save();
					updated = true;
				}
			}
			catch (WebException)
			{
				Raise(false, self);
				return;
			}

			// A check that found nothing newer raises no event.
			if (updated)
			{
				Raise(true, self);
			}
		}

		private static void Raise(bool updated, Thread self)
		{
			m_context.Post(delegate
			{
				if (updated && m_check == self && UpdateEvent != null)
				{
					UpdateEvent();
				}
				else if (!updated && m_check == self && FailureEvent != null)
				{
					FailureEvent();
				}
			}, null);
		}

		public static void EnableProxy(string address, string port, string username, string password)
		{
			SetProxy("true", address, port, username, password);
		}

		public static void DisableProxy()
		{
			// Only the flag changes; the stored address, port and credentials stay for the next
			// time they are shown.
			SetProxy("false", ProxyAddress, ProxyPort, Username, Password);
		}

		private static void SetProxy(string enabled, string address, string port, string username, string password)
		{
			XmlNode proxy = m_updateDb.GetNode("update/proxy", 0);
			proxy.SetAttribute("enabled", enabled);
			proxy.SetAttribute("address", address);
			proxy.SetAttribute("port", port);
			proxy.SetAttribute("username", username);
			proxy.SetAttribute("password", password);
			m_updateDb.Save();
		}

		private static string Proxy(string name)
		{
			return (string)m_updateDb.GetNode("update/proxy", 0).Attribute(name, "");
		}

		public static bool UseProxy
		{
			get { return Proxy("enabled") == "true"; }
		}

		public static string ProxyAddress
		{
			get { return Proxy("address"); }
		}

		public static string ProxyPort
		{
			get { return Proxy("port"); }
		}

		public static string Username
		{
			get { return Proxy("username"); }
		}

		public static string Password
		{
			get { return Proxy("password"); }
		}
	}
}
