// Stand-in for the maker's tools library property-grid helpers (PSSToolsLibraryPropertiesHelper):
// defaults from [DefaultValue], a converter with empty text for nested objects, and file and
// folder choosers for string properties.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace PSSToolsLibraryPropertiesHelper
{
    /// <summary>
    /// Sets each writable property that has a [DefaultValue] to that value.
    /// </summary>
    public class DefaultPropertiesSetter
    {
        public DefaultPropertiesSetter()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                DefaultValueAttribute attribute = property.GetCustomAttribute<DefaultValueAttribute>();
                if (attribute != null && property.CanWrite)
                {
                    property.SetValue(this, attribute.Value);
                }
            }
        }
    }

    /// <summary>
    /// Expands the object in the grid and shows no text for it.
    /// </summary>
    public class EmptyTextConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Chooses a file; the filter is the edited object's FileSelectorTypeEditorFilter.
    /// </summary>
    public class FileSelectorTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                PropertyInfo filter = context == null || context.Instance == null ? null : context.Instance.GetType().GetProperty("FileSelectorTypeEditorFilter");
                if (filter != null)
                {
                    dialog.Filter = (string)filter.GetValue(context.Instance);
                }

                dialog.FileName = value as string;

                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : value;
            }
        }
    }

    public class FolderSelectorTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = value as string;

                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }
}
