using System;
using System.Drawing;
using System.Windows.Forms;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// The scanner dialog: lists the scanners of <see cref="DeviceManager"/> and lets the user pick one.
    /// </summary>
    public class DeviceSelectorForm : Form
    {
        private readonly ListBox deviceListBox = new ListBox();

        private bool shouldShowSelector = true;

        /// <summary>
        /// Lists the scanners and selects the first one.
        /// </summary>
        /// <exception cref="InvalidOperationException">There is no scanner.</exception>
        public DeviceSelectorForm()
        {
            foreach (DriverProperty device in new DeviceManager().Devices)
            {
                this.deviceListBox.Items.Add(device.Name);
            }
            if (this.deviceListBox.Items.Count == 0)
            {
                throw new InvalidOperationException(Resources.String_ScannerBusy);
            }
            this.deviceListBox.SelectedIndex = 0;

            Label label = new Label();
            label.Text = "Select a scanner:";
            label.Location = new Point(12, 12);
            label.AutoSize = true;

            this.deviceListBox.Location = new Point(12, 32);
            this.deviceListBox.Size = new Size(296, 134);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(152, 180);
            okButton.Size = new Size(75, 23);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(233, 180);
            cancelButton.Size = new Size(75, 23);

            this.Text = Resources.String_AppName;
            this.ClientSize = new Size(320, 215);
            this.Controls.Add(label);
            this.Controls.Add(this.deviceListBox);
            this.Controls.Add(okButton);
            this.Controls.Add(cancelButton);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The selected scanner. Setting a name that is in the list selects it; any other name leaves the
        /// selection as it is and makes <see cref="ShouldShowSelector"/> true.
        /// </summary>
        public string SelectedDevice
        {
            get
            {
                return (string)this.deviceListBox.SelectedItem;
            }
            set
            {
                int index = String.IsNullOrEmpty(value) ? -1 : this.deviceListBox.Items.IndexOf(value);
                if (index >= 0)
                {
                    this.deviceListBox.SelectedIndex = index;
                }
                this.shouldShowSelector = index < 0;
            }
        }

        /// <summary>
        /// True when the preset scanner is empty or not in the list, so the user must choose one.
        /// </summary>
        public bool ShouldShowSelector
        {
            get
            {
                return this.shouldShowSelector;
            }
        }
    }
}
