using System;
using System.Collections.Generic;

namespace DalnoDex.Common.Services
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class CalculatorScaleService : INotifyPropertyChanged
    {
        // インスタンスプロパティを使用 BindingSource用
        public static CalculatorScaleService Current { get; } = new CalculatorScaleService();

        private double _scale = 1.0;
        public double Scale
        {
            get => _scale;
            set
            {
                // Changes smaller than 0.01 are ignored, so tiny scale jitter does not re-render
                // bound views.
                if (Math.Abs(value - _scale) < 0.01) return;
                _scale = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Not used by Scale, which has its own tolerance comparison. Exact equality here means any
        /// difference raises the notification.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
