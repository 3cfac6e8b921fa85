namespace PrintActionUI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Mivolix.Action.Print;

    /// <summary>
    /// Asks for the number of copies just before printing. PrintActionImpl loads it by name and
    /// uses TopMost, Copies, PrinterName and ShowDialog(); OK keeps Copies, anything else cancels
    /// the print.
    /// </summary>
    public class PrintCountForm : Form
    {
        private readonly Label printerLabel = new Label();
        private readonly NumericUpDown copiesUpDown = new NumericUpDown();

        public PrintCountForm()
        {
            this.printerLabel.AutoSize = true;
            this.printerLabel.Location = new Point(12, 12);

            Label copiesLabel = new Label();
            copiesLabel.Text = "Copies:";
            copiesLabel.AutoSize = true;
            copiesLabel.Location = new Point(12, 43);

            this.copiesUpDown.Location = new Point(90, 40);
            this.copiesUpDown.Width = 70;
            this.copiesUpDown.Minimum = 1;
            this.copiesUpDown.Maximum = PrintActionImpl.MaxCopies;

            Button okButton = new Button();
            okButton.Text = "Print";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(104, 80);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(185, 80);

            this.Text = "Print";
            this.ClientSize = new Size(272, 115);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Controls.AddRange(new Control[] { this.printerLabel, copiesLabel, this.copiesUpDown, okButton, cancelButton });
        }

        /// <summary>
        /// Gets or sets the number of copies, kept within 1 to 1000.
        /// </summary>
        public int Copies
        {
            get { return (int)this.copiesUpDown.Value; }
            set { this.copiesUpDown.Value = Math.Max(1, Math.Min(PrintActionImpl.MaxCopies, value)); }
        }

        /// <summary>
        /// Gets or sets the printer shown in the form.
        /// </summary>
        public string PrinterName
        {
            get { return this.printerLabel.Text; }
            set { this.printerLabel.Text = value; }
        }
    }
}
