// Stand-in for the DirectX audio player (Microsoft.DirectX.AudioVideoPlayback.Audio), a device that can't be had
// here. It plays nothing: it reads the clip's length from its WAV header, says what it plays on the console,
// and raises Ending on the UI thread once that length has passed after Play.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public class Audio
	{
		public event EventHandler Ending;
		public int Volume;

		private string m_file;
		private Timer m_timer = new Timer();

		public Audio(string file, bool autoRun)
		{
			m_timer.Tick += new EventHandler(Timer_Tick);
			Open(file, autoRun);
		}

		public void Open(string file, bool autoRun)
		{
			m_timer.Stop();
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
			{
				// RIFF header: the byte rate at offset 28, the data chunk's size at offset 40.
				reader.BaseStream.Seek(28, SeekOrigin.Begin);
				int byteRate = reader.ReadInt32();
				reader.BaseStream.Seek(40, SeekOrigin.Begin);
				m_timer.Interval = Math.Max(1, (int)(reader.ReadInt32() * 1000L / byteRate));
			}
			m_file = file;
			if (autoRun)
			{
				Play();
			}
		}

		public void Play()
		{
			Console.WriteLine("Audio: playing {0} at volume {1}", m_file, Volume);
			m_timer.Start();
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			m_timer.Stop();
			if (Ending != null)
			{
				Ending(this, EventArgs.Empty);
			}
		}
	}
}
