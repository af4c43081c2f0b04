// Stand-in for the host's plug-in dialog framework (Tekla.Structures.Dialog): bound controls, Apply/Modify, OK/Cancel and Save/Load panels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tekla.Structures.Dialog
{
    public class StructuresExtender
    {
        internal class Binding
        {
            internal string AttributeName;
            internal string AttributeTypeName;
            internal string BindPropertyName;
            internal bool IsFilter;
        }

        internal readonly Dictionary<Control, Binding> Bindings = new Dictionary<Control, Binding>();

        internal Binding Of(Control control)
        {
            Binding binding;
            if (!Bindings.TryGetValue(control, out binding))
                Bindings[control] = binding = new Binding();
            return binding;
        }

        public void SetAttributeName(Control control, string name) { Of(control).AttributeName = name; }
        public void SetAttributeTypeName(Control control, string typeName) { Of(control).AttributeTypeName = typeName; }
        public void SetBindPropertyName(Control control, string propertyName) { Of(control).BindPropertyName = propertyName; }
        public void SetIsFilter(Control control, bool isFilter) { Of(control).IsFilter = isFilter; }
    }

    public class PluginFormBase : Form
    {
        protected StructuresExtender structuresExtender = new StructuresExtender();
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        /// <summary>The host's side of Modify: receives the attribute values (set by PluginHost).</summary>
        internal Action<Dictionary<string, object>> Host;

        /// <summary>Collects the bound controls' values; an unchecked filter check box leaves its attribute out.</summary>
        public bool Apply()
        {
            mValues.Clear();
            var bound = structuresExtender.Bindings.Where(b => b.Value.AttributeName != null && b.Value.BindPropertyName != null).ToList();
            var off = bound.Where(b => b.Value.IsFilter && !(bool)Property(b.Key, b.Value)).Select(b => b.Value.AttributeName).ToList();
            foreach (var binding in bound)
                if (!binding.Value.IsFilter && !off.Contains(binding.Value.AttributeName))
                    mValues[binding.Value.AttributeName] = Property(binding.Key, binding.Value);
            return true;
        }

        /// <summary>Hands the applied values to the host, which runs the plug-in with them.</summary>
        public bool Modify()
        {
            // In Tekla Structures, Modify applies the dialog's values to the plug-in objects
            // selected in the model; this stub only hands a copy of the applied values to Host,
            // does nothing when Host is unset, and returns true either way.
            if (Host != null)
                Host(new Dictionary<string, object>(mValues));
            return true;
        }

        /// <summary>Sets the control's bound property and the attribute's value.</summary>
        public void SetAttributeValue(Control control, object value)
        {
            StructuresExtender.Binding binding = structuresExtender.Of(control);
            control.GetType().GetProperty(binding.BindPropertyName).SetValue(control, value);
            mValues[binding.AttributeName] = value;
        }

        private static object Property(Control control, StructuresExtender.Binding binding)
        {
            return control.GetType().GetProperty(binding.BindPropertyName).GetValue(control);
        }
    }
}

namespace Tekla.Structures.Dialog.UIControls
{
    public class OkCancel : UserControl
    {
        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;

        public OkCancel()
        {
            var ok = new Button { Name = "okButton", Text = "OK" };
            var cancel = new Button { Name = "cancelButton", Text = "Cancel" };
            ok.Click += (s, e) => { if (OkClicked != null) OkClicked(this, e); };
            cancel.Click += (s, e) => { if (CancelClicked != null) CancelClicked(this, e); };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            Controls.Add(panel);
        }
    }

    /// <summary>A plain panel holding the properties the dialogs set.</summary>
    public class SaveLoad : UserControl
    {
        /// <summary>
        /// The Tekla Structures panel has buttons and a list for saving and loading attribute
        /// files; this stub draws nothing and only stores these three properties.
        /// </summary>
        public string HelpKeyword { get; set; }
        public string HelpUrl { get; set; }
        public string SaveAsText { get; set; }
    }
}
