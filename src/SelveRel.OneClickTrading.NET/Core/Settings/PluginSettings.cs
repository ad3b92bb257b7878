/*
 * Holds the per-plugin window and trading preferences that Configuration stores in
 * DefaultPluginSettings and in LstPluginSettings. New settings are filled by InitDefault. Settings
 * read from the XML file go through InitAfterLoad, which gives defaults to nullable flags absent
 * from the file and repairs an empty volume list or an out-of-range scale. InitFrom and Clone copy
 * every property between instances and share the ArVolume array rather than copying it.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Interop;

namespace SelveRel.OneClickTrading.NET.Core.Settings
{
    public class PluginSettings : ICloneable
    {
        #region Properties

        /// <summary>
        /// Объём.
        /// </summary>
        public double Volume { get; set; }

        /// <summary>
        /// Holds the preset volumes offered to the user. It is a public field, not a property, and
        /// InitAfterLoad replaces it with the eight built-in values when it is null or empty.
        /// </summary>
        public decimal[] ArVolume;

        /// <summary>
        /// Иниц.св-во окна. Показывать ли Level2 в плагине
        /// </summary>
        public bool IsLevel2Visible { get; set; }

        /// <summary>
        /// Иниц.св-во окна. Показывать ли pending order в плагине
        /// </summary>
        public bool IsPendingOrdersVisible { get; set; }

        /// <summary>
        /// Иниц.св-во окна. Нужно ли пользователю подтверждать операции при закрытии всех позиций или при закрытии позиции клавиатурой
        /// </summary>
        public bool IsConfirmUserAction { get; set; }

        public bool IsVwapOn { get; set; }

        public bool IsVolumeInMio { get; set; }

        public double StopLoss { get; set; }
        public double TakeProfit { get; set; }

        public bool IsDocked { get; set; }

        public int Transparency { get; set; }

        public decimal MainFormScale { get; set; }
        /// <summary>
        /// InitAfterLoad replaces a null value here with false.
        /// </summary>
        public bool? IsAlwaysOnTop { get; set; }

        /// <summary>
        /// Иниц.св-во окна. Положение левого верхнего угла окна плагина,
        /// если параметры плагина IsDocked == false и IsAlwaysOnTop == true
        /// </summary>
        public int? FloatingWndLeft { get; set; }
        /// <summary>
        /// Null in both coordinates means no stored floating position; InitDefault clears both.
        /// </summary>
        public int? FloatingWndTop { get; set; }

        /// <summary>
        /// Иниц. настр. отображения графика для плагина (для изменения на день)
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// Null means no stored timeframe; InitAfterLoad leaves it null.
        /// </summary>
        public int? TimeFrame { get; set; }



        /// <summary>
        /// Сервер демо или реал
        /// </summary>
        public string AccountServer { get; set; }

        public bool? IsMarginVisible { get; set; }
        public bool? IsShowErrorMessage { get; set; }

        /// <summary>
        /// ConfigurationLoader.IsWriteFIXLogs reads this flag from the default plugin settings
        /// only.
        /// </summary>
        public bool? IsWriteFIXLogs { get; set; }

        /// <summary>
        /// Null means no stored height; InitAfterLoad does not replace it.
        /// </summary>
        public double? Level2ControlHeight { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets every property to its starting value. ConfigurationLoader calls this only when a
        /// loaded configuration has no default plugin settings.
        /// </summary>
        public void InitDefault()
        {
            this.Volume = 0.1;
            this.ArVolume = this.GetDefaultVolumes();

            this.IsLevel2Visible = true;
            this.IsPendingOrdersVisible = true;
            this.IsConfirmUserAction = true;
            this.IsVwapOn = false;
            this.IsVolumeInMio = false;
            this.StopLoss = 0;
            this.TakeProfit = 0;

            this.IsDocked = true;
            this.Transparency = 100;
            this.MainFormScale = 1;
            this.IsAlwaysOnTop = false;
            this.IsShowErrorMessage = true;
            this.IsWriteFIXLogs = false;

            this.FloatingWndLeft = null;
            this.FloatingWndTop = null;

            this.Symbol = string.Empty;
            this.TimeFrame = null;
            
            this.AccountServer = string.Empty;
            this.Level2ControlHeight = null;

            this.IsMarginVisible = true;
    }

        /// <summary>
        /// Runs after deserialization. Null flags get their InitDefault values: IsAlwaysOnTop
        /// false, IsShowErrorMessage true, IsWriteFIXLogs false and IsMarginVisible true. Non-null
        /// values are left as they are.
        /// </summary>
        public void InitAfterLoad()
        {
            this.IsAlwaysOnTop = (this.IsAlwaysOnTop != null) ? (bool)this.IsAlwaysOnTop : false;
            this.IsShowErrorMessage = (this.IsShowErrorMessage != null) ? (bool)this.IsShowErrorMessage : true;
            this.IsWriteFIXLogs = (this.IsWriteFIXLogs != null) ? (bool)this.IsWriteFIXLogs : false;
            this.IsMarginVisible = this.IsMarginVisible != null ? (bool)IsMarginVisible : true;

            if (this.ArVolume == null || this.ArVolume.Length < 1 )
            {
                this.ArVolume = this.GetDefaultVolumes();
            }

            // The scale must lie between 0.5 and 2 inclusive. Any other value is reset to 1,
            // including the 0 left when the file lacks this element; for example, 2.5 becomes 1
            // while 1.5 stays.
            if (this.MainFormScale < 0.5m || this.MainFormScale > 2)
            {
                this.MainFormScale = 1;
            }
        }

        /// <summary>
        /// Copies every property from settings and ignores a null argument. ArVolume is assigned by
        /// reference, so both instances share one array afterwards.
        /// </summary>
        public void InitFrom(PluginSettings settings)
        {
            if (settings == null)
            {
                return;
            }           

            this.Volume = settings.Volume;
            this.ArVolume = settings.ArVolume;

            this.IsLevel2Visible = settings.IsLevel2Visible;
            this.IsPendingOrdersVisible = settings.IsPendingOrdersVisible;			
            this.IsConfirmUserAction = settings.IsConfirmUserAction;
            this.IsVwapOn = settings.IsVwapOn;
            this.IsVolumeInMio = settings.IsVolumeInMio;
            this.StopLoss = settings.StopLoss;
            this.TakeProfit = settings.TakeProfit;

            this.IsDocked = settings.IsDocked;
            this.Transparency = settings.Transparency;
            this.MainFormScale = settings.MainFormScale;
            this.IsAlwaysOnTop = settings.IsAlwaysOnTop;
            this.IsShowErrorMessage = settings.IsShowErrorMessage;
            this.IsWriteFIXLogs = settings.IsWriteFIXLogs;
            
            this.FloatingWndLeft = settings.FloatingWndLeft;
            this.FloatingWndTop = settings.FloatingWndTop;

            this.Symbol = settings.Symbol;
            this.TimeFrame = settings.TimeFrame;
            
            this.AccountServer = settings.AccountServer;
            this.Level2ControlHeight = settings.Level2ControlHeight;
            this.IsMarginVisible = settings.IsMarginVisible;
        }

        #region ICloneable Members

        /// <summary>
        /// Makes a shallow copy: values and strings are copied, but ArVolume refers to the same
        /// array, so changing its elements affects both instances.
        /// </summary>
        public object Clone()
        {
            var obj = new PluginSettings()
            {
                Volume = this.Volume,
                ArVolume = this.ArVolume,

                IsLevel2Visible = this.IsLevel2Visible,
                IsPendingOrdersVisible = this.IsPendingOrdersVisible,
                IsConfirmUserAction = this.IsConfirmUserAction,
                IsVwapOn = this.IsVwapOn,
                IsVolumeInMio = this.IsVolumeInMio,
                StopLoss = this.StopLoss,
                TakeProfit = this.TakeProfit,

                IsDocked = this.IsDocked,
                Transparency = this.Transparency,
                MainFormScale = this.MainFormScale,
                IsAlwaysOnTop = this.IsAlwaysOnTop,
                IsShowErrorMessage = this.IsShowErrorMessage,
                IsWriteFIXLogs = this.IsWriteFIXLogs,
                
                FloatingWndLeft = this.FloatingWndLeft,
                FloatingWndTop = this.FloatingWndTop,

                Symbol = this.Symbol,
                TimeFrame = this.TimeFrame,            
                
                AccountServer = this.AccountServer,
                IsMarginVisible = this.IsMarginVisible,
                Level2ControlHeight = this.Level2ControlHeight,                
            };
            return obj;
        }

        #endregion

        /// <summary>
        /// Returns a new array on each call, so instances given defaults do not share one list.
        /// </summary>
        private decimal[] GetDefaultVolumes()
        {
            return new decimal[] {0.1m, 0.2m, 0.3m, 0.5m,  1m, 2m,  5m, 10m };
        }

        #endregion Methods
    }
}
