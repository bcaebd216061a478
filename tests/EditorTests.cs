using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using CyveDex.Logic.Expressions.Design;
using Xunit;

namespace CyveDex.Tests
{
	/// <summary>
	/// The test is the property grid's editor service: it drops the control down in a form of
	/// its own, edits the text and clicks Done.
	/// </summary>
	public class EditorTests : IWindowsFormsEditorService, IServiceProvider
	{
		private Form dropDown;
		private bool closed;

		[Fact]
		public void EditValueReturnsTheTextEditedInTheDropDown()
		{
			ExpressionEditor editor = new ExpressionEditor();
			Assert.Equal("speed*10", editor.EditValue(null, this, "speed"));
			Assert.True(closed);
			Assert.Equal(5, editor.EditValue(null, this, 5));
		}

		public void DropDownControl(Control control)
		{
			dropDown = new Form();
			dropDown.Controls.Add(control);
			dropDown.Shown += new EventHandler(EditAndClickDone);
			dropDown.ShowDialog();
		}

		private void EditAndClickDone(object sender, EventArgs e)
		{
			ExpressionEditorControl control = (ExpressionEditorControl)dropDown.Controls[0];
			control.Expression += "*10";
			foreach(Control child in control.Controls)
			{
				if(child is Button)
					((Button)child).PerformClick();
			}
			// A Done that fails to close the drop-down must not hang the test.
			if(!closed)
				dropDown.Close();
		}

		public void CloseDropDown()
		{
			closed = true;
			dropDown.Close();
		}

		public DialogResult ShowDialog(Form dialog)
		{
			return DialogResult.None;
		}

		public object GetService(Type serviceType)
		{
			return serviceType==typeof(IWindowsFormsEditorService) ? this : null;
		}
	}
}
