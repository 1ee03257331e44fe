/*
 * Drives the launcher end to end through Harness. Each test starts the main form as Main does,
 * reaches private members by reflection, and answers modal dialogs and menus through OnDialog and
 * OnMenu, set before the click that opens them. The tests share the registry under the game's key,
 * game.log and the shipped database files, so each clears or restores what it relies on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CoreLib;
using Microsoft.Win32;
using SkinLib;
using UpdateLib;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// One test a job, each through the running main form.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartOpensTheWindowFromItsConfigurationAndEscapeClosesIt()
		{
			// Start rather than With, since the test itself closes the form with Escape.
			LauncherMainForm form = Harness.Start();
			Assert.True(form.Visible);
			Assert.EndsWith("Launcher", form.Text);
			foreach (string name in new string[] { "buttonBar", "background", "button1", "button2", "button3", "button4", "button5", "settingsButton" })
			{
				Assert.True(Harness.Find(form, name).Visible, name);
			}
			foreach (string path in new string[] { "m_skinDBPath", "m_localisationDBPath", "m_newsDBPath", "m_updateDbPath", "m_versionDbPath" })
			{
				Assert.True(File.Exists(Harness.Field<string>(form, path)), path);
			}
			// Expects Escape pressed on a child button to close and dispose the whole form;
			// OnKeyDown is protected, so it is called by reflection.
			Harness.Call(Harness.Find(form, "button3"), "OnKeyDown", new KeyEventArgs(Keys.Escape));
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void LanguageInTheRegistryPicksTheTexts()
		{
			Harness.ClearRegistry();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Harness.GameKey))
			{
				key.SetValue("Language", "french");
			}
			// A Language value under the game's key selects the french texts for the skin's
			// captions.
			Harness.With(form => Assert.Equal("Jouer", Harness.Find(form, "button1").Text));
			Harness.ClearRegistry();
			// With the key gone, the form falls back to english, which LanguageDb then reports.
			Harness.With(form => Assert.Equal("Play", Harness.Find(form, "button1").Text));
			Assert.Equal("english", LanguageDb.Language);
		}

		[Fact]
		public void NewsPanelsShowTheStreamsPageOrTheirDefaultPage()
		{
			Harness.ClearRegistry();
			Process server = Harness.Serve();
			try
			{
				Harness.With(form =>
				{
					// The text comes from the pages that Harness.Serve provides, shown without
					// markup.
					Assert.Contains("Latest news", Harness.Field<Control>(form, "newsPanel").Text);
					Assert.Contains("This week's poll", Harness.Field<Control>(form, "pollPanel").Text);
				});
			}
			finally
			{
				// WaitForExit so that the port is closed before the next run, which expects both
				// panels to fail and show their fallback texts.
				server.Kill();
				server.WaitForExit();
			}
			Harness.With(form =>
			{
				Assert.Equal("The news could not be loaded.", Harness.Field<Control>(form, "newsPanel").Text);
				Assert.Equal("The poll could not be loaded.", Harness.Field<Control>(form, "pollPanel").Text);
			});
		}

		[Fact]
		public void SkinDressesTheMainFormAndTheSettingsDialog()
		{
			Harness.ClearRegistry();
			string title = null, save = null;
			Color back = Color.Empty;
			Harness.With(form =>
			{
				SkinnedButton play = (SkinnedButton)Harness.Find(form, "button1");
				Assert.Equal("Play", play.Text);
				Assert.NotNull(play.DefaultImage);
				Assert.NotNull(play.DisabledImage);
				Assert.Equal(Color.White.ToArgb(), play.TextColour.ToArgb());
				// Bounds and colours are the shipped skin's values, applied by SkinManager.Reskin.
				Assert.Equal(new Rectangle(16, 16, 520, 485), Harness.Field<Control>(form, "newsPanel").Bounds);
				Assert.NotNull(Harness.Find(form, "background").BackgroundImage);

				// Set before the click because the settings dialog is modal: the click returns
				// only after this answer has closed it, so the captured values are asserted
				// outside With.
				Harness.OnDialog(dialog =>
				{
					title = dialog.Text;
					back = dialog.BackColor;
					save = Harness.Find(dialog, "saveSettings").Text;
					dialog.Close();
				});
				((Button)Harness.Find(form, "settingsButton")).PerformClick();
			});
			Assert.Equal("Connection settings", title);
			Assert.Equal(Color.FromArgb(0x20, 0x28, 0x30).ToArgb(), back.ToArgb());
			Assert.Equal("Save", save);
		}

		[Fact]
		public void AmbientTracksFollowOneAnother()
		{
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// Audio prints a line on each Play, so the console is captured to count them; three
			// lines mean one track has followed another at least twice.
			Console.SetOut(output);
			try
			{
				Harness.With(form => Harness.Pump(5000, () => output.ToString().Split('\n').Count(line => line.StartsWith("Audio: playing")) >= 3));
			}
			finally
			{
				Console.SetOut(console);
			}
			string[] plays = output.ToString().Split('\n').Where(line => line.StartsWith("Audio: playing")).ToArray();
			Assert.True(plays.Length >= 3, output.ToString());
			// The dots in the pattern match either path separator, since track paths are built
			// with Path.Combine.
			Assert.All(plays, line => Assert.Matches(@"Skins.Default.ambient[12]\.wav at volume -600", line));
		}

		[Fact]
		public void ModsFromTheRegistryFillTheModMenu()
		{
			Harness.ClearRegistry();
			// Mods of both registry kinds are expected, after the original game and a separator.
			Harness.AddMod("Official", "a", "Mod A", Harness.Game);
			Harness.AddMod("Unofficial", "b", "Mod B", Harness.Game);
			try
			{
				Harness.With(form => Assert.Equal(new string[] { "Original game", "-", "Mod A", "Mod B" },
					Harness.Field<ContextMenu>(form, "modListMenu").MenuItems.Cast<MenuItem>().Select(item => item.Text)));
			}
			finally
			{
				Harness.ClearRegistry();
			}
		}

		[Fact]
		public void ButtonsRunTheirActionsAndThePlayButtonOffersTheMods()
		{
			string log = Path.Combine(Harness.Folder, "game.log");
			// Each game start appends a line to game.log, so it is deleted first for the line
			// count to be exact.
			File.Delete(log);
			Harness.ClearRegistry();
			Harness.With(form =>
			{
				((Button)Harness.Find(form, "button1")).PerformClick();
				// Waits for the first line so that the two starts are logged in click order.
				Harness.GameLog(1);
				((Button)Harness.Find(form, "button4")).PerformClick();
			}, "-a", "b c");
			// The game action gets the launcher's own arguments, each quoted so that "b c" stays
			// one argument; button4's action carries only its configured arguments.
			Assert.Equal(new string[] { Harness.Game + "\t" + Harness.Folder + "\t-a\tb c", Harness.Game + "\t" + Harness.Folder + "\t--editor" }, Harness.GameLog(2));

			File.Delete(log);
			Harness.AddMod("Official", "a", "Mod A", "moda.exe");
			// Copies the game to moda.exe so that the mod's start is logged under that exe name.
			File.Copy(Path.Combine(Harness.Folder, Harness.Game), Path.Combine(Harness.Folder, "moda.exe"), true);
			try
			{
				Harness.With(form =>
				{
					ContextMenu menu = Harness.Field<ContextMenu>(form, "modListMenu");
					// With a mod present, the first click raises ModTrigger and opens the menu;
					// choosing item 2, Mod A, triggers the action again with that mod selected.
					Harness.OnMenu(menu, opened => opened.MenuItems[2].PerformClick());
					((Button)Harness.Find(form, "button1")).PerformClick();
					Harness.GameLog(1);
					Harness.OnMenu(menu, opened => opened.MenuItems[0].PerformClick());
					((Button)Harness.Find(form, "button1")).PerformClick();
				}, "-a");
				// The mod's line adds its path and config file after the launcher's arguments;
				// item 0 starts the game with those arguments only.
				Assert.Equal(new string[] { "moda.exe\t" + Harness.Folder + "\t-a\tmods/a\ta.cfg", Harness.Game + "\t" + Harness.Folder + "\t-a" }, Harness.GameLog(2));
			}
			finally
			{
				Harness.ClearRegistry();
			}
		}

		[Fact]
		public void ConnectionSettingsAreCheckedSavedAndKept()
		{
			// Restored so that the dialog starts from the shipped proxy settings.
			Harness.Restore("Update/update.xml");
			string error = null;
			bool enabledBefore = true, enabledAfter = false, stayedOpen = false, letterTaken = true;
			Harness.With(form =>
			{
				Harness.OnDialog(dialog =>
				{
					enabledBefore = Harness.Find(dialog, "proxyAddress").Enabled;
					((CheckBox)Harness.Find(dialog, "useProxyServer")).Checked = true;
					enabledAfter = Harness.Find(dialog, "proxyPort").Enabled;
					Harness.Find(dialog, "proxyAddress").Text = "127.0.0.1";
					// Set inside the dialog's answer because saving an incomplete proxy opens a
					// message box over the dialog, whose title is checked.
					Harness.OnDialog(box =>
					{
						error = box.Text;
						box.DialogResult = DialogResult.OK;
					});
					((Button)Harness.Find(dialog, "saveSettings")).PerformClick();
					stayedOpen = dialog.Visible;
					KeyPressEventArgs letter = new KeyPressEventArgs('x');
					Harness.Call(Harness.Find(dialog, "proxyPort"), "OnKeyPress", letter);
					// A handled key press means the port box rejected the letter.
					letterTaken = !letter.Handled;
					Harness.Find(dialog, "proxyPort").Text = "3128";
					Harness.Find(dialog, "username").Text = "user";
					Harness.Find(dialog, "password").Text = "secret";
					((Button)Harness.Find(dialog, "saveSettings")).PerformClick();
				});
				((Button)Harness.Find(form, "settingsButton")).PerformClick();
			});
			Assert.False(enabledBefore);
			Assert.True(enabledAfter);
			Assert.Equal("Proxy server", error);
			Assert.True(stayedOpen);
			Assert.False(letterTaken);

			// As after a restart: the settings are read again from the update database.
			UpdateCore.Init(Path.Combine(Harness.Folder, "Update/update.xml"), Path.Combine(Harness.Folder, "Update/version.xml"), false);
			Assert.Equal(new string[] { "True", "127.0.0.1", "3128", "user", "secret" },
				new string[] { UpdateCore.UseProxy.ToString(), UpdateCore.ProxyAddress, UpdateCore.ProxyPort, UpdateCore.Username, UpdateCore.Password });

			string shown = null;
			Harness.With(form =>
			{
				Harness.OnDialog(dialog =>
				{
					shown = Harness.Find(dialog, "proxyAddress").Text + ":" + Harness.Find(dialog, "proxyPort").Text;
					((CheckBox)Harness.Find(dialog, "useProxyServer")).Checked = false;
					((Button)Harness.Find(dialog, "ignoreSettings")).PerformClick();
				});
				((Button)Harness.Find(form, "settingsButton")).PerformClick();
				// Ignore closes the dialog without saving, so the saved proxy stays enabled.
				Assert.True(UpdateCore.UseProxy);
				Harness.OnDialog(dialog =>
				{
					((CheckBox)Harness.Find(dialog, "useProxyServer")).Checked = false;
					((Button)Harness.Find(dialog, "saveSettings")).PerformClick();
				});
				((Button)Harness.Find(form, "settingsButton")).PerformClick();
			});
			Assert.Equal("127.0.0.1:3128", shown);
			// Saving with the box unchecked disables the proxy.
			Assert.False(UpdateCore.UseProxy);
		}

		[Fact]
		public void UpdateWarnsWithoutTheServerAndReloadsOnceItFetchesANewerFile()
		{
			// Restored so that the local versions are older than the server's and the news is the
			// shipped one.
			Harness.Restore("News/news.xml");
			Harness.Restore("Update/version.xml");
			Harness.ClearRegistry();
			Harness.AddMod("Official", "a", "Mod A", Harness.Game);
			Harness.Boxes.Clear();
			Process server = null;
			try
			{
				Harness.With(form =>
				{
					// No server runs yet, so the first check fails and the form's message box
					// appears; Harness records it because no answer waits for it.
					Assert.True(Harness.Pump(5000, () => Harness.Boxes.Contains("Update")));

					object audio = Harness.Field<object>(form, "m_ambientAudio");
					server = Harness.Serve();
					// A second check, now against the server, downloads the newer news and reloads
					// the panel.
					UpdateCore.CheckForUpdates();
					Assert.True(Harness.Pump(5000, () => Harness.Field<Control>(form, "newsPanel").Text.Contains("1.1")));

					Assert.Equal(File.ReadAllText(Path.Combine(Harness.Folder, "../../../../stubs/www/update/News/news.xml")),
						File.ReadAllText(Path.Combine(Harness.Folder, "News/news.xml")));
					Assert.Contains("version=\"1.1\"", File.ReadAllText(Path.Combine(Harness.Folder, "Update/version.xml")));
					// After the reload, the menu, the ambient player and the ModTrigger
					// subscription must each be single, neither duplicated nor replaced.
					Assert.Equal(3, Harness.Field<ContextMenu>(form, "modListMenu").MenuItems.Count);
					Assert.Same(audio, Harness.Field<object>(form, "m_ambientAudio"));
					Delegate trigger = (Delegate)typeof(ActionManager).GetField("ModTrigger", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
					Assert.Single(trigger.GetInvocationList());
				});
			}
			finally
			{
				if (server != null)
				{
					server.Kill();
				}
				Harness.Restore("News/news.xml");
				Harness.Restore("Update/version.xml");
				Harness.ClearRegistry();
			}
		}
	}
}
