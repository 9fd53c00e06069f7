/*
 * Lets the user edit SPI controller launch settings (executable path, port, device configuration
 * file and an auto-update flag) and raises SettingsChanged whenever any of them changes. The
 * properties read and write the text boxes and checkbox directly, except Port, which also keeps a
 * parsed integer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls.Primitives;

namespace MSDPDGen1p6Dashboard
{
	public partial class SPIAutomationSettings: UserControl
	{
		public SPIAutomationSettings()
		{
			this.InitializeComponent();

			// Both file dialogs are created once and reused; the click handlers fill in their file
			// name from the current text box value before showing them.
			_ofdSpiPath = new OpenFileDialog();
			_ofdSpiPath.Filter = "SPIController (*.exe)|*.exe";
			_ofdSpiPath.FileOk += new System.ComponentModel.CancelEventHandler(_ofdSpiPath_FileOk);

			_ofdDevCfgFile = new OpenFileDialog();
			_ofdDevCfgFile.Filter = "Configuration Files (*.cfg)|*.cfg";
			_ofdDevCfgFile.FileOk += new System.ComponentModel.CancelEventHandler(_ofdDevCfgFile_FileOk);
		}

		// Fields
		private Microsoft.Win32.OpenFileDialog _ofdSpiPath;
		private Microsoft.Win32.OpenFileDialog _ofdDevCfgFile;
		private int _port;

		// Properties
		public int Port
		{
			get
			{
				return this._port;
			}
			set
			{
				this._port = value;
				// Writing the text box fires txtPort_TextChanged, which parses the value again and
				// raises SettingsChanged.
				this.txtPort.Text = Convert.ToString(this._port);
			}
		}

		public string Path
		{
			get
			{
				return this.txtPath.Text;
			}
			set
			{
				this.txtPath.Text = value;
			}
		}

		public string DeviceConfigurationFile
		{
			get
			{
				return this.txtFile.Text;
			}
			set
			{
				this.txtFile.Text = value;
			}
		}

		public bool AutoUpdateUI
		{
			get
			{
				return this.chkAutoUpdateUI.IsChecked.Value;
			}
			set
			{
				this.chkAutoUpdateUI.IsChecked = value;
			}
		}

		public event EventHandler SettingsChanged;

		protected virtual void OnSettingsChanged(EventArgs e)
		{
			EventHandler handler = this.SettingsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void txtPort_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Text that is not a valid integer, such as an empty box or "12a", leaves the last
				// good port in place, and SettingsChanged is still raised.
				this._port = Convert.ToInt32(this.txtPort.Text);
			}
			catch (Exception)
			{
			}
			this.OnSettingsChanged(e);
		}

		private void txtPath_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.OnSettingsChanged(e);
		}

		private void btnPath_Click(object sender, RoutedEventArgs e)
		{
			if (this.txtPath.Text != "")
			{
				this._ofdSpiPath.FileName = this.txtPath.Text;
			}
			// The owning window is passed so the dialog is modal to it; the chosen path arrives
			// through _ofdSpiPath_FileOk.
			this._ofdSpiPath.ShowDialog(Window.GetWindow(this));
		}

		private void _ofdSpiPath_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string filename = this._ofdSpiPath.FileName;
			// The file name must be exactly SPIController.exe, case included; any other choice
			// clears the path, which also raises SettingsChanged.
			if (System.IO.Path.GetFileName(filename).Equals("SPIController.exe"))
			{
				this.txtPath.Text = filename;
			}
			else
			{
				this.txtPath.Text = "";
			}
		}

		private void txtFile_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.OnSettingsChanged(e);
		}

		private void btnFile_Click(object sender, RoutedEventArgs e)
		{
			if (this.txtFile.Text != "")
			{
				this._ofdDevCfgFile.FileName = this.txtFile.Text;
			}
			this._ofdDevCfgFile.ShowDialog(Window.GetWindow(this));
		}

		private void _ofdDevCfgFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string filename = this._ofdDevCfgFile.FileName;
			// The check is a substring test, so ".cfg" passes and so would ".cfgx"; a file with no
			// extension gives an empty string and clears the box.
			if (System.IO.Path.GetExtension(filename).Contains("cfg"))
			{
				this.txtFile.Text = filename;
			}
			else
			{
				this.txtFile.Text = "";
			}
		}

		private void chkAutoUpdateUI_CheckedChanged(object sender, RoutedEventArgs e)
		{
			this.OnSettingsChanged(e);
		}
	}
}
