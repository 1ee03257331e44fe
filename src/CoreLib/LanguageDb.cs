using System;
using System.Collections;

namespace CoreLib
{
	/// <summary>
	/// The launcher's texts in one language, from localisation/localisation.xml.
	/// </summary>
	public class LanguageDb
	{
		private static string m_language = "english";
		private static Hashtable m_elements = new Hashtable();

		public static void Load(string dbPath, string language)
		{
			XmlDoc db = new XmlDoc(dbPath);
			m_language = language;
			m_elements.Clear();

			string path = "localisation/language[@id='" + language.Replace("'", "") + "']/element";
			for (int i = 0; i < db.NodeCount(path); i++)
			{
				XmlNode node = db.GetNode(path, i);
				m_elements[node.Attribute("key", "")] = node.Attribute("value", "");
			}
		}

		/// <summary>
		/// The text for the key, or the key itself when the language lacks it.
		/// </summary>
		public static string GetElement(string key)
		{
			return m_elements.ContainsKey(key) ? (string)m_elements[key] : key;
		}

		public static string Language
		{
			get
			{
				return m_language;
			}
		}
	}
}
