/*
 * Lets the user choose a printer, a copy count, fit to page and copy confirmation for a print
 * action, then writes those choices back onto a PrintActionImpl. The constructor builds the
 * controls and fills the printer list once. ShowSetting loads values into the controls from
 * SelectedAction, or from a new PrintActionImpl when SelectedAction is not one. It then shows the
 * form modally and, only on OK, copies the controls back and sets SelectedAction. On Cancel, both
 * SelectedAction and the action it held stay as they were.
 */
namespace PrintActionUI
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using Mivolix.Action;
    using Mivolix.Action.Print;

    /// <summary>
    /// The print settings shown before printing: printer, copies, fit to page and whether to
    /// confirm the copies when printing.
    /// </summary>
    internal class PrintRunnerForm : Form, IActionRunnerUI
    {
        private readonly ComboBox printerComboBox = new ComboBox();
        private readonly NumericUpDown copiesUpDown = new NumericUpDown();
        private readonly CheckBox fitToPageCheckBox = new CheckBox();
        private readonly CheckBox confirmationCheckBox = new CheckBox();
        private readonly Button okButton = new Button();
        private readonly Button cancelButton = new Button();

        public PrintRunnerForm()
        {
            Label printerLabel = new Label();
            printerLabel.Text = "Printer:";
            printerLabel.AutoSize = true;
            printerLabel.Location = new Point(12, 15);

            // DropDownList allows only listed printer names, so the SelectedItem read after OK is
            // either an installed printer or null.
            this.printerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.printerComboBox.Location = new Point(90, 12);
            this.printerComboBox.Width = 230;
            // The printer list is read only here, so a printer installed while the form exists
            // does not appear.
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                this.printerComboBox.Items.Add(printer);
            }

            Label copiesLabel = new Label();
            copiesLabel.Text = "Copies:";
            copiesLabel.AutoSize = true;
            copiesLabel.Location = new Point(12, 47);

            this.copiesUpDown.Location = new Point(90, 44);
            this.copiesUpDown.Width = 70;
            this.copiesUpDown.Minimum = 1;
            // This uses the same upper bound as PrintCountForm, so a count chosen here stays valid
            // when it is confirmed there.
            this.copiesUpDown.Maximum = PrintActionImpl.MaxCopies;

            this.fitToPageCheckBox.Text = "Fit to page";
            this.fitToPageCheckBox.AutoSize = true;
            this.fitToPageCheckBox.Location = new Point(12, 78);

            this.confirmationCheckBox.Text = "Confirm the number of copies when printing";
            this.confirmationCheckBox.AutoSize = true;
            this.confirmationCheckBox.Location = new Point(12, 104);

            this.okButton.Text = "OK";
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(164, 140);

            this.cancelButton.Text = "Cancel";
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(245, 140);

            this.Text = "Print";
            this.ClientSize = new Size(332, 175);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.Controls.AddRange(new Control[] { printerLabel, this.printerComboBox, copiesLabel, this.copiesUpDown, this.fitToPageCheckBox, this.confirmationCheckBox, this.okButton, this.cancelButton });
        }

        /// <summary>
        /// The action the form starts from; after OK, the configured print action.
        /// </summary>
        public IAction SelectedAction { get; set; }

        /// <summary>
        /// Shows the settings of SelectedAction (or the defaults of a new print action) and, on
        /// OK, writes them to SelectedAction, which is a new print action when none was given.
        /// </summary>
        public DialogResult ShowSetting(IWin32Window owner)
        {
            PrintActionImpl action = this.SelectedAction as PrintActionImpl;
            // A SelectedAction of another type is treated like no action: the form shows
            // new-action defaults, and OK replaces SelectedAction with that new action.
            PrintActionImpl start = action ?? new PrintActionImpl();

            // A saved printer that is gone falls back to the default printer, then to the first.
            this.printerComboBox.SelectedItem = start.Name;
            // A name that is not in the list leaves SelectedIndex at -1, which is how a missing
            // printer is detected here.
            if (this.printerComboBox.SelectedIndex < 0)
            {
                this.printerComboBox.SelectedItem = new PrinterSettings().PrinterName;
            }

            // With no installed printers nothing is selected, and on OK the action's Name becomes
            // null.
            if (this.printerComboBox.SelectedIndex < 0 && this.printerComboBox.Items.Count > 0)
            {
                this.printerComboBox.SelectedIndex = 0;
            }

            // The value is clamped because NumericUpDown.Value throws outside Minimum..Maximum;
            // for example, a saved count of 0 shows as 1 and 5000 shows as 1000.
            this.copiesUpDown.Value = Math.Max(1, Math.Min(PrintActionImpl.MaxCopies, start.Copies));
            this.fitToPageCheckBox.Checked = start.FitToPageCheck;
            this.confirmationCheckBox.Checked = start.ShowConfirmationScreen;

            DialogResult result = this.ShowDialog(owner);
            if (result == DialogResult.OK)
            {
                // This is null when no printer could be selected.
                string printer = this.printerComboBox.SelectedItem as string;

                // Saved driver settings belong to one printer only.
                if (start.Name != printer)
                {
                    start.DeviceRawData = null;
                }

                // Name is overwritten only after the comparison above, which needs the previously
                // saved printer name.
                start.Name = printer;
                start.Copies = (int)this.copiesUpDown.Value;
                start.FitToPageCheck = this.fitToPageCheckBox.Checked;
                start.ShowConfirmationScreen = this.confirmationCheckBox.Checked;
                // For an existing action this is the same object, already changed in place; for a
                // new one, this is how it reaches the caller.
                this.SelectedAction = start;
            }

            return result;
        }
    }
}
