/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
namespace SelveRel.OneClickTrading.NET.WpfBlackSkin {
    
    public partial class PluginConnectionSettingsCtrl : System.Windows.Controls.UserControl {
        
        public PluginConnectionSettingsCtrl() {
            InitializeComponent();
        }
    }
}
