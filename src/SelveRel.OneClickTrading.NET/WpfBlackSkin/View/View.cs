// PluginSettingsViewModel.cs imports this namespace; nothing of the plug-in's is declared in it.
namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.View
{
}
