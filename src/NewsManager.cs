/*
 * Reads the news XML into streams keyed by id, each holding one NewsSource per language with a
 * live URL and a default. GetNews looks a stream up by id and the current LanguageDb.Language and
 * returns the URL, or the default when useDefault is set, and an empty string when the stream or
 * language is missing. Because LoadDb also reads LanguageDb.Language, the language database has to
 * be loaded before a NewsManager is built.
 */
using System;
using System.Collections;
using CoreLib;

namespace Launcher
{
	#region HelperClasses
	
	/// <summary>
	/// Read-only pair of the live URL and the default used for fallback.
	/// </summary>
	internal class NewsSource
	{
		private string m_url;
		private string m_defaultUrl;

		public NewsSource(string url, string defaultUrl)
		{
			m_url = url;
			m_defaultUrl = defaultUrl;
		}

		public String Url
		{
			get 
			{
				return m_url;
			}
		}

		public string DefaultUrl
		{
			get
			{
				return m_defaultUrl;
			}
		}
	}

	internal class NewsStream
	{
		private string m_streamId;
		
		// Hashtable 1 is key {language} Value {NewsSource}
		private Hashtable m_sources = new Hashtable();

		public NewsStream(string streamId)
		{
			m_streamId = streamId;
		}

		public void AddSource(string language, string url, string defaultUrl)
		{
			// A language that appears again replaces its earlier source.
			m_sources[language] = new NewsSource(url, defaultUrl);
		}

		public bool HasSource(string language, bool useDefault)
		{
			return m_sources.ContainsKey(language);
		}

		/// <summary>
		/// Callers must check HasSource first, as GetNews does, because an unknown language has no
		/// entry to cast.
		/// </summary>
		public string Source(string language, bool useDefault)
		{
			if (!useDefault)
			{
				return ((NewsSource)m_sources[language]).Url;
			}
			else
			{
				return ((NewsSource)m_sources[language]).DefaultUrl;
			}
		}

		public string StreamId
		{
			get
			{
				return m_streamId;
			}
		}
	}

	#endregion
	
	public class NewsManager
	{
		private XmlDoc		m_newsDb;
		private Hashtable	m_newsStreams = new Hashtable();

		public NewsManager(string newsPath)
		{
			m_newsDb = new XmlDoc(newsPath);
			LoadDb();
		}

		/// <summary>
		/// Streams without an id are skipped, and a repeated id replaces the earlier stream with a
		/// new one. Sources with no url are dropped even when they have a default, and a source
		/// without a language attribute is stored under the language current at load time; with
		/// english loaded, a bare url source lands under english.
		/// </summary>
		private void LoadDb()
		{
			// Load our news streams...
			int streamCount = m_newsDb.NodeCount("news/stream");

			for (int i = 0; i < streamCount; i++)
			{
				XmlNode node = m_newsDb.GetNode("news/stream", i);
				
				string streamId = (string)node.Attribute("id", "");

				if (streamId.Length == 0)
				{
					continue;
				}

				m_newsStreams[streamId] = new NewsStream(streamId);

				for (int j = 0; j < node.ChildCount("source"); j++)
				{
					XmlNode cNode = (XmlNode)node.GetChild("source", j);
					
					string language = (string)cNode.Attribute("language", LanguageDb.Language);
					string url = (string)cNode.Attribute("url", "");
					string defaultUrl = (string)cNode.Attribute("default", "");

                    if (url.Length != 0)
                    {
                        ((NewsStream)m_newsStreams[streamId]).AddSource(language, url, defaultUrl);
                    }
				}
			}
		}
		
		public string GetNews(string newsSource, bool useDefault)
		{
			if (m_newsStreams.ContainsKey(newsSource))
			{
				NewsStream stream = (NewsStream)m_newsStreams[newsSource];

				if (stream.HasSource(LanguageDb.Language, useDefault))
				{
					return stream.Source(LanguageDb.Language, useDefault);
				}
			}

			return "";
		}
	}
}
