using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CoreLib;
using SkinLib;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Resolves a path under Harness.Folder, so the tests read the configuration, language and
		/// skin files that ship with the launcher.
		/// </summary>
		static string Shipped(string file)
		{
			return Path.Combine(Harness.Folder, file);
		}

		[Fact]
		public void AbsentAttributesNodesAndKeysGiveTheirDefaults()
		{
			XmlDoc config = new XmlDoc(Shipped("Config/config.xml"));
			// The shipped config gives the news node a file attribute, so the fallback is ignored
			// here, while the two lines below show that a missing attribute or a missing node both
			// return the fallback.
			Assert.Equal("/News/news.xml", config.GetNode("config/databases/news", 0).Attribute("file", "x"));
			Assert.Equal("x", config.GetNode("config/databases/news", 0).Attribute("missing", "x"));
			Assert.Equal("x", config.GetNode("config/databases/missing", 0).Attribute("file", "x"));

			LanguageDb.Load(Shipped("localisation/localisation.xml"), "french");
			// A key that is not in the loaded language comes back unchanged.
			Assert.Equal("text.no.such.key", LanguageDb.GetElement("text.no.such.key"));
		}

		[Fact]
		public void NewsSourcesTakeTheLoadedLanguageAndNeedAUrl()
		{
			string db = Path.GetTempFileName();
			// Stream a has a source with no language (url u, default d) and a French source with
			// an empty url; the second stream has no id.
			File.WriteAllText(db, "<news><stream id='a'><source url='u' default='d'/><source language='french' url='' default='f'/></stream><stream/></news>");
			LanguageDb.Load(Shipped("localisation/localisation.xml"), "english");
			NewsManager news = new NewsManager(db);
			// With English loaded, the flag picks between a source's url (false) and its default
			// (true).
			Assert.Equal("u", news.GetNews("a", false));
			Assert.Equal("d", news.GetNews("a", true));
			Assert.Equal("", news.GetNews("b", false));
			LanguageDb.Load(Shipped("localisation/localisation.xml"), "french");
			// Under French the French source is chosen, and because its url is empty the result is
			// empty even when the default is asked for.
			Assert.Equal("", news.GetNews("a", true));
			File.Delete(db);
		}

		[Fact]
		public void SkinGivesTracksByFormAndButtonsTheImageOfTheirState()
		{
			SkinManager.Load(Shipped("Skins/Default/default.xml"));
			Assert.Empty(SkinManager.GetAudioConfiguration("ConnectionSettingsForm", "Launcher.ConnectionSettingsForm", "ambient"));
			Assert.Equal(2, SkinManager.GetAudioConfiguration("LauncherMainForm", "Launcher.LauncherMainForm", "ambient").Count);

			Form form = new Form();
			TextBox other = new TextBox();
			SkinnedButton button = new SkinnedButton();
			form.Controls.Add(other);
			form.Controls.Add(button);
			button.DefaultImage = Fill(Color.Red);
			button.HoverImage = Fill(Color.Green);
			button.DownImage = Fill(Color.Blue);
			button.UpImage = Fill(Color.Yellow);
			button.DisabledImage = Fill(Color.Gray);
			// Empty text keeps the centre pixel on the state image.
			button.Text = "";
			form.Show();
			// Focus starts on the other control, so the first state drawn is the default image.
			other.Focus();
			Assert.Equal(Color.Red.ToArgb(), Drawn(button));
			Harness.Call(button, "OnMouseEnter", EventArgs.Empty);
			Assert.Equal(Color.Green.ToArgb(), Drawn(button));
			Harness.Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
			Assert.Equal(Color.Blue.ToArgb(), Drawn(button));
			// The button holds focus when released, and the test expects the up image once the
			// pointer has left.
			button.Focus();
			Harness.Call(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
			Harness.Call(button, "OnMouseLeave", EventArgs.Empty);
			Assert.Equal(Color.Yellow.ToArgb(), Drawn(button));
			button.Enabled = false;
			Assert.Equal(Color.Gray.ToArgb(), Drawn(button));
			form.Close();
		}

		static Image Fill(Color colour)
		{
			Bitmap image = new Bitmap(4, 4);
			using (Graphics graphics = Graphics.FromImage(image))
			{
				graphics.Clear(colour);
			}
			return image;
		}

		static int Drawn(Control control)
		{
			Bitmap shot = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(shot, new Rectangle(0, 0, control.Width, control.Height));
			// Colours are compared as ARGB integers, because Color equality also compares names,
			// so a sampled pixel would never equal Color.Red.
			return shot.GetPixel(control.Width / 2, control.Height / 2).ToArgb();
		}

		[Fact]
		public void UnofficialModsStopAtTheCap()
		{
			Harness.ClearRegistry();
			// Mods 0 and 1 are official and 2 to 24 make up the 23 unofficial ones.
			for (int i = 0; i < 25; i++)
			{
				Harness.AddMod(i < 2 ? "Official" : "Unofficial", "mod" + i, "Mod " + i, Harness.Game);
			}
			try
			{
				// Two official mods, then twenty of the twenty-three unofficial ones.
				Harness.With(form => Assert.Equal(22, Harness.Field<System.Collections.ArrayList>(form, "m_modList").Count));
			}
			finally
			{
				Harness.ClearRegistry();
			}
		}
	}
}
