/*
 * Edits the proxy settings held by UpdateCore. On load, the form copies UpdateCore's address,
 * port, username, password and use-proxy flag into its controls, enables the four input boxes only
 * while the checkbox is ticked, and then reskins itself and every nested control through
 * SkinManager. Save either validates the values and passes them to UpdateCore.EnableProxy, or
 * calls UpdateCore.DisableProxy, and then closes the form. Cancel only closes it. Every close
 * overwrites the password box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.AudioVideoPlayback;
using CoreLib;
using UpdateLib;
using SkinLib;

namespace Launcher
{
	public class ConnectionSettingsForm : Form
	{
		private System.Windows.Forms.Label proxyAddressLabel;
		private System.Windows.Forms.Label proxyPortLabel;
		private System.Windows.Forms.CheckBox useProxyServer;
		private System.Windows.Forms.TextBox proxyAddress;
		private System.Windows.Forms.TextBox proxyPort;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.Button saveSettings;
		private System.Windows.Forms.Button ignoreSettings;

		/// <summary>
		/// Designer container for non-control components. Nothing in InitializeComponent adds to
		/// it, so it can stay null, and Dispose checks for that.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ConnectionSettingsForm ()
		{
			InitializeComponent ();
		}

		protected override void Dispose( bool disposing )
		{
			// Owned components are disposed only on an explicit Dispose call, not when running
			// from the finalizer.
			if (disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code

		private void InitializeComponent ()
		{
			// Used only to load the window icon further down.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConnectionSettingsForm));
			this.proxyAddressLabel = new System.Windows.Forms.Label();
			this.proxyPortLabel = new System.Windows.Forms.Label();
			this.useProxyServer = new System.Windows.Forms.CheckBox();
			this.proxyAddress = new System.Windows.Forms.TextBox();
			this.proxyPort = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.username = new System.Windows.Forms.TextBox();
			this.password = new System.Windows.Forms.TextBox();
			this.saveSettings = new System.Windows.Forms.Button();
			this.ignoreSettings = new System.Windows.Forms.Button();
			// Paired with ResumeLayout(false) at the end, so the controls are not laid out again
			// after each property change.
			this.SuspendLayout();
			// 
			// proxyAddressLabel
			// 
			this.proxyAddressLabel.AutoSize = true;
			this.proxyAddressLabel.Location = new System.Drawing.Point(8, 48);
			this.proxyAddressLabel.Name = "proxyAddressLabel";
			this.proxyAddressLabel.Size = new System.Drawing.Size(46, 16);
			this.proxyAddressLabel.TabIndex = 0;
			this.proxyAddressLabel.Text = "Address";
			// 
			// proxyPortLabel
			// 
			this.proxyPortLabel.AutoSize = true;
			this.proxyPortLabel.Location = new System.Drawing.Point(296, 48);
			this.proxyPortLabel.Name = "proxyPortLabel";
			this.proxyPortLabel.Size = new System.Drawing.Size(25, 16);
			this.proxyPortLabel.TabIndex = 1;
			this.proxyPortLabel.Text = "Port";
			// 
			// useProxyServer
			// 
			this.useProxyServer.Location = new System.Drawing.Point(8, 16);
			this.useProxyServer.Name = "useProxyServer";
			this.useProxyServer.Size = new System.Drawing.Size(264, 24);
			this.useProxyServer.TabIndex = 0;
			this.useProxyServer.Text = "Use proxy server";
			this.useProxyServer.CheckedChanged += new System.EventHandler(this.useProxyServer_CheckedChanged);
			// 
			// proxyAddress
			// 
			this.proxyAddress.Location = new System.Drawing.Point(8, 64);
			this.proxyAddress.Name = "proxyAddress";
			this.proxyAddress.Size = new System.Drawing.Size(280, 20);
			this.proxyAddress.TabIndex = 1;
			this.proxyAddress.Text = "";
			// 
			// proxyPort
			// 
			this.proxyPort.Location = new System.Drawing.Point(296, 64);
			// Together with the KeyPress filter, typing is limited to at most 8 digit characters.
			this.proxyPort.MaxLength = 8;
			this.proxyPort.Name = "proxyPort";
			this.proxyPort.Size = new System.Drawing.Size(96, 20);
			this.proxyPort.TabIndex = 2;
			this.proxyPort.Text = "";
			this.proxyPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.proxyPort_KeyPress);
			// 
			// usernameLabel
			// 
			this.usernameLabel.AutoSize = true;
			this.usernameLabel.Location = new System.Drawing.Point(8, 96);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(56, 16);
			this.usernameLabel.TabIndex = 5;
			this.usernameLabel.Text = "Username";
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(208, 96);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(54, 16);
			this.passwordLabel.TabIndex = 5;
			this.passwordLabel.Text = "Password";
			// 
			// username
			// 
			this.username.Location = new System.Drawing.Point(8, 112);
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size(184, 20);
			this.username.TabIndex = 3;
			this.username.Text = "";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(208, 112);
			this.password.Name = "password";
			// The box shows asterisks, but its Text still holds the typed characters.
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size(184, 20);
			this.password.TabIndex = 4;
			this.password.Text = "";
			// 
			// saveSettings
			// 
			this.saveSettings.Location = new System.Drawing.Point(232, 144);
			this.saveSettings.Name = "saveSettings";
			this.saveSettings.TabIndex = 5;
			this.saveSettings.Text = "Save";
			this.saveSettings.Click += new System.EventHandler(this.saveSettings_Click);
			// 
			// ignoreSettings
			// 
			this.ignoreSettings.Location = new System.Drawing.Point(320, 144);
			this.ignoreSettings.Name = "ignoreSettings";
			this.ignoreSettings.TabIndex = 6;
			this.ignoreSettings.Text = "Cancel";
			this.ignoreSettings.Click += new System.EventHandler(this.ignoreSettings_Click);
			// 
			// ConnectionSettingsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 176);
			this.Controls.Add(this.saveSettings);
			this.Controls.Add(this.username);
			this.Controls.Add(this.password);
			this.Controls.Add(this.proxyPort);
			this.Controls.Add(this.proxyAddress);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.useProxyServer);
			this.Controls.Add(this.proxyPortLabel);
			this.Controls.Add(this.proxyAddressLabel);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.ignoreSettings);
			// A fixed dialog with no maximize or minimize box and no taskbar entry, centered on
			// the screen.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectionSettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings Form";
			this.Load += new System.EventHandler(this.ConnectionSettingsForm_Load);
			// The Closing handler runs whichever way the form is closed.
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SettingsForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		private void ConnectionSettingsForm_Load (object sender, System.EventArgs e)
		{
			// The form starts from UpdateCore's current static values, not from defaults.
			proxyAddress.Text = UpdateCore.ProxyAddress;
			proxyPort.Text = UpdateCore.ProxyPort;
			username.Text = UpdateCore.Username;
			password.Text = UpdateCore.Password;
			useProxyServer.Checked = UpdateCore.UseProxy;

			// This is needed even though the checkbox has a CheckedChanged handler. That event
			// fires only when Checked actually changes, so when UseProxy is false the checkbox
			// stays unchecked, no event fires, and without these lines the boxes would stay
			// enabled.
			proxyAddress.Enabled = useProxyServer.Checked;
			proxyPort.Enabled = useProxyServer.Checked;
			username.Enabled = useProxyServer.Checked;
			password.Enabled = useProxyServer.Checked;

			// Skinning runs after the values are loaded, so it works on the populated controls.
			ApplySkins();
		}

		private void ApplySkins ()
		{
			// The form is reskinned first, then each child with its whole subtree.
			Control ctrl = this;
			// Reskin takes a ref Control, so the form is first copied into a local of that type.
			SkinManager.Reskin (ref ctrl);

			for (int i = 0; i < this.Controls.Count; i++) {
				object control = this.Controls[i];
				// The child is held as object because ApplySkin takes a ref object parameter.
				ApplySkin (ref control);
			}
		}

		/// <summary>
		/// Reskins a control, then recurses into each of its children, depth first. For example, a
		/// panel holding two buttons gets three Reskin calls: the panel, then each button. The cast
		/// assumes the object is a Control, which holds for items taken from a Controls collection.
		/// </summary>
		private void ApplySkin (ref object obj)
		{
			Control ctrl = (Control)obj;
			SkinManager.Reskin (ref ctrl);

			for (int i = 0; i < ctrl.Controls.Count; i++) {
				object subControl = ctrl.Controls[i];
				ApplySkin (ref subControl);
			}
		}

		/// <summary>
		/// Applies the same enable rule as the load handler each time the checkbox is toggled.
		/// </summary>
		private void useProxyServer_CheckedChanged (object sender, System.EventArgs e)
		{
			proxyAddress.Enabled = useProxyServer.Checked;
			proxyPort.Enabled = useProxyServer.Checked;
			username.Enabled = useProxyServer.Checked;
			password.Enabled = useProxyServer.Checked;
		}

		private void saveSettings_Click (object sender, System.EventArgs e)
		{
			if (useProxyServer.Checked) {
				// if host and port aren't provided
				if (proxyAddress.Text.Length == 0 ||
					proxyPort.Text.Length == 0) {
					// The message and caption text are looked up by key, so the error follows the
					// current language data.
					string noProxySetMessageStr = LanguageDb.GetElement ("text.settings.noProxySet.message");
					string noProxySetCaptionStr = LanguageDb.GetElement ("text.settings.noProxySet.caption");
					
					MessageBox.Show (noProxySetMessageStr, noProxySetCaptionStr,
						 MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Returning here skips Close, so the dialog stays open with its values intact
					// for the user to fix. For example, address "host" with an empty port reaches
					// this point.
					return;
				} else {
					// Only address and port are required. Username and password are passed through
					// even when empty.
					UpdateCore.EnableProxy (proxyAddress.Text, proxyPort.Text, username.Text, password.Text);
				}
			} else {
				// When the box is unticked, the proxy is turned off whatever the text boxes
				// contain.
				UpdateCore.DisableProxy ();
			}

			// Close is reached only after UpdateCore has been updated, so the Closing handler
			// never affects what was saved.
			this.Close ();
		}

		private void ignoreSettings_Click (object sender, System.EventArgs e)
		{
			// Closes without calling UpdateCore, so nothing changed in the form is applied.
			this.Close ();
		}

		private void SettingsForm_Closing (object sender, System.ComponentModel.CancelEventArgs e)
		{
			// This runs on Save, Cancel and the window's close button alike. On the Save path the
			// real password has already been handed to EnableProxy before this overwrite happens.
			password.Text = "----------------------------";
		}

		private void proxyPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Digits and control characters such as Backspace pass through. Any other key is
			// marked handled, so the box drops it. For example, typing 8, 0, a leaves "80".
			if(!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
				e.Handled = true;
		}
	}
}
