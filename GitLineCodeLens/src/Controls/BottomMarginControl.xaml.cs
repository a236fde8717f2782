/*
 * A WPF user control that keeps its text and avatar bytes in a private model object, which the
 * control also uses as its data context; the two public properties write through to the model's
 * values.
 */
using GitLineCodeLens.Properties;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.Text;

namespace GitLineCodeLens.Controls
{
    /// <summary>
    /// BottomMarginControl.xaml 的交互逻辑
    /// </summary>
    public partial class BottomMarginControl : UserControl
    {
        private readonly Models.BottomMarginModel _model;

        public string Text 
        {
            get => _model.Text;
            set => _model.Text.Value = value;
        }

        public byte[] AvatarSource 
        {
            get => _model.AvatarSource;
            set => _model.AvatarSource.Value = value;
        }


        public BottomMarginControl()
        {
            // The model is created before InitializeComponent and assigned as DataContext
            // afterwards, so the properties above always find a model and the control's bindings
            // resolve against it.
            _model = new Models.BottomMarginModel();
            InitializeComponent();
            this.DataContext = _model;
        }
    }
}
