/*
 * Hosts one SPI controller automation object in a window, showing its settings control and sending
 * register read, write, UI-update and launch requests to it. Assigning the Automation property
 * swaps the settings control in the grid and moves the event subscriptions, so every handler works
 * through the object that property last received. Editing a setting enables Apply, while Apply, OK
 * and launch push the control's values into the automation and disable Apply again. The window
 * serializes itself by nesting the automation's own XML element inside its root element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DortaTor.Common;


namespace MSDPDGen1p6Dashboard
{
    [XmlRootAttribute]
    public partial class SPIAutomationDialog : Window, IXmlSerializable
    {
        // Fields
        private SpiControllerAutomation _automation;
        public static RoutedCommand SpiLaunch = new RoutedCommand();
        // Methods
        public SPIAutomationDialog()
        {
            this.InitializeComponent();
            this.Automation = null;
            this.txtStatus.Text = "Ready";
        }

        protected void OnSettingsChanged(EventArgs e)
        {
            this.btnApply.IsEnabled = true;
        }

        private void _automation_ProcessExited(object sender, EventArgs e)
        {
            // Invoke runs the requery on the window's dispatcher thread whatever thread raised the
            // event, so WPF re-evaluates SpiLaunchCommand_CanExecute and the launch command
            // reflects that the process has ended.
            base.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested), new object[0]);
        }

        private void _ApplyAutomationSettings()
        {
            // Reads the settings control back as the grid's first child, the slot the Automation
            // setter fills.
            this._automation.ApplyAutomationSettings(this.grAutomationSettings.Children[0] as SPIAutomationSettings);
            this.btnApply.IsEnabled = false;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this._ApplyAutomationSettings();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this._ApplyAutomationSettings();
            this.Close();
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is read as hexadecimal and the length as decimal, so "1F" and "8"
                // give address 31 and length 8. Any parse or device exception goes to the status
                // text instead of propagating.
                int address = Convert.ToInt32(this.txtAddress.Text, 16);
                int length = Convert.ToInt32(this.txtLength.Text);
                BitVector value = this._automation.Read(address, length);
                this.txtReadData.Text = value.ToString(16);
                this.txtStatus.Text = "Ready";
            }
            catch (Exception exception)
            {
                this.txtStatus.Text = exception.Message;
            }
        }

        private void btnUpdateUI_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._automation.UpdateUI();
                this.txtStatus.Text = "Ready";
            }
            catch (Exception exception)
            {
                this.txtStatus.Text = exception.Message;
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int address = Convert.ToInt32(this.txtAddress.Text, 16);
                int length = Convert.ToInt32(this.txtLength.Text);
                // The write data is parsed as base-16 with the same length field used for reads,
                // so both buttons read the fields the same way.
                BitVector value = BitVector.Parse(this.txtWriteData.Text, 16, length);
                this._automation.Write(address, value);
                this.txtStatus.Text = "Ready";
            }
            catch (Exception exception)
            {
                this.txtStatus.Text = exception.Message;
            }
        }

        void settingsControl_SettingsChanged(object sender, EventArgs e)
        {
            this.OnSettingsChanged(e);
        }

        private void SpiLaunchCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._automation != null)
            {
                // Launch is offered only when the controller has been located and is not already
                // active, and never while no automation is assigned.
                e.CanExecute = this._automation.IsLocated && !this._automation.IsActive;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void SpiLaunchCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Settings are applied first so the launch uses the values currently shown, and
                // this also disables Apply.
                this._ApplyAutomationSettings();
                this._automation.Launch();
                this.txtStatus.Text = "Ready";
            }
            catch (Exception exception)
            {
                this.txtStatus.Text = exception.Message;
            }
        }

        // Properties
        [XmlElement]
        public SpiControllerAutomation Automation
        {
            get
            {
                return this._automation;
            }
            set
            {
                // Unhooks the old object before replacing it, so its settings changes and exit
                // notifications stop reaching this window and its control leaves the grid.
                if (this._automation != null)
                {
                    SPIAutomationSettings settingsControl = this.grAutomationSettings.Children[0] as SPIAutomationSettings;
                    settingsControl.SettingsChanged -= new EventHandler(this.settingsControl_SettingsChanged);
                    this.grAutomationSettings.Children.Remove(settingsControl);
                    this.gbCommands.IsEnabled = false;
                    this._automation.ProcessExited -= new EventHandler(this._automation_ProcessExited);
                }
                this._automation = value;
                if (this._automation != null)
                {
                    SPIAutomationSettings automationSettingsControl = this._automation.AutomationSettingsControl;
                    automationSettingsControl.SettingsChanged += new EventHandler(this.settingsControl_SettingsChanged);
                    this.grAutomationSettings.Children.Add(automationSettingsControl);
                    this.gbCommands.IsEnabled = true;
                    this._automation.ProcessExited += new EventHandler(this._automation_ProcessExited);
                }
                // A newly assigned automation has no pending edits, so Apply starts disabled
                // either way.
                this.btnApply.IsEnabled = false;
            }
        }
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SpiControllerAutomation));
            // Moves to the window's root element and consumes its start tag, leaving the reader on
            // the nested automation element; assigning through the property wires up the UI as any
            // other assignment would.
            reader.MoveToContent();
            reader.ReadStartElement();
            this.Automation = serializer.Deserialize(reader) as SpiControllerAutomation;
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SpiControllerAutomation));
            // Writes only the automation element; the caller writes the enclosing root element,
            // matching the start and end tags that ReadXml consumes.
            serializer.Serialize(writer, this._automation);
        }
    }
}
