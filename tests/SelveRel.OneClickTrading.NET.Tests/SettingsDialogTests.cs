/*
 * Builds the settings dialog's view models over a live panel's ChartDataModel, in the same way
 * PluginSettingsWnd would. Edits are checked both on the defaults model and on the panel itself,
 * because look settings apply at once and Cancel must restore them. The connection test depends on
 * the fixture's service values, port 5001 and depth 5.
 */
using System.Collections.Generic;
using SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel;
using Xunit;

namespace SelveRel.OneClickTrading.NET.Tests
{
    /// <summary>
    /// The settings dialog's view models as PluginSettingsWnd builds them for a panel.
    /// </summary>
    [Collection("stand")]
    public class SettingsDialogTests
    {
        private readonly Stand _stand;

        public SettingsDialogTests(Stand stand)
        {
            _stand = stand;
        }

        [Fact]
        public void Defaults_TakeOnlyValidValues_ShowLive_AndCancelRestoresTheLook()
        {
            using (var panel = new Panel(_stand))
            {
                var dm = panel.Dm;
                // These are the look values Cancel must bring back. By the time the view models
                // exist, the settings file's transparency of 100 has replaced the 80.
                dm.Transparency = 80;
                dm.MainFormScale = 1.2m;
                dm.ReadPluginSettingsFromFile();
                var form = new PluginSettingsFormViewModel(dm);
                var settings = new PluginSettingsViewModel(dm._defaultPluginSettingsDM, form, dm);
                Assert.Equal(100, dm.Transparency);

                string volume = settings.Volume;
                // Text that is not a number and a negative value are both rejected, and the
                // earlier text stays.
                settings.Volume = "abc";
                settings.Volume = "-1";
                Assert.Equal(volume, settings.Volume);
                // Accepted text is stored on the defaults model as the double 1.5.
                settings.Volume = "1.5";
                Assert.Equal(1.5, dm._defaultPluginSettingsDM.Volume);
                // A scale of 0.853 is shown as "85%" and applied to the panel at once as 0.85.
                settings.mainFormScale = 0.853m;
                Assert.Equal("85%", settings.mainFormScaleToStr);
                Assert.Equal(0.85m, dm.MainFormScale);
                // Transparency 45.5 reaches the panel as the whole number 46.
                settings.Transparency = 45.5m;
                Assert.Equal(46, dm.Transparency);

                // Cancel restores the transparency of 80 and the scale of 1.2 that the panel had
                // before the dialog opened.
                form.CancelCmd.Execute(null);
                Assert.Equal(80, dm.Transparency);
                Assert.Equal(1.2m, dm.MainFormScale);
            }
        }

        [Fact]
        public void DefaultUpdateFromTheServiceAndOk_ReachThePanel()
        {
            using (var panel = new Panel(_stand))
            {
                var dm = panel.Dm;
                dm.ReadPluginSettingsFromFile();
                var form = new PluginSettingsFormViewModel(dm);
                var settings = new PluginSettingsViewModel(dm._defaultPluginSettingsDM, form, dm);
                var changed = new List<string>();
                settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                // ECN demo is both present and connected because the fixture's service and trading
                // server are running.
                Assert.True(form.IsEcnDemoConnected && form.IsEcnDemoExist);

                settings.Volume = "2";
                // Default resets the volume to 0.1 and raises PropertyChanged for the look
                // properties too, among them mainFormScale.
                form.DefaultCmd.Execute(null);
                Assert.Equal(0.1, dm._defaultPluginSettingsDM.Volume);
                Assert.Contains("mainFormScale", changed);

                // Tab 1 is the ECN demo profile: the service's values replace the edited ones.
                dm.ConnectionEcnDemo.Connection.TradingPlatformPort = 1234;
                dm.ConnectionEcnDemo.MarketDepth = 1;
                form.SelectedTab = 1;
                form.UpdateConnectionCmd.Execute(null);
                Assert.Equal(5001, dm.ConnectionEcnDemo.Connection.TradingPlatformPort);
                Assert.Equal(5, dm.ConnectionEcnDemo.MarketDepth);

                bool saved = false;
                dm.SaveDefaultConfiguration += () => saved = true;
                dm.ConnectionEcnDemo.MarketDepth = 3;
                settings.IsVwapOn = true;
                // OK copies the profile's MarketDepth of 3 and the VWAP flag into the panel and
                // raises SaveDefaultConfiguration.
                form.OkCmd.Execute(null);
                Assert.Equal(3, dm.MarketDepth);
                Assert.True(dm.IsVWAP);
                Assert.True(saved);
            }
        }
    }
}
