/*
 * Runs the launcher window. Main builds the form with the command-line arguments. On Load the form
 * reads config.xml for the database paths, then loads localisation, news pages, skins and the mod
 * list, and only after that starts the update checker. The same LoadLauncher sequence runs again
 * whenever UpdateCore reports an update, so the loaders rebuild their lists and managers. Button
 * clicks and mod-menu picks all end in ActionManager.Trigger with a control name, with SelectedMod
 * and ModListVisible set first to say whether a mod was chosen. m_currentControl and
 * m_modMenuSource carry the clicked button from the click to the popup menu and back.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using CoreLib;
using SkinLib;
using UpdateLib;

namespace Launcher
{
	public class LauncherMainForm : System.Windows.Forms.Form
	{
		// GUI components
		private System.Windows.Forms.Panel buttonBar;
		private System.Windows.Forms.Panel background;
		private AxSHDocVw.AxWebBrowser newsPanel;
        private AxSHDocVw.AxWebBrowser pollPanel;
		private System.Windows.Forms.ErrorProvider errorProvider1;
        /// <summary>
        /// Pop-up list of the game entry and the mods; SetupModMenu fills it and TriggerModListMenu
        /// shows it beside the clicked button.
        /// </summary>
        private System.Windows.Forms.ContextMenu modListMenu;

        // News 
        private NewsManager m_newsManager;

        // Databases
        private string m_skinDBPath;
        /// <summary>
        /// Full file paths filled by LoadConfiguration; each is the startup folder plus a config
        /// value or its built-in default.
        /// </summary>
        private string m_localisationDBPath;
        private string m_newsDBPath;
        private string m_updateDbPath;
        private string m_versionDbPath;
        
        // Langauge
        private string m_language;

        // Audio
        private Microsoft.DirectX.AudioVideoPlayback.Audio m_ambientAudio;
        /// <summary>
        /// AudioConfig entries from the skin for the ambient slot; ApplySkins replaces this list on
        /// each load and ambientAudio_Ending draws the next track from it.
        /// </summary>
        private System.Collections.ArrayList m_ambientAudioFiles;
        /// <summary>
        /// One generator is kept for the form's lifetime, so successive track picks come from a
        /// single random sequence.
        /// </summary>
        private Random m_audioRand = new Random();

        // Mods
        private SkinLib.SkinnedButton button1;
        /// <summary>
        /// The bottom-bar buttons' Names are the action keys passed to ActionManager.Trigger.
        /// </summary>
        private SkinLib.SkinnedButton button2;
        private SkinLib.SkinnedButton button3;
        private SkinLib.SkinnedButton button4;
        private SkinLib.SkinnedButton button5;
        private SkinLib.SkinnedButton settingsButton;
        /// <summary>
        /// ModEntry objects, official ones first and then unofficial; this order matches the mod
        /// items in modListMenu from index 2 on, which ContextMenuTrigger relies on.
        /// </summary>
        private ArrayList m_modList = new ArrayList();
        /// <summary>
        /// Control the context menu was opened from, captured in modListMenu_Popup; its Name is the
        /// action triggered after a menu pick.
        /// </summary>
        private Control m_modMenuSource;
        
        // We need to keep track of the current context when seeing which buttons were selected for
        // mods.
        private Control m_currentControl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// English is the fallback language until LoadLocalisation finds a registry value; the
		/// arguments reach ActionManager before any LoadLauncher call runs ActionManager.Init.
		/// </summary>
		public LauncherMainForm(string[] args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Setup our base variables
			m_language = "english";

            // setup ActionManager.
            ActionManager.SetArguments(args);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LauncherMainForm));
            this.buttonBar = new System.Windows.Forms.Panel();
            this.button1 = new SkinLib.SkinnedButton();
            this.button2 = new SkinLib.SkinnedButton();
            this.button3 = new SkinLib.SkinnedButton();
            this.button4 = new SkinLib.SkinnedButton();
            this.button5 = new SkinLib.SkinnedButton();
            this.settingsButton = new SkinLib.SkinnedButton();
            this.background = new System.Windows.Forms.Panel();
            this.newsPanel = new AxSHDocVw.AxWebBrowser();
            this.pollPanel = new AxSHDocVw.AxWebBrowser();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
            this.modListMenu = new System.Windows.Forms.ContextMenu();
            this.buttonBar.SuspendLayout();
            this.background.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.newsPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pollPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.SystemColors.Control;
            this.buttonBar.Controls.Add(this.button1);
            this.buttonBar.Controls.Add(this.button2);
            this.buttonBar.Controls.Add(this.button3);
            this.buttonBar.Controls.Add(this.button4);
            this.buttonBar.Controls.Add(this.button5);
            this.buttonBar.Controls.Add(this.settingsButton);
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Location = new System.Drawing.Point(0, 517);
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.Size = new System.Drawing.Size(800, 83);
            this.buttonBar.TabIndex = 0;
            this.buttonBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // button1
            // 
            this.button1.DefaultImage = null;
            this.button1.DisabledImage = null;
            this.button1.DownImage = null;
            this.button1.HoverImage = null;
            this.button1.Location = new System.Drawing.Point(8, 8);
            this.button1.Name = "button1";
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.TextColour = System.Drawing.Color.White;
            this.button1.UpImage = null;
            this.button1.Click += new System.EventHandler(this.ButtonClickTrigger);
            this.button1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // button2
            // 
            this.button2.DefaultImage = null;
            this.button2.DisabledImage = null;
            this.button2.DownImage = null;
            this.button2.HoverImage = null;
            this.button2.Location = new System.Drawing.Point(8, 32);
            this.button2.Name = "button2";
            this.button2.TabIndex = 0;
            this.button2.Text = "button1";
            this.button2.TextColour = System.Drawing.Color.White;
            this.button2.UpImage = null;
            this.button2.Click += new System.EventHandler(this.ButtonClickTrigger);
            this.button2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // button3
            // 
            this.button3.DefaultImage = null;
            this.button3.DisabledImage = null;
            this.button3.DownImage = null;
            this.button3.HoverImage = null;
            this.button3.Location = new System.Drawing.Point(8, 56);
            this.button3.Name = "button3";
            this.button3.TabIndex = 0;
            this.button3.Text = "button1";
            this.button3.TextColour = System.Drawing.Color.White;
            this.button3.UpImage = null;
            this.button3.Click += new System.EventHandler(this.ButtonClickTrigger);
            this.button3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // button4
            // 
            this.button4.DefaultImage = null;
            this.button4.DisabledImage = null;
            this.button4.DownImage = null;
            this.button4.HoverImage = null;
            this.button4.Location = new System.Drawing.Point(96, 8);
            this.button4.Name = "button4";
            this.button4.TabIndex = 0;
            this.button4.Text = "button1";
            this.button4.TextColour = System.Drawing.Color.White;
            this.button4.UpImage = null;
            this.button4.Click += new System.EventHandler(this.ButtonClickTrigger);
            this.button4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // button5
            // 
            this.button5.DefaultImage = null;
            this.button5.DisabledImage = null;
            this.button5.DownImage = null;
            this.button5.HoverImage = null;
            this.button5.Location = new System.Drawing.Point(96, 32);
            this.button5.Name = "button5";
            this.button5.TabIndex = 0;
            this.button5.Text = "button1";
            this.button5.TextColour = System.Drawing.Color.White;
            this.button5.UpImage = null;
            this.button5.Click += new System.EventHandler(this.ButtonClickTrigger);
            this.button5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // settingsButton
            // 
            this.settingsButton.DefaultImage = null;
            this.settingsButton.DisabledImage = null;
            this.settingsButton.DownImage = null;
            this.settingsButton.HoverImage = null;
            this.settingsButton.Location = new System.Drawing.Point(96, 56);
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.TabIndex = 0;
            this.settingsButton.Text = "button1";
            this.settingsButton.TextColour = System.Drawing.Color.White;
            this.settingsButton.UpImage = null;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            this.settingsButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // background
            // 
            this.background.Controls.Add(this.newsPanel);
            this.background.Controls.Add(this.pollPanel);
            this.background.Dock = System.Windows.Forms.DockStyle.Fill;
            this.background.Location = new System.Drawing.Point(0, 0);
            this.background.Name = "background";
            this.background.Size = new System.Drawing.Size(800, 517);
            this.background.TabIndex = 2;
            this.background.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            // 
            // newsPanel
            // 
            this.newsPanel.ContainingControl = this;
            this.newsPanel.Enabled = true;
            this.newsPanel.Location = new System.Drawing.Point(250, 200);
            this.newsPanel.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("newsPanel.OcxState")));
            this.newsPanel.Size = new System.Drawing.Size(624, 400);
            this.newsPanel.TabIndex = 0;
            this.newsPanel.Tag = "newsPanel";
            this.newsPanel.NavigateError += new AxSHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler(this.newsPanel_NavigateError);
            // 
            // pollPanel
            // 
            this.pollPanel.ContainingControl = this;
            this.pollPanel.Enabled = true;
            this.pollPanel.Location = new System.Drawing.Point(650, 200);
            this.pollPanel.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("pollPanel.OcxState")));
            this.pollPanel.Size = new System.Drawing.Size(300, 150);
            this.pollPanel.TabIndex = 1;
            this.pollPanel.Tag = "pollPanel";
            this.pollPanel.NavigateError += new AxSHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler(this.pollPanel_NavigateError);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // modListMenu
            // 
            this.modListMenu.Popup += new System.EventHandler(this.modListMenu_Popup);
            // 
            // LauncherMainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.background);
            this.Controls.Add(this.buttonBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LauncherMainForm";
            this.Text = "Medieval II: Total War Launcher";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownEvent);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.LauncherMainForm_Closing);
            this.Load += new System.EventHandler(this.LauncherMainForm_Load);
            this.buttonBar.ResumeLayout(false);
            this.background.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.newsPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pollPanel)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Blocks in the message loop until the form closes; the single-threaded apartment from
			// STAThread is needed by Windows Forms and the hosted ActiveX browser panels.
			Application.Run(new LauncherMainForm(args));
		}

		/// <summary>
		/// LoadLauncher has to run before UpdateCore.Init because the update and version paths
		/// passed to it are only set by LoadConfiguration; the update hooks are attached before
		/// CheckForUpdates so events from that first check reach this form.
		/// </summary>
		private void LauncherMainForm_Load(object sender, System.EventArgs e)
		{
			this.Visible = false;

			// Load up
			LoadLauncher();

			// Add our hooks in
			UpdateCore.UpdateEvent += new UpdateCore.UpdatePerformed(LoadLauncher);
			UpdateCore.FailureEvent += new UpdateCore.ConnectionFailure(ConnectionFailureOccurred);

			// Startup Update core
			UpdateCore.Init(m_updateDbPath, m_versionDbPath, false);
			UpdateCore.CheckForUpdates();
		}
		
		/// <summary>
		/// Configuration comes first because it supplies every database path. Localisation must
		/// precede news, since NewsManager reads LanguageDb.Language, and precede mods, since the
		/// menu's first item is a localised string. Runs once on Load and again on each
		/// UpdateEvent.
		/// </summary>
		private void LoadLauncher()
		{
			// Put together ActionManager
			ActionManager.Init();

			// First load up the configuration
			LoadConfiguration();

			// Then localisation
			LoadLocalisation();

			// Then news
			LoadNews();

			// Then skins
			LoadSkins();

			// Then mods
			LoadMods();
		}

		/// <summary>
		/// Raised by UpdateCore when it cannot connect; the text comes from LanguageDb, which is
		/// loaded by then because LoadLauncher ran before UpdateCore.Init.
		/// </summary>
		private void ConnectionFailureOccurred()
		{
			// Tell the user that something went wrong...
			string errorMessage = LanguageDb.GetElement("text.update.connectionFailure.message");
			string errorCaption = LanguageDb.GetElement("text.update.connectionFailure.caption");
			MessageBox.Show(errorMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Each path is the file attribute of the first matching node under config/databases, or a
		/// built-in default when that attribute is absent, run through FormatPath and prefixed with
		/// the startup folder; for example, a skin node with no file attribute gives StartupPath +
		/// FormatPath of /Skins/Default/default.xml.
		/// </summary>
		private void LoadConfiguration()
		{
			XmlDoc config = new XmlDoc(Application.StartupPath + FileUtils.FormatPath(@"/Config/config.xml"));

			// Databases
			XmlNode dbDetails = config.GetNode("config/databases/skin", 0);
			m_skinDBPath = Application.StartupPath + FileUtils.FormatPath(dbDetails.Attribute("file", @"/Skins/Default/default.xml").ToString());

			dbDetails = config.GetNode("config/databases/localisation", 0);
			m_localisationDBPath = Application.StartupPath + FileUtils.FormatPath(dbDetails.Attribute("file", @"/localisation/localisation.xml").ToString());

			dbDetails = config.GetNode("config/databases/news", 0);
			m_newsDBPath = Application.StartupPath + FileUtils.FormatPath(dbDetails.Attribute("file", @"/News/news.xml").ToString());

			dbDetails = config.GetNode("config/databases/update", 0);
			m_updateDbPath = Application.StartupPath + FileUtils.FormatPath(dbDetails.Attribute("file", @"/Update/update.xml").ToString());

			dbDetails = config.GetNode("config/databases/versions", 0);
			m_versionDbPath = Application.StartupPath + FileUtils.FormatPath(dbDetails.Attribute("file", @"/Update/version.xml").ToString());
		}

		private void LoadLocalisation()
		{
			// Work out our current language setting.
			// Find out what language is installed
			RegistryKey gsk = Registry.LocalMachine.OpenSubKey(@"Software\Dorbetor\Medieval II Total War");
			// If the key or its Language value is missing, m_language keeps its previous value,
			// which on first load is english.
			if (gsk != null)
			{
				if (gsk.GetValue("Language") != null)
				{
					m_language = (string)gsk.GetValue("Language");
				}
				gsk.Close();
			}

			// Load localisation DB
			LanguageDb.Load(m_localisationDBPath, m_language);
		}

		/// <summary>
		/// A fresh NewsManager replaces the old one on each load. GetNews gives an empty string
		/// when no source matches, and a failed navigation falls back through the NavigateError
		/// handlers.
		/// </summary>
		private void LoadNews()
		{
			m_newsManager = new NewsManager(m_newsDBPath);
			this.newsPanel.Navigate(m_newsManager.GetNews("mainNews", false));
			this.pollPanel.Navigate(m_newsManager.GetNews("polls", false));
		}

		private void LoadSkins()
		{
			// The skin database must be loaded before ApplySkins asks SkinManager to reskin
			// controls and for audio settings.
			SkinManager.Load(m_skinDBPath);

			ApplySkins();
			this.Refresh();
		}

		private void LoadMods()
		{
			// Built afresh on each LoadLauncher.
			m_modList.Clear();

			// Load up official mods first....
			LoadOfficialMods();

			// Then unofficial...
			LoadUnofficialMods();

			// Then do the Mod menu...
			SetupModMenu();
		}

		/// <summary>
		/// Turns each subkey of the official mods key into a ModEntry. Missing values become empty
		/// strings, GameExe has its own default executable name, and subkeys that cannot be opened
		/// are skipped.
		/// </summary>
		private void LoadOfficialMods()
		{
			// Get our mods...
			RegistryKey gsk = Registry.LocalMachine.OpenSubKey(@"Software\Dorbetor\Medieval II Total War\Mods\Official");

			if (gsk != null)
			{
				// Enumerate subkeys...
				string[] modKeys = gsk.GetSubKeyNames();

				foreach (string modKeyName in modKeys)
				{
					RegistryKey modKey = gsk.OpenSubKey(modKeyName);

					if (modKey != null)
					{
						string modFullName = (string)modKey.GetValue("FullName", "");
						string modDisplayName = (string)modKey.GetValue("DisplayName", "");
						string modVersion = (string)modKey.GetValue("Version", "");
						string modAuthor = (string)modKey.GetValue("Author", "");
						string modDistrib = (string)modKey.GetValue("DistributionSource", "");
						string modPath = (string)modKey.GetValue("Path", "");
						string modConfig = (string)modKey.GetValue("ConfigFile", "");
						string modLanguage = (string)modKey.GetValue("Language", "");
						string modSignature = (string)modKey.GetValue("Signature", "");
						string modExe = (string)modKey.GetValue("GameExe", "medieval2.exe");

                        // Replace those paths out...
                        modPath = modPath.Replace("\\\\", "/").Replace("\\", "/");

						ModEntry entry = new ModEntry(
							modFullName,
							modDisplayName,
							modVersion,
							modAuthor,
							modDistrib,
							modPath,
							modConfig,
							modLanguage,
							modExe);

						// Official entries go in first, which puts them ahead of unofficial ones
						// in the menu.
						m_modList.Add(entry);
						modKey.Close();
					}
				}

				gsk.Close();
			}
		}

		/// <summary>
		/// Same reading as LoadOfficialMods, but at most 20 unofficial entries are added.
		/// </summary>
		private void LoadUnofficialMods()
		{
			// Get our mods...
			RegistryKey gsk = Registry.LocalMachine.OpenSubKey(@"Software\Dorbetor\Medieval II Total War\Mods\Unofficial");

			if (gsk != null)
			{
				// Enumerate subkeys...
				string[] modKeys = gsk.GetSubKeyNames();
				// Recorded so the cap counts only entries added here: with 3 official mods, the
				// loop stops once Count reaches 23.
				int officialCount = m_modList.Count;

				foreach (string modKeyName in modKeys)
				{
					RegistryKey modKey = gsk.OpenSubKey(modKeyName);

					if (modKey != null)
					{
						// Break once 20 unofficial mods are in; the official ones before them don't count
						if (m_modList.Count - officialCount >= 20)
						{
							modKey.Close();
							break;
						}
						
						string modFullName = (string)modKey.GetValue("FullName", "");
						string modDisplayName = (string)modKey.GetValue("DisplayName", "");
						string modVersion = (string)modKey.GetValue("Version", "");
						string modAuthor = (string)modKey.GetValue("Author", "");
						string modDistrib = (string)modKey.GetValue("DistributionSource", "");
						string modPath = (string)modKey.GetValue("Path", "");
						string modConfig = (string)modKey.GetValue("ConfigFile", "");
						string modLanguage = (string)modKey.GetValue("Language", "");
						string modExe = (string)modKey.GetValue("GameExe", "medieval2.exe");

                        // Replace those paths out...
                        modPath = modPath.Replace("\\\\", "/").Replace("\\", "/");

						ModEntry entry = new ModEntry(
							modFullName,
							modDisplayName,
							modVersion,
							modAuthor,
							modDistrib,
							modPath,
							modConfig,
							modLanguage,
							modExe);

						m_modList.Add(entry);
						modKey.Close();
					}
				}

				gsk.Close();
			}
		}

		private void SetupModMenu()
		{
			// clear the menu...
			modListMenu.MenuItems.Clear();

			// The game-name entry and separator appear only when at least one mod exists, which
			// keeps the mods at menu index 2 onward; with no mods the menu stays empty and
			// ModsPresent is false.
			if (m_modList.Count > 0)
			{
				modListMenu.MenuItems.Add(LanguageDb.GetElement("text.mods.gameName"), new EventHandler(ContextMenuTrigger));
				modListMenu.MenuItems.Add("-");
			}

			ActionManager.ModsPresent = m_modList.Count > 0;
			// ActionManager.Init dropped the previous subscriber, so one trigger opens the menu once.
			ActionManager.ModTrigger += new ActionManager.ModTriggerEvent(this.TriggerModListMenu);

			// Mods are added in m_modList order, so a menu index minus 2 is the list index.
			foreach (ModEntry entry in m_modList)
			{
				modListMenu.MenuItems.Add(entry.DisplayName, new EventHandler(ContextMenuTrigger));
			}
		}

		private void ApplySkins()
		{
			Control root = this;
			// The form itself is reskinned here, and its children go through ApplySkin below.
			SkinManager.Reskin(ref root);

			// One ambient track is picked at random; an empty list means no audio and no Ending
			// handler. After a reload the playing track goes on, and the next comes from the new list.
			m_ambientAudioFiles = SkinManager.GetAudioConfiguration(this.Name, this.GetType().ToString(), "ambient");

			if (m_ambientAudioFiles.Count > 0 && m_ambientAudio == null)
			{
				// Next(Count) yields 0 to Count-1, so with three tracks the pick is 0, 1 or 2.
				AudioConfig audioConfig = (AudioConfig)m_ambientAudioFiles[m_audioRand.Next(m_ambientAudioFiles.Count)];
				m_ambientAudio = new Microsoft.DirectX.AudioVideoPlayback.Audio(audioConfig.file, false);
				m_ambientAudio.Volume = audioConfig.volume;
				// The Ending handler picks and plays another track, so ambient audio keeps cycling
				// through the list.
				m_ambientAudio.Ending += new EventHandler(ambientAudio_Ending);
				m_ambientAudio.Play();
			}

			for (int i = 0; i < this.Controls.Count; i++)
			{
				Object control = this.Controls[i];
				ApplySkin(ref control);
			}
		}

		/// <summary>
		/// Depth-first: reskins the control, then recurses into its children, so every nested
		/// control under it is reached.
		/// </summary>
		private void ApplySkin(ref object obj)
		{
			Control control = (Control)obj;

			// Skin up
			SkinManager.Reskin(ref control);

			// Ok, now re-enumerate through each subControl
			for (int i = 0; i < control.Controls.Count; i++)
			{
				Object subControl = control.Controls[i];
				ApplySkin(ref subControl);
			}
		}

		/// <summary>
		/// Routes by the sender's Name, the same key ButtonClickTrigger uses, but without resetting
		/// the mod selection.
		/// </summary>
		private void action_Click(object sender, System.EventArgs e)
		{
			ActionManager.Trigger(((Control)sender).Name);
		}

		/// <summary>
		/// Another track is drawn at random from the current list, so the same one can play twice
		/// in a row; the existing player is reused through Open rather than recreated.
		/// </summary>
		private void ambientAudio_Ending(object sender, System.EventArgs e)
		{
			// Get a new file
			AudioConfig audioConfig = (AudioConfig)m_ambientAudioFiles[m_audioRand.Next(m_ambientAudioFiles.Count)];

			// Load it up
			m_ambientAudio.Open(audioConfig.file, false);
			m_ambientAudio.Volume = audioConfig.volume;
			m_ambientAudio.Play();
		}

		private void settingsButton_Click(object sender, System.EventArgs e)
		{
			ConnectionSettingsForm settingsForm = new ConnectionSettingsForm();
			// Modal; the dialog is disposed once it closes.
			settingsForm.ShowDialog();
			settingsForm.Dispose();
		}

		private void LauncherMainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Shutdown Updater...
			UpdateCore.Shutdown();
		}

		/// <summary>
		/// Attached to the form, both panels and every button, so Escape closes the launcher
		/// whichever of them has focus; KeyData includes modifiers, so Shift+Escape does not match.
		/// </summary>
		private void KeyDownEvent(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Escape)
			{
				this.Close();
			}
		}

		private void newsPanel_NavigateError(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateErrorEvent e)
		{
			// Runs when the live news page fails to load: the stream's default entry is taken as a
			// file under the local Config folder, so a default of news.html gives
			// StartupPath\Config\news.html.
			this.newsPanel.Navigate(Application.StartupPath + @"\Config\" + m_newsManager.GetNews("mainNews", true));
		}

		private void pollPanel_NavigateError(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateErrorEvent e)
		{
            // Same fallback as the news panel, using the polls stream's default entry.
            this.pollPanel.Navigate(Application.StartupPath + @"\Config\" + m_newsManager.GetNews("polls", true));
		}

		/// <summary>
		/// A plain button click clears any earlier mod choice, so the action runs for the base
		/// game. The button is stored so that, if the action raises ModTrigger, TriggerModListMenu
		/// can open the menu beside it.
		/// </summary>
		private void ButtonClickTrigger(object sender, EventArgs e)
		{
            Control parent = (Control)sender;
            m_currentControl = parent;

			// Clear the menu trigger...
			ActionManager.SelectedMod = null;
			ActionManager.ModListVisible = false;

			// Action it as normal...
			ActionManager.Trigger(parent.Name);
		}

		private void ContextMenuTrigger(object sender, EventArgs e)
		{
			// Nothing to act on until the menu has popped up at least once and recorded its
			// source.
			if (m_modMenuSource == null)
			{
				return;
			}

			// Get the MenuItem we are after...
			MenuItem menuItem = (MenuItem)sender;

			// Remove 2 as the Context Menu is listed before "mods" etc...
			int index = menuItem.Index - 2;

			// Items 0 and 1 are the game name and the separator, so a negative index means the
			// game-name entry; a mod at menu index 4 maps to m_modList[2].
			if (index < 0)
			{
				// Hey, we're the games name.... so its normal triggering
				ActionManager.SelectedMod = null;
			}
			else
			{
				ActionManager.SelectedMod = (ModEntry)m_modList[index];
			}

			// Marks that the choice came from the menu, unlike ButtonClickTrigger, which clears
			// this flag.
			ActionManager.ModListVisible = true;

			ActionManager.Trigger(m_modMenuSource.Name);
		}

		private void modListMenu_Popup(object sender, System.EventArgs e)
		{
		    // SourceControl is the control the menu was shown for, which is m_currentControl when
		    // TriggerModListMenu opened it.
		    m_modMenuSource = modListMenu.SourceControl;
		}

		private void TriggerModListMenu()
		{
			// Opens at the clicked button's top-right corner: for a button 80 wide the menu
			// appears at (80, 0) in that button's coordinates.
			modListMenu.Show(m_currentControl, new Point(m_currentControl.Width, 0));
		}
	}
}
