/*
 * Checks that Expression is refused without a saved key and that LicenceForm writes the typed key
 * to the registry on OK only. Show drives the modal dialog from its Shown event, which types into
 * the text box and clicks the button named in the button field.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

using CyveDex.Logic.Expressions;
using Xunit;

namespace CyveDex.Tests
{
	public class LicenceTests
	{
		private const string ComponentKey = "SOFTWARE\\ZENLETRA Dordano\\CyveDex.Tests.Component";

		private LicenceForm form;
		private string button;

		private static void MakeExpression()
		{
			new Expression();
		}

		[Fact]
		public void ExpressionIsRefusedWithoutTheSavedKey()
		{
			// A plain LicenseContext holds no saved key for Expression, replacing the one
			// ExpressionTest sets.
			LicenseManager.CurrentContext = new LicenseContext();
			Assert.Throws<LicenseException>(new Action(MakeExpression));
		}

		[Fact]
		public void LicenceFormStoresTheTypedKeyOnOkOnly()
		{
			// With false, a missing key is no error, so the test starts without the key.
			Registry.LocalMachine.DeleteSubKeyTree(ComponentKey, false);
			Assert.Equal(DialogResult.Cancel, Show("Cancel"));
			// Cancel has no Click handler, so nothing is written.
			Assert.Null(Registry.LocalMachine.OpenSubKey(ComponentKey));
			Assert.Equal(DialogResult.OK, Show("OK"));
			Assert.Equal("typed key", Registry.LocalMachine.OpenSubKey(ComponentKey).GetValue("RegKey"));
			Registry.LocalMachine.DeleteSubKeyTree(ComponentKey);
		}

		/// <summary>
		/// Show the dialog, type a key and click the named button.
		/// </summary>
		private DialogResult Show(string buttonText)
		{
			button = buttonText;
			form = new LicenceForm("CyveDex.Tests.Component");
			form.Shown += new EventHandler(TypeAndClick);
			return form.ShowDialog();
		}

		private void TypeAndClick(object sender, EventArgs e)
		{
			foreach(Control control in form.Controls)
			{
				if(control is TextBox)
					control.Text = "typed key";
			}
			foreach(Control control in form.Controls)
			{
				if(control is Button && control.Text==button)
					((Button)control).PerformClick();
			}
			// A button that fails to end the dialog must not hang the test.
			if(form.DialogResult==DialogResult.None)
				form.Close();
		}
	}
}
