/*
 * Gives string properties a design-time drop-down editor. EditValue opens an
 * ExpressionEditorControl through the editor service, and that control's Done event closes the
 * drop-down.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;

namespace CyveDex.Logic.Expressions.Design
{
    public class ExpressionEditor : UITypeEditor
    {
		/// <summary>
		/// Kept in a field so the Done handler can close the drop-down that EditValue opened.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;  
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
			string expr = value as string;
			object ret = value;
			
			// Non-string values, or a missing provider, are returned unchanged.
			if(expr != null && provider != null) 
            {
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService)); 
				if(edSvc != null) 
                {     
					ExpressionEditorControl edControl = new ExpressionEditorControl();
					edControl.Expression = expr;
					edControl.Done += new ExpressionEditorControl.DoneEventHandler(Done);
					// Blocks until the drop-down closes, so the expression read next is the edited
					// one.
					edSvc.DropDownControl(edControl);
					ret = edControl.Expression;
					edControl.Dispose();
				} 
			}
			return ret;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		private void Done(object sender, EventArgs e)
		{
			if(edSvc != null) 
            {
				edSvc.CloseDropDown();
			}
		}
    }
}
