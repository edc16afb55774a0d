/*
 * Opens a modal file dialog that lists image files first and returns the chosen path. If the user
 * cancels, the incoming value is passed back unchanged.
 */
namespace Ralnevan.Drawing.Base
{
  using System;
  using System.ComponentModel;
  using System.Drawing.Design;
  using System.Windows.Forms.Design;
  using System.Windows.Forms;

  internal class FilteredFileNameEditor : System.Drawing.Design.UITypeEditor
  {

    /// <summary>
    /// The dialog lives as long as the editor instance and is reused, so settings persist between
    /// edits.
    /// </summary>
    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {

      // Preselects the current value so the dialog opens on the existing file name.
      if (value != null)
      {
        ofd.FileName = value.ToString();
      }

      // Set filter for file extension

      ofd.RestoreDirectory = true;
      // The filter string holds label|patterns pairs: the first pair lists image extensions, the
      // second lists all files.
      ofd.Filter = "Image File|*.bmp;*.jpg;*.jpeg;*.png;*.gif|All Files|*.*";

      // Display OpenFileDialog by calling ShowDialog method 
      DialogResult result = ofd.ShowDialog();

      // Return the selected file name
      if (result == DialogResult.OK) return ofd.FileName;

      // On cancel, the base UITypeEditor returns the value it was given.
      return base.EditValue(context, provider, value);
    }
  }

}
