using System;
using System.Xml;

namespace CoreLib
{
	/// <summary>
	/// One of the launcher's XML databases, read from and saved back to its file.
	/// </summary>
	public class XmlDoc
	{
		private string m_path;
		private XmlDocument m_doc = new XmlDocument();

		public XmlDoc(string path)
		{
			m_path = path;
			m_doc.Load(path);
		}

		public int NodeCount(string path)
		{
			return m_doc.SelectNodes(path).Count;
		}

		/// <summary>
		/// The index-th node on the path; an absent node reads as one without attributes.
		/// </summary>
		public XmlNode GetNode(string path, int index)
		{
			return new XmlNode(m_doc.SelectNodes(path)[index] as XmlElement);
		}

		public void Save()
		{
			m_doc.Save(m_path);
		}
	}

	public class XmlNode
	{
		private XmlElement m_element;

		public XmlNode(XmlElement element)
		{
			m_element = element;
		}

		public object Attribute(string name, object defaultValue)
		{
			if (m_element == null || !m_element.HasAttribute(name))
			{
				return defaultValue;
			}
			return m_element.GetAttribute(name);
		}

		public void SetAttribute(string name, string value)
		{
			m_element.SetAttribute(name, value);
		}

		public int ChildCount(string name)
		{
			return m_element == null ? 0 : m_element.SelectNodes(name).Count;
		}

		public object GetChild(string name, int index)
		{
			return new XmlNode(m_element.SelectNodes(name)[index] as XmlElement);
		}
	}
}
