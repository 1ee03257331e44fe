using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CoreLib;

namespace SkinLib
{
	public class AudioConfig
	{
		public string file;
		public int volume;
	}

	/// <summary>
	/// Reskins controls by name from a skin database: colours, background image, caption (a
	/// localisation key) and bounds, and a SkinnedButton's images and text colour.
	/// </summary>
	public class SkinManager
	{
		private static XmlDoc m_skin;
		private static string m_folder;

		public static void Load(string path)
		{
			m_skin = new XmlDoc(path);
			m_folder = Path.GetDirectoryName(path);
		}

		public static void Reskin(ref Control control)
		{
			// A control is named by its Name, or by its Tag where it has no Name (the browser panels).
			// One that the skin doesn't name reads no attributes and stays as it is.
			string name = control.Name.Length != 0 ? control.Name : Convert.ToString(control.Tag);
			XmlNode node = m_skin.GetNode("skin/control[@name='" + name.Replace("'", "") + "']", 0);

			if (node.Attribute("backColour", null) != null)
			{
				control.BackColor = ColorTranslator.FromHtml((string)node.Attribute("backColour", null));
			}
			if (node.Attribute("foreColour", null) != null)
			{
				control.ForeColor = ColorTranslator.FromHtml((string)node.Attribute("foreColour", null));
			}
			if (node.Attribute("image", null) != null)
			{
				control.BackgroundImage = LoadImage(node, "image");
			}
			if (node.Attribute("caption", null) != null)
			{
				control.Text = LanguageDb.GetElement((string)node.Attribute("caption", null));
			}
			if (node.Attribute("bounds", null) != null)
			{
				string[] bounds = ((string)node.Attribute("bounds", null)).Split(',');
				control.Bounds = new Rectangle(int.Parse(bounds[0]), int.Parse(bounds[1]), int.Parse(bounds[2]), int.Parse(bounds[3]));
			}

			SkinnedButton button = control as SkinnedButton;
			if (button != null)
			{
				button.DefaultImage = LoadImage(node, "default");
				button.UpImage = LoadImage(node, "up");
				button.HoverImage = LoadImage(node, "hover");
				button.DownImage = LoadImage(node, "down");
				button.DisabledImage = LoadImage(node, "disabled");
				button.TextColour = ColorTranslator.FromHtml((string)node.Attribute("textColour", ColorTranslator.ToHtml(button.TextColour)));
			}
		}

		/// <summary>
		/// The tracks that the skin lists under audioId for the form, by its name or its type name.
		/// </summary>
		public static ArrayList GetAudioConfiguration(string formName, string typeName, string audioId)
		{
			ArrayList tracks = new ArrayList();
			string path = "skin/audio[(@form='" + formName.Replace("'", "") + "' or @form='" + typeName.Replace("'", "") +
				"') and @id='" + audioId.Replace("'", "") + "']";

			for (int i = 0; i < m_skin.NodeCount(path); i++)
			{
				XmlNode node = m_skin.GetNode(path, i);
				AudioConfig track = new AudioConfig();
				track.file = Path.Combine(m_folder, FileUtils.FormatPath((string)node.Attribute("file", "")));
				track.volume = int.Parse((string)node.Attribute("volume", "0"));
				tracks.Add(track);
			}
			return tracks;
		}

		private static Image LoadImage(XmlNode node, string name)
		{
			string file = (string)node.Attribute(name, null);
			return file == null ? null : Image.FromFile(Path.Combine(m_folder, FileUtils.FormatPath(file)));
		}
	}
}
