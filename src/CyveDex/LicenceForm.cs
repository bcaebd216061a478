using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CyveDex
{
	/// <summary>
	/// Asks for the licence key of a component at design time. OK stores the typed key where the
	/// component's licence provider reads it; the provider alone judges the key.
	/// </summary>
	public class LicenceForm : Form
	{
		private string typeName;
		private TextBox keyBox = new TextBox();

		/// <summary>
		/// The dialog for the component of the given full type name.
		/// </summary>
		public LicenceForm(string typeName)
		{
			this.typeName = typeName;
			Text = "Licence";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new Size(400, 100);
			Label label = new Label();
			label.Text = "Licence key for " + typeName + ":";
			label.SetBounds(10, 10, 380, 20);
			keyBox.SetBounds(10, 35, 380, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(230, 65, 75, 25);
			ok.Click += new EventHandler(ok_Click);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(315, 65, 75, 25);
			Controls.AddRange(new Control[] { label, keyBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Store the typed key as RegKey under the component's key; the button's DialogResult then
		/// closes the dialog.
		/// </summary>
		private void ok_Click(object sender, EventArgs e)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZENLETRA Dordano\\" + typeName);
			key.SetValue("RegKey", keyBox.Text);
			key.Close();
		}
	}
}
