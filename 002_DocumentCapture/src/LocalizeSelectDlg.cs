/*
 * A modal language picker that lists every specific culture by display name and preselects the
 * current UI culture. Each change of selection is stored in cul at once, so the caller should
 * check for DialogResult.OK before using it. The OK button is also the accept button, so Enter
 * closes the dialog with OK.
 */
using System.Globalization;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Lets the user pick the UI language; <see cref="cul"/> holds the choice.
    /// </summary>
    public class LocalizeSelectDlg : Form
    {
        public CultureInfo cul = CultureInfo.CurrentUICulture;

        public LocalizeSelectDlg()
        {
            ComboBox cultures = new ComboBox();
            cultures.Dock = DockStyle.Top;
            cultures.DropDownStyle = ComboBoxStyle.DropDownList;
            cultures.DisplayMember = "DisplayName";
            cultures.Items.AddRange(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
            cultures.SelectedItem = this.cul;
            cultures.SelectedIndexChanged += delegate { this.cul = (CultureInfo)cultures.SelectedItem; };
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.DialogResult = DialogResult.OK;
            this.AcceptButton = ok;
            this.Controls.Add(cultures);
            this.Controls.Add(ok);
            this.ClientSize = new System.Drawing.Size(300, 60);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
        }
    }
}
