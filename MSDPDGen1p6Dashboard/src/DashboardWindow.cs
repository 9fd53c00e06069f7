/*
 * Drives the board from one WPF window whose controls hold every setting; the properties below
 * read and write those controls directly, turning combo texts, indexes and slider positions into
 * numbers. Edits to the RF band center, the IF frequencies or the sideband and image choices
 * recompute the Tx and Rx PLL targets, while sliders and the mute box program their own registers
 * at once. Program first builds the clock tree (port expander, reference PLLs, Tx and Rx
 * synthesizers, lock read-back, then the AD9516) and then the DAC, ADC and gain stages, with every
 * write going through the shared _automation object. Each action runs inside _HandleAction, which
 * shows Busy while it works and turns any exception into an error status. Settings are saved and
 * loaded as XML that mirrors the controls, and the automation object itself is serialized on close
 * and restored at startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using RALDAREN.Scripting;
using DortaTor.Common;

using MSDPDGen1p6Dashboard.Commands;

using Microsoft.Win32;

namespace MSDPDGen1p6Dashboard
{
    public partial class DashboardWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Last valid selection of each clock combo box; the SelectionChanged handlers put it back
        /// whenever a combo's selection drops to -1.
        /// </summary>
        private int _AD9516_DACIndex = 1;
        private int _AD9516_ADCIndex = 1;
        private int _AD9516_NetworkIndex = 2;
        private int _AD9516_DPGIndex = 2;
        private int _AD9122_TxIFIndex = 1;

        /// <summary>
        /// ADC choices for cmbAdcName, each pairing a name with the SPIController configuration
        /// file loaded when it is chosen. Index 2 is the default both in _CreateAutomation and in
        /// _LoadProfile, so reordering this list changes which ADC a fresh install starts with.
        /// </summary>
        private List<MsDpdProfile> profileList =
          new List<MsDpdProfile>()
          {
          new MsDpdProfile("AD9230", "ADMSDPDGen1p6_AD9230spiengR03.cfg"),
          new MsDpdProfile("AD6641", "ADMSDPDGen1p6_AD6641spiengR03.cfg"),
          new MsDpdProfile("AD9434", "ADMSDPDGen1p6_AD9434spiengR03.cfg"),
          };
        #region Commands

        /// <summary>
        /// Routed commands for the menus and key gestures. Each has an Executed handler below; the
        /// recorder and launch commands also have CanExecute handlers that keep them disabled while
        /// _automation is null or in the wrong state.
        /// </summary>
        public static RoutedCommand Exit = new RoutedCommand();
        public static MenuCommand Open = new MenuCommand("_Open Settings...", "Open Settings...", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/openHS.png", "Open", typeof(Window), Key.O, ModifierKeys.Control);
        public static MenuCommand SaveAs = new MenuCommand("_Save Settings As...", "Save Settings As...", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/saveHS.png", "Save As", typeof(Window), Key.S, ModifierKeys.Control);
        public static MenuCommand SpiAutomation = new MenuCommand("SPIController _Automation...", "SPIController Automation...", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/PropertiesHS.png", "SpiAutomation", typeof(Window));
        public static MenuCommand SpiLaunch = new MenuCommand("_Launch SPIController...", "Launch SPIController...", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/SPI.ico", "SpiLaunch", typeof(Window));
        public static MenuCommand Record = new MenuCommand("_Record Macro", "Record Macro", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/RecordHS.png", "Record", typeof(Window), Key.R, ModifierKeys.Control | ModifierKeys.Shift);
        public static MenuCommand Stop = new MenuCommand("_Stop Recording", "Stop Recording ", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/StopHS.png", "Stop", typeof(Window), Key.S, ModifierKeys.Control | ModifierKeys.Shift);
        public static MenuCommand Reset = new MenuCommand("R_eset Macro", "Reset Macro", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/RestartHS.png", "Reset", typeof(Window));
        public static MenuCommand SaveMacroAs = new MenuCommand("Save Macro _As...", "Save Macro As...", "pack://application:,,,/MSDPDGen1p6Dashboard;component/Images/SaveMacroHS.png", "SaveMacroAs", typeof(Window));

        #endregion
        #region StatusCode enum

        /// <summary>
        /// The status drives both the status icon and a guard: _UpdateTxRxPLLFrequencies does
        /// nothing while the status is Busy.
        /// </summary>
        public enum StatusCode
        {
            Normal, Error, Warning, Busy
        }

        #endregion
        #region Members
        
        /// <summary>
        /// Created in the constructor and used by every register write, read and recorder call; it
        /// is serialized to _cfgFile and its process killed when the window closes.
        /// </summary>
        private SpiControllerAutomation _automation;
        /// <summary>
        /// Non-null only while the automation dialog is open, so the command activates the open
        /// dialog instead of creating a second one.
        /// </summary>
        private SPIAutomationDialog _automationDialog;
        private OpenFileDialog _ofdSettings;
        private SaveFileDialog _sfdSettings;
        private SaveFileDialog _sfdMacro;
        /// <summary>
        /// Per-user file that holds the serialized automation object between runs.
        /// </summary>
        private string _cfgFile;
        private string _modelsFile;

        /// <summary>
        /// True only while the RFBandCenter setter runs; it tells _UpdateTxRxPLLFrequencies to
        /// re-choose the Rx sideband from the band.
        /// </summary>
        private bool _rfBandCenterChanged;

        #region Status Members

        private StatusCode _statusCode;

        #endregion
        #region CLOCK RF Band Center Members

        /// <summary>
        /// Backing field for RFBandCenter; the constructor writes it directly so no frequency
        /// update runs before the window has loaded.
        /// </summary>
        private double _rfBandCenter;
        /// <summary>
        /// Step the synthesizers resolve to: the fractional modulus is 26 divided by this value, so
        /// the default 0.01 gives a modulus of 2600.
        /// </summary>
        private double _channelRaster;

        #endregion
        #region CLOCK ADF4002_2 Members

        private double _adf4002_2_LOReference;

        #endregion
        #region CLOCK ADF4150 Members

        /// <summary>
        /// Tx PLL target, first derived from band center and Tx IF, then snapped by _ProgramADF4150
        /// to a frequency the fractional divider can reach.
        /// </summary>
        private double _adf4150_TxPLLFrequency;

        #endregion
        #region Boards Members
        /// <summary>
        /// _selectedBoard must stay one of the _boardModelList entries: SelectedBoardModel looks it
        /// up there, and _ProgramADF4150 compares it with a fixed model string to pick a register
        /// word.
        /// </summary>
        private int _modelListIndexer;
        private List<string> _boardModelList;
        private string _selectedBoard;

        #endregion
        #endregion
        #region Status

        public StatusCode Status
        {
            // Swaps the status icon for the matching resource: Error and Warning have their own
            // images, Busy shows the information image, and Normal or any other value shows the
            // normal one.
            set
            {
                _statusCode = value;

                switch (_statusCode)
                {
                    case StatusCode.Error:
                        imgStatus.Source = FindResource("StatusErrorImage") as ImageSource;
                        break;
                    case StatusCode.Warning:
                        imgStatus.Source = FindResource("StatusWarningImage") as ImageSource;
                        break;
                    case StatusCode.Busy:
                        imgStatus.Source = FindResource("StatusInformationImage") as ImageSource;
                        break;
                    default:
                        imgStatus.Source = FindResource("StatusNormalImage") as ImageSource;
                        break;
                }

                imgStatus.InvalidateVisual();
            }
            get
            {
                return _statusCode;
            }
        }

        #endregion        
        #region Constructors

        /// <summary>
        /// Order matters here: _automation must exist before _LoadProfile, because a change of ADC
        /// selection reaches _LoadNewProfile, which calls into it. Any failure during startup is
        /// shown in a message box with message, source and stack trace, and the window still opens.
        /// </summary>
        public DashboardWindow()
        {
            try
            {
                InitializeComponent();

                // Get the current executing assembly.
                Assembly assembly = Assembly.GetExecutingAssembly();

                // Get the assembly version number.
                Version version = assembly.GetName().Version;

                // Get the path of the executing assembly.
                string exePath = Path.GetDirectoryName(assembly.Location);

                // Get folder where settings are saved.
                string settingsPath = Path.Combine(exePath, "Settings");

                // Get folder where macros are saved.
                string macroPath = Path.Combine(exePath, "Macros");

                // Get the application data path
                string appDataPath =
                  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                               @"DortaTor\MSDPD Gen1p6 Dashboard");

                _modelsFile = Path.Combine(exePath, "MsDpdModels.xml");

                // Update window title with version number
                Title = String.Format("{0} - Version {1}", Title, version);

                // Create direcory for app data files if it doesn't exist
                if(!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                // _cfgFile sits in the per-user folder created just above, so _SaveAutomation on
                // close finds its folder in place.
                _cfgFile = Path.Combine(appDataPath, "MSDPDDashboard.cfg");

                _automationDialog = null;
                _LoadAutomation(_cfgFile);

                //Populate board models combobox
                _boardModelList = new List<string>() { "MSDPDX RevE/ MSDPDA RevC", "MSDPDX RevF/ MSDPDA RevD"};

                // The second model is the default; _ProgramADF4150 chooses a register word by
                // comparing this text, so the list strings must match that comparison exactly.
                _selectedBoard = _boardModelList[1];
                _modelListIndexer = 1;

                _LoadProfile();
                // Create Load Settings dialog.
                _ofdSettings = new OpenFileDialog();
                // The dialogs only pick a path; their FileOk handlers do the load or save, so
                // cancelling a dialog changes nothing.
                _ofdSettings.InitialDirectory = settingsPath;
                _ofdSettings.Title = "Open Settings";
                _ofdSettings.Filter = "MSDPD Settings Files (*.msdpd)|*.msdpd";
                _ofdSettings.FileOk += new System.ComponentModel.CancelEventHandler(_ofdSettings_FileOk);

                // Create Save Settings dialog.
                _sfdSettings = new SaveFileDialog();
                _sfdSettings.InitialDirectory = settingsPath;
                _sfdSettings.Title = "Save Settings";
                _sfdSettings.Filter = _ofdSettings.Filter;
                _sfdSettings.FileOk += new System.ComponentModel.CancelEventHandler(_sfdSettings_FileOk);

                // Create Save Macro dialog.
                _sfdMacro = new SaveFileDialog();
                _sfdMacro.InitialDirectory = macroPath;
                _sfdMacro.Title = "Save Macro";
                _sfdMacro.Filter = "SPIController Macro Group Files (*.mgp)|*.mgp";
                _sfdMacro.FileOk += new System.ComponentModel.CancelEventHandler(_sfdMacro_FileOk);

                // Seeded through the checkbox and the backing fields rather than the RFBandCenter
                // and ChannelRaster setters, which would run a frequency update and raise
                // notifications before the window is loaded.
                _AD9230_UseLowerSideband = false;
                _rfBandCenter = 2140;
                _channelRaster = 0.01;
                // DataContext lets these panels bind to this window's properties; RFBandCenter,
                // ChannelRaster and ADF4150_TxPLLFrequency raise PropertyChanged when set.
                pnlRFBandCenter.DataContext = this;
                pnlADF4002_2.DataContext = this;
                pnlADF4150.DataContext = this;
                tbBoardModel.DataContext = this;
                // Even a Normal request shows a warning here if a control already carries a
                // validation error.
                _SetStatus(StatusCode.Normal, "Ready");
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Message:\n\n{0}\n\nSource:\n\n{1}\n\nStackTrace:\n\n{2}",
                    ex.Message, ex.Source, ex.StackTrace));
            }
        }

        #endregion
        #region AD9230 Properties

        /// <summary>
        /// Parsed from the text box with the current culture; empty or unparsable text reads as
        /// 0.0. Setting it rewrites the text, which fires txtAD9230_RxIFFrequency_TextChanged and
        /// so a frequency update unless the status is Busy.
        /// </summary>
        public double AD9230_RxIFFrequency
        {
            get
            {
                try
                {
                    return double.Parse(txtAD9230_RxIFFrequency.Text);
                }
                catch (Exception)
                {
                    return 0.0;
                }
            }
            set
            {
                txtAD9230_RxIFFrequency.Text = value.ToString();
            }
        }

        /// <summary>
        /// Checked means lower sideband: rxUsbSign becomes +1, so the Rx PLL is band center plus Rx
        /// IF; unchecked gives band center minus Rx IF.
        /// </summary>
        private bool _AD9230_UseLowerSideband
        {
            get
            {
                return chkAD9230_UseLowerSideband.IsChecked.Value;
            }
            set
            {
                chkAD9230_UseLowerSideband.IsChecked = value;
            }
        }

        /// <summary>
        /// Checked writes 0 to the ADC and unchecked writes 1; see _ProgramAD9230.
        /// </summary>
        private bool _AD9230_UseOffsetBinary
        {
            get
            {
                return chkAD9230_UseOffsetBinary.IsChecked.Value;
            }
            set
            {
                chkAD9230_UseOffsetBinary.IsChecked = value;
            }
        }

        #endregion
        #region AD9516 Properties

        public int AD9516_DACIndex
        {
            get
            {
                return _AD9516_DACIndex;
            }
            set
            {
                _AD9516_DACIndex = value;
            }
        }

        public int AD9516_ADCIndex
        {
            get
            {
                return _AD9516_ADCIndex;
            }
            set
            {
                _AD9516_ADCIndex = value;
            }
        }

        public int AD9516_NetworkIndex
        {
            get
            {
                return _AD9516_NetworkIndex;
            }
            set
            {
                _AD9516_NetworkIndex = value;
            }
        }

        public int AD9516_DPGIndex
        {
            get
            {
                return _AD9516_DPGIndex;
            }
            set
            {
                _AD9516_DPGIndex = value;
            }
        }

        #endregion      

        #region AD9122 Properties

        public int AD9122_TxIFIndex
        {
            get
            {
                return _AD9122_TxIFIndex;
            }
            set
            {
                _AD9122_TxIFIndex = value;
            }
        }

        /// <summary>
        /// Slider position truncated to int. The setter swallows any failure from the slider, so a
        /// bad value in a settings file leaves the slider where it was and loading goes on.
        /// </summary>
        public int AD5611_Gain
        {
            get
            {
                return (int)sldAD5611_Gain.Value;
            }
            set
            {
                try
                {
                    sldAD5611_Gain.Value = value;
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// The slider runs opposite to the gain: slider 15 reads as gain 5, and setting gain 5
        /// moves the slider to 15. The gain value goes straight into the port expander byte.
        /// </summary>
        public int AD8375_Gain
        {
            get
            {
                return 20 - (int)sldAD8375_Gain.Value;
            }
            set
            {
                try
                {
                    sldAD8375_Gain.Value = 20 - value;
                }
                catch (Exception)
                {

                }
            }
        }

        #endregion

        #region Board Model

        public List<string> BoardModelList
        {
            get
            {
                return _boardModelList;
            }
        }

        /// <summary>
        /// A null value is ignored, so a cleared selection keeps the previous model. The getter
        /// returns the list entry equal to the stored text, which only works while the stored text
        /// is one of the list entries.
        /// </summary>
        public string SelectedBoardModel
        {
            set
            {
                String boardSelectedItem = value;

                if(boardSelectedItem != null)
                {
                    _selectedBoard = boardSelectedItem;
                }
            }
            get
            {
               return _boardModelList[_boardModelList.IndexOf(_selectedBoard)];
            }
        }

        #endregion


        #region CLOCK ADF4002_1 Properties

        /// <summary>
        /// With the on-board reference (combo index 0) the value is fixed at 30.72; otherwise the
        /// combo text is parsed with the invariant culture. The setter does nothing while on-board
        /// is selected and otherwise selects the item whose text equals the value's current-culture
        /// string, leaving the selection as is when none matches.
        /// </summary>
        public double ADF4002_1_InputReference
        {
            get
            {
                if (ADF4002_1_UseOnBoardReference)
                {
                    return 30.72;
                }

                return Convert.ToDouble(cmbADF4002_1_InputReference.Text, CultureInfo.InvariantCulture);
            }
            set
            {
                if (!ADF4002_1_UseOnBoardReference)
                {
                    foreach (ComboBoxItem item in cmbADF4002_1_InputReference.Items)
                    {
                        if (((string)item.Content).Equals(value.ToString()))
                        {
                            cmbADF4002_1_InputReference.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index 0 is the on-board entry. The setter compares with whether the current text
        /// contains "board" and changes the selection, to index 0 or 1, only when the two differ,
        /// so an already matching external choice keeps its index.
        /// </summary>
        public bool ADF4002_1_UseOnBoardReference
        {
            get
            {
                return cmbADF4002_1_InputReference.SelectedIndex == 0;
            }
            set
            {
                bool boardIsSpecified = cmbADF4002_1_InputReference.Text.Contains("board");

                if (value != boardIsSpecified)
                {
                    if (value)
                    {
                        cmbADF4002_1_InputReference.SelectedIndex = 0;
                    }
                    else
                    {
                        cmbADF4002_1_InputReference.SelectedIndex = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Lock indicators; _QueryPLLsLocked fills the four PLL boxes from one port read-back after
        /// programming.
        /// </summary>
        private bool _ADF4002_1_Locked
        {
            get
            {
                return chkADF4002_1_Locked.IsChecked.Value;
            }
            set
            {
                chkADF4002_1_Locked.IsChecked = value;
            }
        }

        /// <summary>
        /// Parses the clock reference from the combo text. The setter selects index 0 for a value
        /// whose text contains 122.88, index 1 for 61.44, and otherwise leaves the selection alone.
        /// </summary>
        private double _ADF4002_1_ClockReference
        {
            get
            {
                return Convert.ToDouble(cmbADF4002_1_ClockReference.Text, CultureInfo.InvariantCulture);
            }
            set
            {
                string clockRef = Convert.ToString(value, CultureInfo.InvariantCulture);

                if (clockRef.Contains("122.88"))
                {
                    cmbADF4002_1_ClockReference.SelectedIndex = 0;
                }
                else if (clockRef.Contains("61.44"))
                {
                    cmbADF4002_1_ClockReference.SelectedIndex = 1;
                }
            }
        }

        #endregion      
        #region CLOCK ADF4002_2 Properties

        /// <summary>
        /// The getter feeds the reference doubler bit of both synthesizers and the R divider choice
        /// in _ProgramADF4002_2. The setter tests for "13" before "26", selecting index 0 or 1 and
        /// otherwise leaving the selection.
        /// </summary>
        public double ADF4002_2_LOReference
        {
            get
            {
                return Convert.ToDouble(cmbADF4002_2_LOReference.Text, CultureInfo.InvariantCulture);
            }

            set
            {
                string loRef = Convert.ToString(value, CultureInfo.InvariantCulture);

                if (loRef.Contains("13"))
                {
                    cmbADF4002_2_LOReference.SelectedIndex = 0;
                }
                else if (loRef.Contains("26"))
                {
                    cmbADF4002_2_LOReference.SelectedIndex = 1;
                }
            }
        }

        private bool _ADF4002_2_Locked
        {
            get
            {
                return chkADF4002_2_Locked.IsChecked.Value;
            }
            set
            {
                chkADF4002_2_Locked.IsChecked = value;
            }

        }

        #endregion
        #region CLOCK ADF4150 Properties

        private bool _ADF4150_Locked
        {
            get
            {
                return chkADF4150_Locked.IsChecked.Value;
            }
            set
            {
                chkADF4150_Locked.IsChecked = value;
            }
        }

        #endregion
        #region CLOCK ADF4350 Properties

        private bool _ADF4350_Locked
        {
            get
            {
                return chkADF4350_Locked.IsChecked.Value;
            }
            set
            {
                chkADF4350_Locked.IsChecked = value;
            }
        }

        #endregion      
        #region CLOCK AD9516 Properties

        /// <summary>
        /// AD9516 lock indicator, set by _QueryAD9516Locked right after the AD9516 writes.
        /// </summary>
        private bool _AD9516_Locked
        {
            get
            {
                return chkAD9516_Locked.IsChecked.Value;
            }
            set
            {
                chkAD9516_Locked.IsChecked = value;
            }
        }

        /// <summary>
        /// Clock plan inputs parsed from combo text with the invariant culture; an unparsable entry
        /// throws, which _HandleAction reports as an error status.
        /// </summary>
        private double _AD9516_VCOFrequency
        {
            get
            {
                return Convert.ToDouble(cmbAD9516_VCOFrequency.Text, CultureInfo.InvariantCulture);
            }
        }

        private double _AD9516_DACSampleRate
        {
            get
            {
                return Convert.ToDouble(cmbAD9516_DACSampleRate.Text, CultureInfo.InvariantCulture);
            }
        }

        private double _AD9516_ADCSampleRate
        {
            get
            {
                return Convert.ToDouble(cmbAD9516_ADCSampleRate.Text, CultureInfo.InvariantCulture);
            }
        }

        private double _AD9516_NetworkClockOut
        {
            get
            {
                return Convert.ToDouble(cmbAD9516_NetworkClockOut.Text, CultureInfo.InvariantCulture);
            }
        }

        private double _AD9516_DPGClockOut
        {
            get
            {
                return Convert.ToDouble(cmbAD9516_DPGClockOut.Text, CultureInfo.InvariantCulture);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// When checked, the Rx PLL target copies the Tx PLL target and _ProgramADF4350 writes
        /// nothing.
        /// </summary>
        public bool TxEqualsRx
        {
            get
            {
                return chkTxEqualsRx.IsChecked.Value;
            }
            set
            {
                chkTxEqualsRx.IsChecked = value;
            }
        }

        public double ChannelRaster
        {
            get
            {
                return _channelRaster;
            }
            // Recomputes the Tx and Rx targets on a raster change; the new modulus only reaches
            // the synthesizers on the next Program.
            set
            {
                _channelRaster = value;
                _UpdateTxRxPLLFrequencies();
                OnNotifyPropertyChanged(new PropertyChangedEventArgs("ChannelRaster"));
            }
        }

        public double RFBandCenter
        {
            get
            {
                return _rfBandCenter;
            }
            // The flag is raised only around this update, so the Rx sideband is re-chosen from the
            // band on a band change but survives other edits. Example: setting 2600 falls inside
            // 2300–2700 and checks the lower-sideband box.
            set
            {
                _rfBandCenter = value;
                _rfBandCenterChanged = true;
                _UpdateTxRxPLLFrequencies();
                _rfBandCenterChanged = false;
                OnNotifyPropertyChanged(new PropertyChangedEventArgs("RFBandCenter"));
            }
        }

        /// <summary>
        /// Reads and writes the band-center text box, not the _rfBandCenter field; settings files
        /// save and load the band center through this property. Unparsable text reads as 0.0.
        /// </summary>
        private double _RFBandCenter
        {
            get
            {
                try
                {
                    return double.Parse(txtRFBandCenter.Text);
                }
                catch (Exception)
                {
                    return 0.0;
                }
            }
            set
            {
                txtRFBandCenter.Text = value.ToString();
            }
        }

        public double ADF4150_TxPLLFrequency
        {
            get
            {
                return _adf4150_TxPLLFrequency;
            }
            // Notifies listeners both when the target is computed and when _ProgramADF4150 snaps
            // it.
            set
            {
                _adf4150_TxPLLFrequency = value;
                OnNotifyPropertyChanged(new PropertyChangedEventArgs("ADF4150_TxPLLFrequency"));
            }
        }

        #endregion
        #region ADF4350 Properties

        /// <summary>
        /// The Rx target is kept only as the label's text, so it round-trips through ToString and a
        /// current-culture parse; unparsable content reads as 0.0.
        /// </summary>
        private double _ADF4350_RxPLLFrequency
        {
            get
            {
                try
                {
                    return double.Parse(lblADF4350_PLLFrequency.Content.ToString());
                }
                catch (Exception)
                {
                    return 0.0;
                }
            }
            set
            {
                lblADF4350_PLLFrequency.Content = value.ToString();
            }
        }

        #endregion      

        #region AD9122 Properties

        public double AD9122_TxIFFrequency
        {
            // Parses the content of the selected ComboBoxItem with the invariant culture; no
            // selection or non-numeric content gives 0.0, which _ProgramAD9122 handles as zero IF.
            get
            {
                try
                {
                    return Convert.ToDouble(((ComboBoxItem)cmbAD9122_TxIFFrequency.SelectedItem).Content, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return 0.0;
                }
            }
            set
            {
                cmbAD9122_TxIFFrequency.SelectedItem = value.ToString();
            }
        }
        private bool _AD9122_UseLowSideInjection
        {
            get
            {
                return chkAD9122_UseLowSideInjection.IsChecked.Value;
            }
            set
            {
                chkAD9122_UseLowSideInjection.IsChecked = value;
            }
        }

        /// <summary>
        /// Lower image makes txUsbSign +1, so the Tx PLL is band center plus Tx IF, and mirrors the
        /// NCO step in _ProgramAD9122.
        /// </summary>
        private bool _AD9122_UseLowerImage
        {
            get
            {
                return chkAD9122_UseLowerImage.IsChecked.Value;
            }
            set
            {
                chkAD9122_UseLowerImage.IsChecked = value;
            }
        }

        private bool _AD9122_UseOffsetBinary
        {
            get
            {
                return chkAD9122_UseOffsetBinary.IsChecked.Value;
            }
            set
            {
                chkAD9122_UseOffsetBinary.IsChecked = value;
            }
        }

        public bool AD9122_MuteRF
        {
            get
            {
                return chkAD9122_MuteRF.IsChecked.Value;
            }
            set
            {
                chkAD9122_MuteRF.IsChecked = value;
            }
        }

        public bool AD9122_BypassInvSinc
        {
            get
            {
                return chkAD9122_BypInvSinc.IsChecked.Value;
            }
            set
            {
                chkAD9122_BypInvSinc.IsChecked = value;
            }
        }

        /// <summary>
        /// Slider-backed AD9122 values; each slider change also writes its own register pair
        /// through the ValueChanged handlers below once the window has loaded.
        /// </summary>
        public int AD9122_Gain
        {
            get
            {
                return (int)sldAD9122_Gain.Value;
            }
            set
            {
                try
                {
                    sldAD9122_Gain.Value = value;
                }
                catch(Exception)
                {

                }
            }
        }

        public int AD9122_Phase
        {
            get
            {
                return (int)sldAD9122_Phase.Value;
            }
            set
            {
                try
                {
                    sldAD9122_Phase.Value = value;
                }
                catch (Exception)
                {

                }
            }
        }
        public int AD9122_PhaseQ
        {
            get
            {
                return (int)sldAD9122_PhaseQ.Value;
            }
            set
            {
                try
                {
                    sldAD9122_PhaseQ.Value = value;
                }
                catch (Exception)
                {

                }
            }
        }

        public int AD9122_OffsetI
        {
            get
            {
                return (int)sldAD9122_OffsetI.Value;
            }
            set
            {
                try
                {
                    sldAD9122_OffsetI.Value = value;
                }
                catch (Exception)
                {

                }
            }
        }

        public int AD9122_OffsetQ
        {
            get
            {
                return (int)sldAD9122_OffsetQ.Value;
            }
            set
            {
                try
                {
                    sldAD9122_OffsetQ.Value = value;
                }
                catch (Exception)
                {

                }
            }
        }

        #endregion
        #region Program Methods
        #region MCP23017 Methods

        /// <summary>
        /// Writes register 0x0A first, then the port A byte and the port B setup; _QueryPLLsLocked
        /// later reads lock bits back through register 0x19.
        /// </summary>
        private void _ProgramMCP23017()
        {
            _automation.Write(0x0A, new BitVector(8, 0x80));
            _ProgramMCP23017_PortA();
            _ProgramMCP23017_PortB();
        }

        /// <summary>
        /// Port A byte: bit 7 set for the on-board reference, the AD8375 gain in the low bits, and
        /// 0x20 always set. Example: on-board reference with gain 5 gives 0x80 | 0x05 | 0x20 =
        /// 0xA5. Register 0 is cleared first and the same byte goes to registers 9 and 10.
        /// _ProgramAD8375 calls this alone for gain changes.
        /// </summary>
        private void _ProgramMCP23017_PortA()
        {
            //GPIO PortA
            int clockReference = ADF4002_1_UseOnBoardReference == true ? 1 : 0;
            clockReference = clockReference << 7;
            int AD8375_GPIO_Config = 0x20;
            int ad8375Gain = AD8375_Gain;

            _automation.Write(0, new BitVector(8, 0x00));

            _automation.Write(9, new BitVector(8, clockReference | ad8375Gain | AD8375_GPIO_Config));

            _automation.Write(10, new BitVector(8, clockReference | ad8375Gain | AD8375_GPIO_Config));
        }

        private void _ProgramMCP23017_PortB()
        {
            // IO direction for PortB
            _automation.Write(0x10, new BitVector(8, 0x0F));

            // PortB pin values
            _automation.Write(0x19, new BitVector(8, 0xF0));

            // Clock selection
            _automation.Write(0x1A, new BitVector(8, 0xF0));
        }

        #endregion
        #region ADF4002_1 Methods

        /// <summary>
        /// Chooses N and R from the input reference through exact double comparison, which matches
        /// because the value is either the 30.72 constant or parsed from the combo's own texts. A
        /// reference not in the table leaves both counters at 1.
        /// </summary>
        private void _ProgramADF4002_1()
        {
            // Initialize clock dividers.
            int Rcounter = 1;
            int Ncounter = 1;

            // Calculate input reference divider value.
            if (ADF4002_1_InputReference == 10)
            {
                Ncounter = 125;
                Rcounter = 1536;
            }
            else if (ADF4002_1_InputReference == 30.72)
            {
                Ncounter = 1;
                Rcounter = 4;
            }
            else if (ADF4002_1_InputReference == 38.4)
            {
                Ncounter = 5;
                Rcounter = 16;
            }
            else if (ADF4002_1_InputReference == 61.44)
            {
                Ncounter = 1;
                Rcounter = 2;
            }
            else if (ADF4002_1_InputReference == 76.8)
            {
                Ncounter = 5;
                Rcounter = 8;
            }
            else if (ADF4002_1_InputReference == 122.88)
            {
                Ncounter = 2;
                Rcounter = 2;
            }
            else if (ADF4002_1_InputReference == 153.6)
            {
                Ncounter = 5;
                Rcounter = 4;
            }
            else if (ADF4002_1_InputReference == 245.76)
            {
                Ncounter = 4;
                Rcounter = 2;
            }
            else if (ADF4002_1_InputReference == 307.2)
            {
                Ncounter = 5;
                Rcounter = 2;
            }

            // Calculate clock reference divider and shift by 8 bits.
            if (cmbADF4002_1_ClockReference.Text == "61.44")
            {
                Rcounter = Rcounter / 2; // halve the R divider to get same PLL output, but clocked at 61.44M
            }


            // R moves up 8 bits and N up 2 bits into their register words. Example: 30.72 input
            // with a 61.44 clock halves R from 4 to 2, written as 512; N 1 is written as 4. The
            // halving is integer division.
            Rcounter = Rcounter * 256;
            Ncounter = Ncounter * 4;

            // Load ADF4002_1 registers.
            _automation.Write(770, new BitVector(24, 148));
            // Register 770 has already been written once with a different word; it is written
            // again only after both counters are loaded.
            _automation.Write(768, new BitVector(24, Ncounter));
            _automation.Write(769, new BitVector(24, Rcounter));
            _automation.Write(770, new BitVector(24, 2064528));
        }

        #endregion
        #region ADF4002_2 Methods

        private void _ProgramADF4002_2()
        {
            // Initialize clock dividers.
            int Rcounter = 1;
        // N is fixed at 325 and R depends on both the clock reference and the LO reference: 3072
        // or 1536 at 122.88, and half those at 61.44, the larger one for an LO reference of 13. If
        // neither clock text matches, R stays 1. Example: 1536 is written as 6144 after the 2-bit
        // shift and N as 83200 after the 8-bit shift.
        int Ncounter = 325;

        // Calculate divider value.
        if (cmbADF4002_1_ClockReference.SelectedItem.ToString().Contains("122.88"))
        {
            if (ADF4002_2_LOReference == 13)
            {
                Rcounter = 3072;
            }
            else
            {
                Rcounter = 1536;
            }

        }
        else if (cmbADF4002_1_ClockReference.SelectedItem.ToString().Contains("61.44"))
        {
            if (ADF4002_2_LOReference == 13)
            {
                Rcounter = 1536;
            }
            else
            {
                Rcounter = 768;
            }
        }

        // Shift by 2 bits.
        Rcounter = Rcounter * 4;

        // Shift by 8 bits.
        Ncounter = Ncounter * 256;

        // Load ADF4002_2 registers.
        _automation.Write(1026, new BitVector(24, 2064532));
        _automation.Write(1024, new BitVector(24, Rcounter));
        _automation.Write(1025, new BitVector(24, Ncounter));
        _automation.Write(1026, new BitVector(24, 2064528));
        }

        #endregion
        #region ADF4150 Methods

        /// <summary>
        /// Splits the Tx target into integer N plus Fnumlo/Fmodlo over a 26 MHz PFD. The prescaler
        /// is 4 below 1100, 2 from 1100 to below 2200, and 1 above; bandSelUp is set whenever
        /// prescaler times the target exceeds 3000.
        /// </summary>
        private void _ProgramADF4150()
        {
            int Ncounter = 0;
            int Fdenomlo = 0;
            int Fnumlo = 0;
            int Fmodlo = 0;
            int prescaler = 1;
            int bandSelUp = 0;

            // Reference doubler is used with the 13 MHz LO reference
            int refDoubler = ADF4002_2_LOReference == 13 ? 1 : 0;

            double fPFDMhz = 26;

            // Figure out divide ratio and set prescaler to 2 for output freqs above 1.1 GHz 
            if (ADF4150_TxPLLFrequency < 1100.0)
            {
                prescaler = 4;
            }
            else if (ADF4150_TxPLLFrequency >= 1100.0 && ADF4150_TxPLLFrequency < 2200)
            {
                prescaler = 2;
            }

            if (prescaler * ADF4150_TxPLLFrequency > 3000)
            {
                bandSelUp = 1;
            }

            // Example: target 2040.003 with raster 0.01 gives prescaler 2 and bandSelUp 1, ratio
            // 4080.006 / 26 = 156.92331, Fmodlo 2600, N 156, and a fraction of 2400.6, rounded to
            // Fnumlo 2401.
            double exactRatio = (prescaler * ADF4150_TxPLLFrequency / fPFDMhz);
            Fmodlo = (int)(fPFDMhz / ChannelRaster);
            Ncounter = (int)exactRatio;
            double fractionalPortion = (exactRatio - Ncounter) * Fmodlo;
            Fnumlo = (int)Math.Round(fractionalPortion, MidpointRounding.AwayFromZero);

            // Recalculate the frequencies from the rounded fractional value
            if (fractionalPortion != Fnumlo)
            {
                // When rounding moved the fraction, the target becomes 26 × (N + Fnumlo/Fmodlo) /
                // prescaler, and the band center is derived back from it: the example gives
                // 2040.005 and, with upper image and Tx IF 100, band center 2140.005. Status is
                // Busy here, so the update triggered by the RFBandCenter setter returns without
                // overwriting the snapped target.
                int usbSign = _AD9122_UseLowerImage ? 1 : -1;
                ADF4150_TxPLLFrequency = Math.Round(fPFDMhz * (Ncounter + ((double)Fnumlo / Fmodlo)) / prescaler, 6, MidpointRounding.AwayFromZero);
                RFBandCenter = Math.Round(ADF4150_TxPLLFrequency - usbSign * AD9122_TxIFFrequency, 6, MidpointRounding.AwayFromZero);
                if (TxEqualsRx == true)
                {
                    _ADF4350_RxPLLFrequency = ADF4150_TxPLLFrequency;
                }
            }

            // find pow 2 match (expected (unique) values after conversion are  0.0  1.0  2.0)
            prescaler = (int)Math.Log(prescaler, 2.0);

            // The multiplications are left shifts into register fields: N by 15, Fnumlo and Fmodlo
            // by 3, the doubler by 25, the prescaler by 20 and band select by 27; 16384 sets bit
            // 14. Fdenomlo stays 0 in this method.
            Ncounter = Ncounter * 32768;
            Fnumlo = Fnumlo * 8;
            Fdenomlo = Fdenomlo * 32768;
            Fmodlo = Fmodlo * 8;

            int loopType = 1 * 16384;
            refDoubler = refDoubler * 33554432;
            prescaler = prescaler * 1048576;
            bandSelUp = bandSelUp * 134217728;

            //load adf4150 register set
            _automation.Write(517, new BitVector(32, 5767173));
            // Words are written from 517 down to 512, so the word carrying N and the fraction goes
            // last; only the word at 516 depends on the board model.
            if (SelectedBoardModel.Equals("MSDPDX RevF/ MSDPDA RevD"))
            {
                _automation.Write(516, new BitVector(32, 9244896 | prescaler));
            }
            else
            {
                _automation.Write(516, new BitVector(32, 9245152 | prescaler));
            }
            _automation.Write(515, new BitVector(32, 0));
            _automation.Write(514, new BitVector(32, 2013269568 | refDoubler | loopType));
            _automation.Write(513, new BitVector(32, bandSelUp | Fdenomlo | Fmodlo));
            _automation.Write(512, new BitVector(32, Ncounter | Fnumlo));
        }

        #endregion
        #region ADF4350 Methods

        private void _ProgramADF4350()
        {
            // Does the same fractional split as _ProgramADF4150 for the Rx target, with prescaler
            // 2 below 2200 and 1 otherwise and no band-select bit. Nothing is written when
            // TxEqualsRx is set, since the Rx target then equals the Tx target.
            if (TxEqualsRx == false)
            {
                int Ncounter = 0;
                int Fdenomlo = 1;
                int Fnumlo = 0;
                int Fmodlo = 0;
                int prescaler = 1;

                // Reference doubler is used with the 13 MHz LO reference
                int refDoubler = ADF4002_2_LOReference == 13 ? 1 : 0;

                double fPFDMhz = 26;

                // Figure out divide ratio and set prescaler to 2 for output freqs below 2.2 GHz
                if (_ADF4350_RxPLLFrequency < 2200.0)
                {
                    prescaler = 2;
                }

                double exactRatio = (prescaler * _ADF4350_RxPLLFrequency / fPFDMhz);
                Fmodlo = (int)(fPFDMhz / ChannelRaster);
                Ncounter = (int)exactRatio;
                double fractionalPortion = (exactRatio - Ncounter) * Fmodlo;
                Fnumlo = (int)Math.Round(fractionalPortion, MidpointRounding.AwayFromZero);

                // Recalculate the frequencies from the rounded fractional value
                if (fractionalPortion != Fnumlo)
                {
                    // A snapped Rx target also rewrites the Rx IF as sign × (Rx PLL − band
                    // center); that text change fires an update, which returns at once while the
                    // status is Busy.
                    int usbSign = _AD9230_UseLowerSideband ? 1 : -1;
                    _ADF4350_RxPLLFrequency = Math.Round(fPFDMhz * (Ncounter + ((double)Fnumlo / Fmodlo)) / prescaler, 6, MidpointRounding.AwayFromZero);
                    AD9230_RxIFFrequency = Math.Round(usbSign * (_ADF4350_RxPLLFrequency - RFBandCenter), 6, MidpointRounding.AwayFromZero);
                }

                // find pow 2 match (expected (unique) values after conversion are 0.0 1.0 2.0)
                prescaler = (int)Math.Log(prescaler, 2.0);

                // Ncounter value and shifts
                Ncounter = Ncounter * 32768;
                // Fdenomlo starts at 1 here, so after its shift it sets bit 15 of the word written
                // to 257.
                Fnumlo = Fnumlo * 8;
                Fdenomlo = Fdenomlo * 32768;
                Fmodlo = Fmodlo * 8;

                int loopType = 1 * 16384;
                refDoubler = refDoubler * 33554432;
                prescaler = prescaler * 1048576;

                //load adf4350 register set
                _automation.Write(261, new BitVector(32, 4194304));
                // Words are written from 261 down to 256, ending with the word that carries N and
                // the fraction.
                _automation.Write(260, new BitVector(32, 9433136 | prescaler));
                _automation.Write(259, new BitVector(32, 0));
                _automation.Write(258, new BitVector(32, 402658880 | refDoubler | loopType));
                _automation.Write(257, new BitVector(32, 134217728 | Fdenomlo | Fmodlo));
                _automation.Write(256, new BitVector(32, Ncounter | Fnumlo));
            }
        }

        #endregion
        #region AD9516 Methods

        /// <summary>
        /// Splits a divide ratio into two parts with M taking the larger half, then stores each
        /// minus one; a ratio of 1 sets bypass and zeroes both. Example: ratio 5 gives M 3 and N 2,
        /// stored as 2 and 1; ratio 4 gives 1 and 1.
        /// </summary>
        private void _CalculateMNBypassValues(out int bypass, out int M, out int N, int ratio)
        {
            bypass = ratio == 1 ? 1 : 0;

            if (bypass == 1)
            {
                M = 0;
                N = 0;
            }
            else
            {
                M = (int)Math.Ceiling(ratio / 2.0);
                N = ratio - M;
                M = M - 1;
                N = N - 1;
            }
        }

        private void _ProgramAD9516()
        {
            int clockInput;
            // Clock input selection is 2 for a 122.88 clock reference and 1 for any other value.
            // The network and DPG dividers are fixed at 3 and 5 whatever the combo boxes show.
            if (_ADF4002_1_ClockReference == 122.88)
            {
                clockInput = 2;
            }
            else
            {
                clockInput = 1;
            }
            int needsSync = 0;

            int networkClockOutDivider = 3;
            int dpgClockOutDivider = 5;
            
            // Each divide ratio is half the VCO frequency over the requested rate, truncated.
            // Example: VCO 2000 with an ADC rate of 250 gives a ratio of 4.
            double vcoFreq = _AD9516_VCOFrequency / 2;

            int adcM = 0;
            int adcN = 0;
            int adcBypass = 0;
            int adcDiv = (int)(vcoFreq / _AD9516_ADCSampleRate);
            _CalculateMNBypassValues(out adcBypass, out adcM, out adcN, adcDiv);
            int dacBypass = 0;
            int dacM = 0;
            int dacN = 0;
            int dacDiv = (int)(vcoFreq / _AD9516_DACSampleRate);
            _CalculateMNBypassValues(out dacBypass, out dacM, out dacN, dacDiv);
            int dpgBypass = 0;
            int dpgM = 0;
            int dpgN = 0;
            int dpgDiv = (int)(vcoFreq / _AD9516_DPGClockOut);
            _CalculateMNBypassValues(out dpgBypass, out dpgM, out dpgN, dpgDiv);

            // Clock input and network divider are split into low and high bytes for their register
            // pairs; both values fit in one byte, so the high bytes are 0.
            int clkInHi = clockInput / 256;
            int clkInLo = clockInput % 256;

            int netClkDivHi = networkClockOutDivider / 256;
            int netClkDivLo = networkClockOutDivider % 256;

            // M moves to the upper nibble (×16) and N stays in the low nibble of the same byte;
            // the ADC and DAC bypass flags go to bit 7 (×128), while the DPG bypass goes to ×16
            // and is combined with 0x20.
            adcM *= 16;
            adcBypass *= 128;

            dacM *= 16;
            dacBypass *= 128;

            dpgM *= 16;
            dpgBypass *= 16;

            // Interrupt configuration
            _automation.Write(0x500, new BitVector(8, 0x99));
            _automation.Write(0x502, new BitVector(8, 0x12));
            _automation.Write(0x503, new BitVector(8, 0x81));
            _automation.Write(0x504, new BitVector(8, 0x01));

            // PLL1 settings
            _automation.Write(0x510, new BitVector(8, 0x7C));
            _automation.Write(0x511, new BitVector(8, clkInLo));
            _automation.Write(0x512, new BitVector(8, clkInHi));
            _automation.Write(0x513, new BitVector(8, needsSync));
            _automation.Write(0x514, new BitVector(8, netClkDivLo));
            _automation.Write(0x515, new BitVector(8, netClkDivHi));
            _automation.Write(0x516, new BitVector(8, dpgClockOutDivider));
            _automation.Write(0x517, new BitVector(8, 0xB4));

            //Update
            _automation.Write(0x732, new BitVector(8, 0x01));
            _automation.Write(0x518, new BitVector(8, 0x07));
            _automation.Write(0x732, new BitVector(8, 0x01));

            _automation.Write(0x51C, new BitVector(8, 0x03));
            _automation.Write(0x51F, new BitVector(8, 0x4F));

            _automation.Write(0x5A0, new BitVector(8, 0x01));
            _automation.Write(0x5A3, new BitVector(8, 0x01));
            _automation.Write(0x5A6, new BitVector(8, 0x01));
            _automation.Write(0x5A9, new BitVector(8, 0x01));

            _automation.Write(0x5F0, new BitVector(8, 0x0A));
            _automation.Write(0x5F2, new BitVector(8, 0x0C));
            _automation.Write(0x5F4, new BitVector(8, 0x0C));

            _automation.Write(0x640, new BitVector(8, 0x00));
            _automation.Write(0x641, new BitVector(8, 0x00));
            _automation.Write(0x642, new BitVector(8, 0x01));
            _automation.Write(0x643, new BitVector(8, 0x00));
            _automation.Write(0x51F, new BitVector(8, 0x4F));

            // Output dividers
            _automation.Write(0x690, new BitVector(8, 0x33));
            _automation.Write(0x691, new BitVector(8, 0x00));
            _automation.Write(0x693, new BitVector(8, adcM | adcN));  // ADC
            _automation.Write(0x694, new BitVector(8, adcBypass));
            _automation.Write(0x695, new BitVector(8, 0x00));
            _automation.Write(0x696, new BitVector(8, dacM | dacN));  // DAC
            _automation.Write(0x697, new BitVector(8, dacBypass));
            _automation.Write(0x698, new BitVector(8, 0x00));
            _automation.Write(0x699, new BitVector(8, dpgM | dpgN));  // DPG
            _automation.Write(0x69B, new BitVector(8, 0x00));
            _automation.Write(0x69C, new BitVector(8, dpgBypass | 0x20));
            _automation.Write(0x6E0, new BitVector(8, 0x00));
            _automation.Write(0x6E1, new BitVector(8, 0x02));

            //Update
            _automation.Write(0x518, new BitVector(8, 0x06));
            _automation.Write(0x732, new BitVector(8, 0x01));
            _automation.Write(0x518, new BitVector(8, 0x07));
            _automation.Write(0x732, new BitVector(8, 0x01));
       }

        private void _QueryAD9516Locked()
        {
            //Read PLL1 lock detect
            BitVector lockDetect = _automation.Read(0x51F, 8);
            // Bit 0 of register 0x51F, read once right after the AD9516 writes, sets the lock
            // indicator.
            _AD9516_Locked = (bool)lockDetect[0];
        }
        #endregion
        #region AD5611 Methods

        private void _ProgramAD5611()
        {
            // Gain sits 4 bits up in a 16-bit word: a gain of 100 is written as 1600.
            int gain = AD5611_Gain;
            gain = gain << 4;
            _automation.Write(0xB00, new BitVector(16, gain));
        }

        #endregion
        #region AD8375 Methods

        private void _ProgramAD8375()
        {
            // The AD8375 gain is set through the port expander, so this rewrites the whole port A
            // byte, reference selection bit included.
            _ProgramMCP23017_PortA();
        }

        #endregion
        #region AD9122 Methods

        private void _ProgramAD9122()
        {
            // The NCO step is a quarter of the DAC clock, and the IF counted in half steps picks
            // iq, rounding up when the fraction exceeds 0.5. Example: DAC 1000, IF 100: step 250,
            // 0.4 × 2 = 0.8 rounds to iq 1, whose frequency is 125; the difference of 25 gives a
            // tuning word of 25 / 500 × 2^32 = 214748364.
            int offsetBinary = _AD9122_UseOffsetBinary ? 1 : 0;
            bool imageSign = _AD9122_UseLowerImage; // Use lower side of image
            bool muteRF = AD9122_MuteRF;
            bool bypassInvSinc = AD9122_BypassInvSinc;
            double nominalDACClock = _AD9516_DACSampleRate;
            double nco_step = (nominalDACClock / 4);
            double nco_frequency = AD9122_TxIFFrequency; // IF frequency (MHz)
            double nco_mult = (nco_frequency / nco_step);
            double nco_mult_2 = nco_mult * 2;
            bool compensateFraction = ((nco_mult_2 - (int)(nco_mult_2)) > 0.5);
            int iq = (int)(nco_mult_2) + ((compensateFraction) ? 1 : 0);

            // Lower image mirrors the IQ step
            if (imageSign == true)
            {
                // Lower image mirrors iq within 0–7 as (8 − iq) & 7, since subtraction binds
                // tighter than &: 1 becomes 7 and 0 stays 0. The NCO frequency is mirrored below
                // in the same way, except at 0.
                iq = 8 - iq & 7;
            }

            int q = iq % 4;

            int d = ((iq % 2) != 0) ? 0 : 1;
            double nco_frequency2 = nco_step * iq / 2;
            if (imageSign == true && nco_frequency2 != 0)
            {
                nco_frequency2 = (4 * nco_step) - nco_frequency2;
            }

            double nco_freq_diff = nco_frequency2 - AD9122_TxIFFrequency;
            int nco_setting = (int)(Math.Abs(nco_freq_diff) / (2 * nco_step) * Math.Pow(2, 32));
            int nco_is_zero = (nco_setting == 0) ? 1 : 0;

            // Compensate for rounding errors on fractional calc; set NCO side
            int compensateFractionFlagValue = imageSign ? (compensateFraction ? 0 : 1) : (compensateFraction ? 1 : 0);

            // Tuning word split into four bytes, least significant first, for registers 0x830 to
            // 0x833.
            int n0 = nco_setting & 0xFF;
            int n1 = (nco_setting >> 8) & 0xFF;
            int n2 = (nco_setting >> 16) & 0xFF;
            int n3 = (nco_setting >> 24) & 0xFF;

            int muteRFValue = (muteRF) ? 0xC0 : 0x00;
            int bypassInvSincValue = (bypassInvSinc) ? 1 : 0;

            // Zero-IF?
            if (AD9122_TxIFFrequency == 0)
            {
                // This branch and the else below set the values actually written: zero IF writes d
                // 1 and q 0, any other IF writes d 0 and q 3 or 1 by image choice, with
                // nco_is_zero 1 and the compensation flag 0 in both cases.
                d = 1;
                nco_is_zero = 1;
                compensateFractionFlagValue = 0;
                q = 0;
            }
            else
            {
                d = 0;
                nco_is_zero = 1;
                compensateFractionFlagValue = 0;
                if (_AD9122_UseLowerImage)
                {
                    q = 3;
                }
                else
                {
                    q = 1;
                }
            }

            // Do configuration word bit shifting
            d = d << 7;
            // Field positions: in 0x81B d takes bit 7, inverse-sinc bypass bit 6, nco_is_zero bit
            // 5 and the compensation flag bit 1; q moves up one bit for 0x81C and offset binary
            // goes to bit 7 of 0x803 next to 0x20.
            bypassInvSincValue = bypassInvSincValue << 6;
            nco_is_zero = nco_is_zero << 5;
            compensateFractionFlagValue = compensateFractionFlagValue << 1;

            offsetBinary = offsetBinary << 7;
            q = q << 1;

            //Analog mixer misc config
            _automation.Write(0x801, new BitVector(8, muteRFValue));
            //Data interface config
            _automation.Write(0x803, new BitVector(8, 0x20 | offsetBinary));
            _automation.Write(0x816, new BitVector(8, 0x01));
            _automation.Write(0x81B, new BitVector(8, d | bypassInvSincValue | nco_is_zero | compensateFractionFlagValue));
            _automation.Write(0x81C, new BitVector(8, q));
            _automation.Write(0x81D, new BitVector(8, 0x01));
            _automation.Write(0x81E, new BitVector(8, 0x01));
            //NCO frequency tuning word
            _automation.Write(0x830, new BitVector(8, n0));
            _automation.Write(0x831, new BitVector(8, n1));
            _automation.Write(0x832, new BitVector(8, n2));
            _automation.Write(0x833, new BitVector(8, n3));
            _automation.Write(0x836, new BitVector(8, 0x00));
            _automation.Write(0x836, new BitVector(8, 0x01));
            _automation.Write(0x844, new BitVector(8, 0xF9));
            _automation.Write(0x845, new BitVector(8, 1));

            // The slider-driven registers are rewritten last, so a full program keeps the current
            // gain, phase and offset settings.
            _ProgramAD9122_Gain();
            _ProgramAD9122_Phase();
            _ProgramAD9122_PhaseQ();
            _ProgramAD9122_OffsetI();
            _ProgramAD9122_OffsetQ();
        }

        private void _ProgramAD9122_MuteRF()
        {
            // Writes the same byte as the first write of _ProgramAD9122, so the checkbox mutes or
            // unmutes at once without a full program; 0xC0 mutes and 0x00 unmutes.
            bool muteRF = AD9122_MuteRF;
            int muteRFValue = (muteRF) ? 0xC0 : 0x00;

            _automation.Write(0x0801, new BitVector(8, muteRFValue));
        }
        private void _ProgramAD9122_Gain()
        {
            // gainMSB holds the low byte, written to 0x840, and gainLSB holds bits 8–15, written
            // to 0x841. Example: 300 gives 0x2C and 0x01.
            int gain = AD9122_Gain;

            int gainMSB = (gain & 0xFF);
            int gainLSB = (gain & 0xFF00) / 0x100;

            _automation.Write(0x840, new BitVector(8, gainMSB));
            _automation.Write(0x841, new BitVector(8, gainLSB));
        }

        private void _ProgramAD9122_Phase()
        {
            // Only ten bits are sent, bits 0–7 then bits 8–9. Example: 600 gives 0x58 and 0x02;
            // anything above bit 9 is dropped.
            int phase = AD9122_Phase;
            int phaseMSB = (phase & 0xFF);
            int phaseLSB = (phase & 0x300) / 0x100; // Bit 9 &8

            _automation.Write(0x0838, new BitVector(8, phaseMSB));
            _automation.Write(0x0839, new BitVector(8, phaseLSB));
        }

        private void _ProgramAD9122_PhaseQ()
        {
            int phaseQ = AD9122_PhaseQ;
            int phaseQMSB = (phaseQ & 0xFF);
            int phaseQLSB = (phaseQ & 0x300) / 0x100; // Bit 9 &8

            _automation.Write(0x083A, new BitVector(8, phaseQMSB));
            _automation.Write(0x083B, new BitVector(8, phaseQLSB));
        }

        private void _ProgramAD9122_OffsetI()
        {
            // Sixteen bits, low byte to 0x83C and high byte to 0x83D; a negative value keeps its
            // two's-complement low 16 bits, so −1 gives 0xFF and 0xFF.
            int offsetI = AD9122_OffsetI;
            int offsetIMSB = (offsetI & 0xFF);
            int offsetILSB = (offsetI & 0xFF00) / 0x100;


            _automation.Write(0x083C, new BitVector(8, offsetIMSB));
            _automation.Write(0x083D, new BitVector(8, offsetILSB));
        }

        private void _ProgramAD9122_OffsetQ()
        {
            int offsetQ = AD9122_OffsetQ;
            int offsetQMSB = (offsetQ & 0xFF);
            int offsetQLSB = (offsetQ & 0xFF00) / 0x100;

            _automation.Write(0x083E, new BitVector(8, offsetQMSB));
            _automation.Write(0x083F, new BitVector(8, offsetQLSB));
        }

        #endregion
        #region AD9230 Methods

        private void _ProgramAD9230()
        {
            // Register 0x914 is cleared and then written with the inverted checkbox, unchecked
            // giving 1; register 0x9ff is written with 1 afterwards.
            byte offsetBinary = (byte)(_AD9230_UseOffsetBinary ? 0 : 1);

            // Current settings.
            _automation.Read(0x914, 8);

            // Offset binary 
            _automation.Write(0x914, new BitVector(8, 0x00));
            _automation.Write(0x914, (BitVector)offsetBinary);

            _automation.Write(0x9ff, new BitVector(8, 1));

        }

        #endregion        
        #region MSDPDX Methods

        private void _ProgramMSDPD()
        {
            // AD9122
            _ProgramAD9122();

            // AD9230
            _ProgramAD9230();

            // AD5611
            _ProgramAD5611();

            // AD8375
            _ProgramAD8375();
        }
        #endregion
        #endregion
        #region Event Handlers
        #region Window Event Handlers

        private void Window_Error(object sender, ValidationErrorEventArgs e)
        {
            // Validation errors bubble up here: an added error shows as a warning with its text,
            // and on removal the Normal request still reports any error that remains elsewhere.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                _SetStatus(StatusCode.Warning, e.Error.ErrorContent.ToString());
            }
            else
            {
                _SetStatus(StatusCode.Normal, "Ready");
            }
        }

        #endregion
        #region AD9230 Event Handlers

        private void cmbAdcName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the chosen ADC's SPIController configuration into the automation object, with
            // Busy and error reporting.
            _HandleAction(_LoadNewProfile, "Updating MSDPD Profile...");
        }

        #endregion
        #region Program Event Handlers

        private void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            Program();
        }
        #endregion
        #region AD9516 Event Handlers
        private void cmbAD9516_DACSampleRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection of -1 is undone by reselecting the stored index. Unlike the clock-out
            // handlers, this one also runs before the window has loaded.
            if (cmbAD9516_DACSampleRate.SelectedIndex != -1)
            {
                AD9516_DACIndex = cmbAD9516_DACSampleRate.SelectedIndex;
            }
            else
            {
                cmbAD9516_DACSampleRate.SelectedIndex = AD9516_DACIndex;
            }
        }

        private void cmbAD9516_ADCSampleRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbAD9516_ADCSampleRate.SelectedIndex != -1)
            {
                AD9516_ADCIndex = cmbAD9516_ADCSampleRate.SelectedIndex;
            }
            else
            {
                cmbAD9516_ADCSampleRate.SelectedIndex = AD9516_ADCIndex;
            }
        }

        private void cmbAD9516_NetworkClockOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Network and DPG clock-out selections are kept equal: a change here copies the index
            // to the DPG combo, whose handler then finds the two indexes already equal and stops,
            // so the pair cannot loop.
            if (!IsLoaded)
            {
                return;
            }

            if (cmbAD9516_NetworkClockOut.SelectedIndex != -1)
            {
                AD9516_NetworkIndex = cmbAD9516_NetworkClockOut.SelectedIndex;
            }
            else
            {
                cmbAD9516_NetworkClockOut.SelectedIndex = AD9516_NetworkIndex;
            }

            if (AD9516_DPGIndex != AD9516_NetworkIndex)
            {
                cmbAD9516_DPGClockOut.SelectedIndex = AD9516_NetworkIndex;
            }
        }

        private void cmbAD9516_DPGClockOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirror of the network handler, copying the DPG index to the network combo.
            if (!IsLoaded)
            {
                return;
            }

            if (cmbAD9516_DPGClockOut.SelectedIndex != -1)
            {
                AD9516_DPGIndex = cmbAD9516_DPGClockOut.SelectedIndex;
            }
            else
            {
                cmbAD9516_DPGClockOut.SelectedIndex = AD9516_DPGIndex;
            }

            if (AD9516_NetworkIndex != AD9516_DPGIndex)
            {
                cmbAD9516_NetworkClockOut.SelectedIndex = AD9516_DPGIndex;
            }
        }

        #endregion    
        #region CLOCK

        private void chkTxEqualsRx_Click(object sender, RoutedEventArgs e)
        {
            // Toggling recomputes the Rx target, either as a copy of the Tx target or from the Rx
            // IF.
            _UpdateTxRxPLLFrequencies();
        }

        #endregion
        #region CLOCK AD9122

        private void cmbAD9122_TxIFFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A -1 selection restores the stored index; the targets are then recomputed so the Tx
            // PLL follows the new IF.
            if (!IsLoaded)
            {
                return;
            }

            if (cmbAD9122_TxIFFrequency.SelectedIndex != -1)
            {
                AD9122_TxIFIndex = cmbAD9122_TxIFFrequency.SelectedIndex;
            }
            else
            {
                cmbAD9122_TxIFFrequency.SelectedIndex = AD9122_TxIFIndex;
            }

            _UpdateTxRxPLLFrequencies();
        }

        private void chkAD9122_MuteRF_Click(object sender, RoutedEventArgs e)
        {
            // Mute takes effect immediately, without waiting for Program.
            _ProgramAD9122_MuteRF();
        }

        private void chkAD9122_UseLowSideInjection_Click(object sender, RoutedEventArgs e)
        {                       
            _UpdateTxRxPLLFrequencies();                
        }

        private void chkAD9122_UseLowerImage_Click(object sender, RoutedEventArgs e)
        {
            _UpdateTxRxPLLFrequencies();
        }


        #endregion
        #region CLOCK AD9230

        private void txtAD9230_RxIFFrequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            _UpdateTxRxPLLFrequencies();
        }

        private void chkAD9230_UseLowerSideband_Click(object sender, RoutedEventArgs e)
        {
            _UpdateTxRxPLLFrequencies();
        }

        #endregion
        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // First real frequency update, since every earlier call returned while IsLoaded was
            // false; selecting network index 2 also sets DPG index 2 through the mirroring
            // handler.
            _UpdateTxRxPLLFrequencies();
            cmbAD9516_NetworkClockOut.SelectedIndex = 2;
        }

        #endregion
        #region SPIController Event Handlers

        private void _automationDialog_Closed(object sender, EventArgs e)
        {
            _automationDialog = null;
        }

        #endregion
        #region AD9122 Event Handlers
        private void sldAD9122_Gain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored until the window has loaded, so slider values set during startup write
            // nothing to the board; afterwards each move writes its register pair at once.
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD9122_Gain, "Programming AD9122 Gain...");
        }

        private void sldAD9122_Phase_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD9122_Phase, "Programming AD9122 I Phase...");
        }
        private void sldAD9122_PhaseQ_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD9122_PhaseQ, "Programming AD9122 Q Phase...");
        }

        private void sldAD9122_OffsetI_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD9122_OffsetI, "Programming AD9122 I Offset...");
        }

        private void sldAD9122_OffsetQ_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD9122_OffsetQ, "Programming AD9122 Q Offset...");
        }

        #endregion
        #region AD5611 Event Handler

        private void sldAD5611_Gain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same pattern as the AD9122 sliders: after load, each move writes the AD5611 gain.
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD5611, "Programming AD5611 Gain...");
        }

        #endregion        
        #region AD8375 Event Handler

        private void sldAD8375_Gain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // After load, each move rewrites port A with the new AD8375 gain.
            if (!IsLoaded)
            {
                return;
            }

            _HandleAction(_ProgramAD8375, "Programming AD8375 Gain...");
        }

        #endregion
        #region File Event Handlers

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog's FileOk handler does the loading.
            _ofdSettings.ShowDialog(this);
        }

        private void SaveAsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _sfdSettings.ShowDialog(this);
        }

        private void ExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void _ofdSettings_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Applies the file as one status-reporting action; a failure part way leaves the
            // controls already set and shows the exception message.
            _HandleAction<string>(_LoadSettings, "Opening settings...", _ofdSettings.FileName);
        }

        private void _sfdSettings_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writes the current control values to the chosen path as a status-reporting action.
            _HandleAction<string>(_SaveSettings, "Saving settings...", _sfdSettings.FileName);
        }

        #endregion
        #region SPIController Event Handlers

        private void AutomationCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Create SPIController automation dialog.
            if (_automationDialog == null)
            {
                // The dialog gets this window's _automation instance, so settings changed there
                // apply to later register writes here.
                _automationDialog = new SPIAutomationDialog();
                _automationDialog.Automation = _automation;
                _automationDialog.Closed += new EventHandler(_automationDialog_Closed);
                _automationDialog.Show();
            }
            else
            {
                _automationDialog.Activate();
            }
        }

        private void SpiLaunchCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Launch runs through _HandleAction so a failure shows in the status bar; the
            // CanExecute handler below keeps the command disabled unless SPIController is located
            // and not running.
            _HandleAction(_automation.Launch, "Launching SPIController...");
        }

        private void SpiLaunchCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_automation != null)
            {
                e.CanExecute = _automation.IsLocated && (!_automation.IsActive);
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void RecordCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Recorder commands act on _automation.Recorder; the CanExecute handlers allow Record
            // only when not recording, Stop only while recording, and Reset only when the recorder
            // is not empty.
            _automation.Recorder.StartRecording();
        }

        private void RecordCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_automation != null)
            {
                e.CanExecute = !_automation.Recorder.IsRecording;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _automation.Recorder.StopRecording();
        }

        private void StopCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_automation != null)
            {
                e.CanExecute = _automation.Recorder.IsRecording;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void ResetCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _automation.Recorder.Reset();
        }

        private void ResetCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_automation != null)
            {
                e.CanExecute = !_automation.Recorder.IsEmpty;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void SaveMacroAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _sfdMacro.ShowDialog(this);
        }

        private void _sfdMacro_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the recorder's contents to the chosen .mgp path as a status-reporting action.
            _HandleAction(_automation.Recorder.Save, "Saving Macro...", _sfdMacro.FileName);
        }

        private void _automation_ProcessExited(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the command requery on the window's thread whichever thread
            // raises ProcessExited, so command states such as Launch are re-evaluated once
            // SPIController exits.
            Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
        #endregion
        #endregion
        #region Methods
        #region Public Methods

        public void Program()
        {
            // Two separate actions: a failure while programming the clock tree does not stop the
            // board step, and it is shown again after a board step that did not fail itself.
            _HandleAction(_UpdateClockTree, "Programming MSDPD board...");
            StatusCode clockStatus = Status;
            string clockMessage = txtStatus.Text;
            _HandleAction(_ProgramMSDPD, "Programming MSDPD board...");
            if (clockStatus == StatusCode.Error && Status != StatusCode.Error)
            {
                _SetStatus(clockStatus, clockMessage);
            }
        }

        #endregion
        #region Private Methods

        private void _SetStatus(StatusCode code, string message)
        {
            // A Normal request is turned into a warning showing the first validation error in the
            // window, so Ready appears only when no control has an error.
            if (code == StatusCode.Normal)
            {
                ValidationError firstError = _GetFirstError(this);

                if (firstError != null)
                {
                    Status = StatusCode.Warning;
                    txtStatus.Text = firstError.ErrorContent.ToString();
                }
                else
                {
                    Status = code;
                    txtStatus.Text = message;
                }
            }
            else
            {
                Status = code;
                txtStatus.Text = message;
            }

            txtStatus.InvalidateVisual();
        }

        private static ValidationError _GetFirstError(DependencyObject obj)
        {
            // Depth-first over the logical tree: an element with errors returns its first one
            // without its children being searched; returns null when no element has an error.
            foreach (object child in LogicalTreeHelper.GetChildren(obj))
            {
                if (child is DependencyObject)
                {
                    DependencyObject depObj = (DependencyObject)child;

                    if (System.Windows.Controls.Validation.GetHasError(depObj))
                    {
                        return System.Windows.Controls.Validation.GetErrors(depObj)[0];
                    }
                    else
                    {
                        ValidationError error = _GetFirstError(depObj);

                        if (error != null)
                        {
                            return error;
                        }
                    }
                }
            }

            return null;
        }

        private void _HandleAction(Action action, string actionMessage)
        {
            // Busy is set before the action runs, which also makes _UpdateTxRxPLLFrequencies skip
            // while it runs; an exception ends as an Error status with its message and is not
            // rethrown.
            try
            {
                _SetStatus(StatusCode.Busy, actionMessage);
                action.Invoke();
                _SetStatus(StatusCode.Normal, "Ready");
            }
            catch (Exception ex)
            {
                _SetStatus(StatusCode.Error, ex.Message);
            }
        }

        private void _HandleAction<T>(Action<T> action, string actionMessage, T obj)
        {
            // Same as the action overload, for actions that take one argument such as a file path.
            try
            {
                _SetStatus(StatusCode.Busy, actionMessage);
                action.Invoke(obj);
                _SetStatus(StatusCode.Normal, "Ready");
            }
            catch (Exception ex)
            {
                _SetStatus(StatusCode.Error, ex.Message);
            }
        }

        private void _LoadAutomation(string cfgFile)
        {
            // Load SPI controller automation object if config file exists.
            if (File.Exists(cfgFile))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SpiControllerAutomation));
                    using (TextReader reader = new StreamReader(cfgFile))
                    {
                        _automation = serializer.Deserialize(reader) as SpiControllerAutomation;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format("{0}\n\n{1}\n\n{2}", "Error loading configuration.",
                      ex.Message, "Click OK to continue with default automation settings."), Title, MessageBoxButton.OK, MessageBoxImage.Warning);

                    _CreateAutomation();
                }
            }
            else
            {
                _CreateAutomation();
            }

            // Add event handler for process exited event.
            _automation.ProcessExited += new EventHandler(_automation_ProcessExited);

            // Make sure CFG file exists.
            if (!File.Exists(_automation.DeviceConfigurationFile))
            {
                string cfgName = Path.GetFileName(_automation.DeviceConfigurationFile);
                string cfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DortaTor\SPIController\Cfgs");
                _automation.DeviceConfigurationFile = Path.Combine(cfgPath, cfgName);
            }

            if (_automation.IsLocated)
            {
                _automation.Launch();
            }
        }

        private void _CreateAutomation()
        {
            // Get SPIController path and config folder.
            string spiCtlrPath = SpiControllerAutomation.FindSPIControllerPath();
            string cfgPath = Path.Combine(spiCtlrPath, "Cfgs");

            string cfgFile = Path.Combine(cfgPath, profileList[2].CfgName);

            // Create automation object.        
            _automation = new SpiControllerAutomation(55000);
            _automation.DeviceConfigurationFile = cfgFile;
        }

        private void _SaveAutomation(string cfgFile)
        {
            // Save SPI controller automation object.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SpiControllerAutomation));
                TextWriter writer = new StreamWriter(cfgFile);
                serializer.Serialize(writer, _automation);
                writer.Close();
            }
            catch (Exception) { }
        }

        private void _KillAutomation()
        {
            // Kill SPI controller process when we are done.
            _automation.Kill();
        }

        private void _LoadProfile()
        {
            // Fills the ADC combo and selects the profile whose file name equals that of the
            // automation's device configuration, or index 2 when none matches. ItemsSource must be
            // set before selecting, and duplicate file names in profileList would make
            // SingleOrDefault throw.
            string fileName = Path.GetFileName(_automation.DeviceConfigurationFile);

            cmbAdcName.ItemsSource = profileList;

            MsDpdProfile matchingProfile = (from profile in profileList
                                            where profile.CfgName.Equals(fileName)
                                            select profile).SingleOrDefault();


            if (matchingProfile != null)
            {
                cmbAdcName.SelectedItem = matchingProfile;
            }
            else
            {
                cmbAdcName.SelectedIndex = 2; //Selects AD-9434 by default as it has same cfg as previous dashboard
            }
        }


        private void _LoadNewProfile()
        {
            string adcCfgFileName;

            // Combines the selected profile's file name with the Cfgs folder under common
            // application data and loads it into the running automation; with no selection the
            // cast gives null and reading CfgName throws, which _HandleAction reports.
            MsDpdProfile selectedProfile = (MsDpdProfile)cmbAdcName.SelectedItem;
            string cfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DortaTor\SPIController\Cfgs");
            adcCfgFileName = Path.Combine(cfgPath, selectedProfile.CfgName);

            _automation.LoadNewCfg(adcCfgFileName);
        }

        private void _LoadSettings(string settingsFile)
        {
            // Reads the XML with DTD processing prohibited and no resolver, then applies the root
            // element.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(_ofdSettings.FileName, readerSettings))
            {
                XElement settingsElem = XElement.Load(reader);
                _LoadSettings(settingsElem);
            }
        }

        private void _LoadSettings(XElement settingsElem)
        {
            // Missing or unparsable combo indexes are skipped one by one, but the remaining
            // attributes are required: a missing one throws at its cast, leaving the values before
            // it applied. Files without InputRefIndex are read with the attribute names
            // RefClockIndex and LORefFreqIndex, the latter going to the clock-reference combo.
            XElement adf4002_1Elem = settingsElem.Element("ADF4002_1");
            XElement adf4002_2Elem = settingsElem.Element("ADF4002_2");
            XElement ad9516Elem = settingsElem.Element("AD9516");
            XElement ad9122Elem = settingsElem.Element("AD9122");
            XElement ad9230Elem = settingsElem.Element("AD9230");
            XElement ad5611Elem = settingsElem.Element("AD5611");
            XElement ad8375Elem = settingsElem.Element("AD8375");
            XAttribute boardModelsIndex = settingsElem.Attribute("BoardModelIndex");

            TxEqualsRx = (bool)settingsElem.Attribute("TxIFEqualsRxIF");
            // The band center goes to the text box, not through RFBandCenter, so the sideband is
            // not re-chosen here; the saved LowSideInjection value restores it below.
            _RFBandCenter = (double)settingsElem.Attribute("RFBandCenter");
           
            XAttribute inputRefIndex = adf4002_1Elem.Attribute("InputRefIndex");

            if (inputRefIndex != null)
            {
                try
                {
                    cmbADF4002_1_InputReference.SelectedIndex = (int)inputRefIndex;
                }
                catch { }

                try
                {
                    cmbADF4002_1_ClockReference.SelectedIndex = (int)adf4002_1Elem.Attribute("ClockRefIndex");
                }
                catch { }

                try
                {
                    cmbADF4002_2_LOReference.SelectedIndex = (int)adf4002_2Elem.Attribute("LORefIndex");
                }
                catch { }
            }
            else
            {
                try
                {
                    cmbADF4002_1_InputReference.SelectedIndex = (int)adf4002_1Elem.Attribute("RefClockIndex");
                }
                catch { }

                try
                {
                    cmbADF4002_1_ClockReference.SelectedIndex = (int)adf4002_2Elem.Attribute("LORefFreqIndex");
                }
                catch { }
            }

            try
            {
                cmbAD9516_VCOFrequency.SelectedIndex = (int)ad9516Elem.Attribute("VCOFreqIndex");
            }
            catch { }

            try
            {
                cmbAD9516_DACSampleRate.SelectedIndex = (int)ad9516Elem.Attribute("DACSampleRateIndex");
            }
            catch { }

            try
            {
                cmbAD9516_ADCSampleRate.SelectedIndex = (int)ad9516Elem.Attribute("ADCSampleRateIndex");
            }
            catch { }

            try
            {
                cmbAD9516_NetworkClockOut.SelectedIndex = (int)ad9516Elem.Attribute("NetClockOutIndex");
            }
            catch { }

            try
            {
                cmbAD9516_DPGClockOut.SelectedIndex = (int)ad9516Elem.Attribute("DPGClockIndex");
            }
            catch { }

            try
            {
                // Selecting the Tx IF index fires its handler, which recomputes the PLL targets
                // once the window has loaded.
                cmbAD9122_TxIFFrequency.SelectedIndex = (int)ad9122Elem.Attribute("TxIFFreq");
            }
            catch { }

            _AD9122_UseLowSideInjection = (bool)ad9122Elem.Attribute("LowSideInjection");
            _AD9122_UseLowerImage = (bool)ad9122Elem.Attribute("LowerImage");           
            AD9122_BypassInvSinc = (bool)ad9122Elem.Attribute("BypassInvSinc");
            _AD9122_UseOffsetBinary = (bool)ad9122Elem.Attribute("OffsetBinary");
            AD9122_Gain = (int)ad9122Elem.Attribute("Gain");
            AD9122_Phase = (int)ad9122Elem.Attribute("Phase");
            AD9122_PhaseQ = (int)ad9122Elem.Attribute("PhaseQ");
            AD9122_OffsetI = (int)ad9122Elem.Attribute("OffsetI");
            AD9122_OffsetQ = (int)ad9122Elem.Attribute("OffsetQ");

            AD9230_RxIFFrequency = (double)ad9230Elem.Attribute("RxIFFreq");
            _AD9230_UseLowerSideband = (bool)ad9230Elem.Attribute("LowSideInjection");
            _AD9230_UseOffsetBinary = (bool)ad9230Elem.Attribute("OffsetBinary");

            AD5611_Gain = (int)ad5611Elem.Attribute("Gain");
            AD8375_Gain = (int)ad8375Elem.Attribute("Gain");
        }

        private void _SaveSettings(string settingsFile)
        {
            // Builds the Settings root and writes it to the chosen path, replacing any existing
            // file.
            XElement settingsElem = new XElement("Settings");
            _SaveSettings(settingsElem);
            settingsElem.Save(settingsFile);
        }


        private void _SaveSettings(XElement settingsElem)
        {
            // Attribute names must stay in step with _LoadSettings; the AD9230 lower-sideband flag
            // is stored under LowSideInjection. Combo boxes are saved by index, so reordering
            // their items changes what older files select.
            XElement adf4002_1Elem = new XElement("ADF4002_1");
            XElement adf4002_2Elem = new XElement("ADF4002_2");
            XElement ad9516Elem = new XElement("AD9516");
            XElement ad9122Elem = new XElement("AD9122");
            XElement ad9230Elem = new XElement("AD9230");
            XElement ad5611Elem = new XElement("AD5611");
            XElement ad8375Elem = new XElement("AD8375");

            settingsElem.SetAttributeValue("TxIFEqualsRxIF", TxEqualsRx);
            settingsElem.SetAttributeValue("RFBandCenter", _RFBandCenter);

            adf4002_1Elem.SetAttributeValue("InputRefIndex", cmbADF4002_1_InputReference.SelectedIndex);
            adf4002_1Elem.SetAttributeValue("ClockRefIndex", cmbADF4002_1_ClockReference.SelectedIndex);

            adf4002_2Elem.SetAttributeValue("LORefIndex", cmbADF4002_2_LOReference.SelectedIndex);

            ad9516Elem.SetAttributeValue("VCOFreqIndex", cmbAD9516_VCOFrequency.SelectedIndex);
            ad9516Elem.SetAttributeValue("DACSampleRateIndex", cmbAD9516_DACSampleRate.SelectedIndex);
            ad9516Elem.SetAttributeValue("ADCSampleRateIndex", cmbAD9516_ADCSampleRate.SelectedIndex);
            ad9516Elem.SetAttributeValue("NetClockOutIndex", cmbAD9516_NetworkClockOut.SelectedIndex);
            ad9516Elem.SetAttributeValue("DPGClockIndex", cmbAD9516_DPGClockOut.SelectedIndex);
            ad9122Elem.SetAttributeValue("TxIFFreq", cmbAD9122_TxIFFrequency.SelectedIndex);

            ad9122Elem.SetAttributeValue("LowSideInjection", _AD9122_UseLowSideInjection);
            ad9122Elem.SetAttributeValue("LowerImage", _AD9122_UseLowerImage);            
            ad9122Elem.SetAttributeValue("BypassInvSinc", AD9122_BypassInvSinc);
            ad9122Elem.SetAttributeValue("OffsetBinary", _AD9122_UseOffsetBinary);
            ad9122Elem.SetAttributeValue("Gain", AD9122_Gain);
            ad9122Elem.SetAttributeValue("Phase", AD9122_Phase);
            ad9122Elem.SetAttributeValue("PhaseQ", AD9122_PhaseQ);
            ad9122Elem.SetAttributeValue("OffsetI", AD9122_OffsetI);
            ad9122Elem.SetAttributeValue("OffsetQ", AD9122_OffsetQ);

            ad9230Elem.SetAttributeValue("RxIFFreq", AD9230_RxIFFrequency);
            ad9230Elem.SetAttributeValue("LowSideInjection", _AD9230_UseLowerSideband);
            ad9230Elem.SetAttributeValue("OffsetBinary", _AD9230_UseOffsetBinary);

            ad5611Elem.SetAttributeValue("Gain", AD5611_Gain);
            ad8375Elem.SetAttributeValue("Gain", AD8375_Gain);

            settingsElem.Add(adf4002_1Elem, adf4002_2Elem, ad9516Elem, ad9122Elem, ad9230Elem, ad5611Elem, ad8375Elem);
        }

        /// <summary>
        /// Tx PLL = band center + txUsbSign × Tx IF, where upper image gives −1. Example: band
        /// 2140, Tx IF 100, upper image: Tx PLL 2040. The Rx target either copies the Tx target or
        /// is band center + rxUsbSign × Rx IF.
        /// </summary>
        private void _UpdateTxRxPLLFrequencies()
        {
            // Skipped before load, and while an action is Busy, so the snapping in _ProgramADF4150
            // and _ProgramADF4350 is not undone by the setters they call.
            if (IsLoaded && !(Status == StatusCode.Busy))
            {
                if (_rfBandCenterChanged == true)
                {
                    // Bands 700–1000 and 2300–2700, both inclusive, select the lower sideband and
                    // all others the upper; this only happens on a band-center change, so a manual
                    // sideband choice survives other edits.
                    if ((RFBandCenter >= 700 && RFBandCenter <= 1000) || (RFBandCenter >= 2300 && RFBandCenter <= 2700))
                    {
                        _AD9230_UseLowerSideband = true;
                    }
                    else
                    {
                        _AD9230_UseLowerSideband = false;
                    }
                }

                double txUsbSign = _AD9122_UseLowerImage ? 1 : -1;
                double rxUsbSign = _AD9230_UseLowerSideband ? 1 : -1;

                ADF4150_TxPLLFrequency = (txUsbSign * AD9122_TxIFFrequency) + RFBandCenter;

                if (TxEqualsRx == true)
                {
                    // Set the current rx pll contents to the same as the tx pll
                    _ADF4350_RxPLLFrequency = ADF4150_TxPLLFrequency;
                }
                else
                {
                    _ADF4350_RxPLLFrequency = (rxUsbSign * AD9230_RxIFFrequency ) + RFBandCenter;
                }
            }           
        }

        private void _UpdateClockTree()
        {
            // Order: port expander, reference PLLs ADF4002_1 and ADF4002_2, Tx and Rx
            // synthesizers, their lock read-back, and only then the AD9516, whose lock is read
            // after its own writes.
            _ProgramMCP23017();

            _ProgramADF4002_1();
            _ProgramADF4002_2();
            _ProgramADF4150();
            _ProgramADF4350();
            _QueryPLLsLocked();

            _ProgramAD9516();
            _QueryAD9516Locked();
        }

        private void _QueryPLLsLocked()
        {
            // ORs 100 reads of register 0x19, so a lock bit seen set in any read counts as locked;
            // bits 0–3 map to ADF4150, ADF4350, ADF4002_1 and ADF4002_2.
            BitVector portA = new BitVector(8);
            for (int i = 0; i < 100; i++)
            {
                //Read back status register values
                portA |= _automation.Read(0x19, 8);
            }
            _ADF4150_Locked = (bool)portA[0];
            _ADF4350_Locked = (bool)portA[1];
            _ADF4002_1_Locked = (bool)portA[2];
            _ADF4002_2_Locked = (bool)portA[3];
        }

        #endregion
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the properties that call it; nothing happens when no handler
        /// is attached.
        /// </summary>
        protected void OnNotifyPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
        #region Window Events

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closes the automation dialog, saves _automation to _cfgFile for the next start, and
            // then kills the SPIController process before the window closes.
            if (_automationDialog != null)
            {
                _automationDialog.Close();
            }

            _SaveAutomation(_cfgFile);
            _KillAutomation();

            base.OnClosing(e);
        }

        #endregion
    }
}
