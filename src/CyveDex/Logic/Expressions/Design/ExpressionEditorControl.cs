using System;
using System.Windows.Forms;

namespace CyveDex.Logic.Expressions.Design
{
	/// <summary>
	/// The drop-down that ExpressionEditor shows: the expression in a text box, and a Done button
	/// that ends the editing.
	/// </summary>
	public class ExpressionEditorControl : UserControl
	{
		/// <summary>
		/// Handles the end of editing.
		/// </summary>
		public delegate void DoneEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Raised when the Done button is clicked.
		/// </summary>
		public event DoneEventHandler Done;

		private TextBox textBox = new TextBox();

		/// <summary>
		/// The text box above the Done button.
		/// </summary>
		public ExpressionEditorControl()
		{
			Button done = new Button();
			done.Text = "Done";
			done.Dock = DockStyle.Bottom;
			done.Click += new EventHandler(done_Click);
			textBox.Dock = DockStyle.Fill;
			Controls.Add(textBox);
			Controls.Add(done);
			Height = 50;
		}

		/// <summary>
		/// The expression text being edited.
		/// </summary>
		public string Expression
		{
			get{ return textBox.Text;}
			set{ textBox.Text = value;}
		}

		private void done_Click(object sender, EventArgs e)
		{
			if(Done!=null)
				Done(this, e);
		}
	}
}
