// Stand-in for the web browser ActiveX control (AxSHDocVw.AxWebBrowser), a renderer that can't be had here.
// Navigate fetches the page (a web address, or a file path with either separator) and shows its text without
// markup; where the page can't be loaded it raises NavigateError, as a browser would.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object sender, DWebBrowserEvents2_NavigateErrorEvent e);

	public class DWebBrowserEvents2_NavigateErrorEvent
	{
	}

	public class AxWebBrowser : Label, ISupportInitialize
	{
		public event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;
		public ContainerControl ContainingControl;
		public AxHost.State OcxState;

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string url)
		{
			string page;
			try
			{
				if (url.Contains("://"))
				{
					WebClient client = new WebClient();
					client.Proxy = null;
					page = client.DownloadString(url);
				}
				else
				{
					string path = url.Replace('\\', Path.DirectorySeparatorChar);
					page = Directory.Exists(path) ? string.Join("\n", Directory.GetFileSystemEntries(path)) : File.ReadAllText(path);
				}
			}
			catch (Exception)
			{
				if (NavigateError != null)
				{
					NavigateError(this, new DWebBrowserEvents2_NavigateErrorEvent());
				}
				return;
			}
			Text = Regex.Replace(Regex.Replace(page, "<[^>]*>", " "), @"\s+", " ").Trim();
		}
	}
}
