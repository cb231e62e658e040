/*
 * A user control whose constructor builds its UI from the paired XAML markup.
 */
using Avalonia.Controls;

namespace PelveTor.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Without this call the control shows no content from its markup.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
