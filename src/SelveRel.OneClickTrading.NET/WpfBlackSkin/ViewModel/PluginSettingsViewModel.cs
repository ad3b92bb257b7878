/*
 * Adapts a PluginSettings object for WPF data binding. Each property reads from and writes
 * straight to that object, and each setter raises a change notification. Transparency and main
 * form scale are also copied into the ChartDataModel when set. Nullable flags are shown as plain
 * booleans with a fixed default when unset. When the form view model raises NeedsToUpdateAll,
 * UpdateAll re-announces every property so that bound controls read their values again.
 */
using System;
using SelveRel.OneClickTrading.NET.Core.Settings;
using SelveRel.OneClickTrading.NET.ChartModel;
using System.Windows;
using SelveRel.OneClickTrading.NET.Core;
using System.Windows.Controls;
using SelveRel.OneClickTrading.NET.WpfBlackSkin.View;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    class PluginSettingsViewModel : ViewModelBase
    {
        private PluginSettings _ps;
        private ChartDataModel _dm;
        private PluginSettingsFormViewModel _formVM;

        internal PluginSettingsViewModel(PluginSettings ps, PluginSettingsFormViewModel formVM, ChartDataModel dm)
        {
            _ps = ps; _formVM = formVM; _dm = dm;
            // Lets the form view model trigger a full binding refresh of this view model.
            _formVM.NeedsToUpdateAll += UpdateAll;
        }

        #region Properties

        public string Volume
        {
            get
            {
                return _ps.Volume.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double volume;
                // Parses with invariant culture and Float style, which allows no thousands
                // separator. So "1.5" stores 1.5, but "1,5", "0" and "-2" leave the old volume in
                // place. The notification below is raised either way, so a rejected entry makes
                // the bound control show the stored value again.
                if (Double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out volume) && volume > 0)
                    _ps.Volume = volume;
                OnPropertyChanged("Volume");
            }
        }

        public bool IsLevel2Visible
        {
            get
            {
                return _ps.IsLevel2Visible;
            }
            set
            {
                _ps.IsLevel2Visible = value;
                OnPropertyChanged("IsLevel2Visible");
            }
        }

        public bool IsPendingOrdersVisible
        {
            get
            {
                return _ps.IsPendingOrdersVisible;
            }
            set
            {
                _ps.IsPendingOrdersVisible = value;
                OnPropertyChanged("IsPendingOrdersVisible");
            }
        }

        public bool IsMarginVisible
        {
            get
            {
                // An unset margin flag counts as visible.
                return _ps.IsMarginVisible != null ? (bool)_ps.IsMarginVisible : true;
            }
            set
            {
                _ps.IsMarginVisible = value;
                OnPropertyChanged("IsMarginVisible");
            }
        }

        public bool IsConfirmUserAction
        {
            get
            {
                return _ps.IsConfirmUserAction;
            }
            set
            {
                _ps.IsConfirmUserAction = value;
                OnPropertyChanged("IsConfirmUserAction");
            }
        }

        public bool IsVwapOn
        {
            get
            {
                return _ps.IsVwapOn;
            }
            set
            {
                _ps.IsVwapOn = value;
                OnPropertyChanged("IsVwapOn");
            }
        }

        public bool IsVolumeInMio
        {
            get
            {
                return _ps.IsVolumeInMio;
            }
            set
            {
                _ps.IsVolumeInMio = value;
                OnPropertyChanged("IsVolumeInMio");
            }
        }

        public decimal StopLoss
        {
            get
            {
                // The explicit double-to-decimal conversion throws OverflowException if the stored
                // value is NaN, infinite or outside decimal range.
                return (decimal)_ps.StopLoss;
            }
            set
            {
                _ps.StopLoss = (double)value;
                OnPropertyChanged("StopLoss");
            }
        }

        public decimal TakeProfit
        {
            get
            {
                return (decimal)_ps.TakeProfit;
            }
            set
            {
                _ps.TakeProfit = (double)value;
                OnPropertyChanged("TakeProfit");
            }
        }

        public bool IsDocked
        {
            get
            {
                return _ps.IsDocked;
            }
            set
            {
                _ps.IsDocked = value;
                OnPropertyChanged("IsDocked");
            }
        }

        public bool IsAlwaysOnTop
        {
            get
            {
                // An unset always-on-top flag counts as off, unlike the other nullable flags,
                // which default to on.
                return _ps.IsAlwaysOnTop == null ? false : (bool)_ps.IsAlwaysOnTop;
            }
            set
            {
                _ps.IsAlwaysOnTop = value;
                OnPropertyChanged("IsAlwaysOnTop");
            }
        }

        public bool IsShowErrorMessage
        {
            get
            {
                // An unset flag means error messages are shown.
                return _ps.IsShowErrorMessage != null ? (bool)_ps.IsShowErrorMessage : true;
            }
            set
            {
                _ps.IsShowErrorMessage = value;
                OnPropertyChanged("IsShowErrorMessage");
            }
        }

        public bool IsWriteFIXLogs
        {
            get
            {
                // An unset flag means FIX logs are written.
                return _ps.IsWriteFIXLogs != null ? (bool)_ps.IsWriteFIXLogs : true;
            }
            set
            {
                _ps.IsWriteFIXLogs = value;
                OnPropertyChanged("IsWriteFIXLogs");
            }
        }

        public decimal Transparency
        {
            get
            {
                return _ps.Transparency;
            }
            set
            {
                // The setting holds an int, so the value is rounded first. Math.Round on decimal
                // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. The rounded value,
                // not the raw input, is then copied to the chart model.
                _ps.Transparency = (int)Math.Round(value);
                _dm.Transparency = _ps.Transparency;
                OnPropertyChanged("Transparency");
            }
        }

        public decimal mainFormScale
        {
            get
            {
                return _ps.MainFormScale;
            }
            set
            {
                // Keeps two decimals, so 1.256 is stored as 1.26. The stored value is then
                // mirrored into the chart model.
                _ps.MainFormScale = Math.Round(value, 2);
                _dm.MainFormScale = _ps.MainFormScale;
                OnPropertyChanged("mainFormScale");
                // The percentage text is derived from the scale, so its binding must be notified
                // as well.
                OnPropertyChanged("mainFormScaleToStr");
            }
        }

        public string mainFormScaleToStr
        {
            get
            {
                // Converts the scale factor to a whole percentage: 1.25 gives Math.Round(125.00),
                // which is "125%".
                return string.Format("{0}%", Math.Round(_ps.MainFormScale * 100));
            }
        }

        #endregion

        /// <summary>
        /// Only raises notifications and writes nothing, so bound controls re-read values already
        /// held in the settings object. The names must match the property names exactly, including
        /// the lower-case mainFormScale pair.
        /// </summary>
        public void UpdateAll()
        {
            OnPropertyChanged("Volume");
            OnPropertyChanged("IsLevel2Visible");
            OnPropertyChanged("IsPendingOrdersVisible");
            OnPropertyChanged("IsMarginVisible");
            OnPropertyChanged("IsConfirmUserAction");
            OnPropertyChanged("IsVwapOn");
            OnPropertyChanged("IsVolumeInMio");
            OnPropertyChanged("StopLoss");
            OnPropertyChanged("TakeProfit");
            OnPropertyChanged("IsDocked");
            OnPropertyChanged("IsAlwaysOnTop");
            OnPropertyChanged("IsShowErrorMessage");
            OnPropertyChanged("IsWriteFIXLogs");
            OnPropertyChanged("Transparency");
            OnPropertyChanged("mainFormScale");
            OnPropertyChanged("mainFormScaleToStr");
        }
    }
}
