/*
 * Holds one shared dialog scale factor, starting at 1.0, and raises PropertyChanged when it is set
 * so bound dialogs can resize.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalnoDex.Common.Services;

public class ModalDialogScaleService : INotifyPropertyChanged
{
    private double _scale = 1.0;

    public static ModalDialogScaleService Current { get; } = new ModalDialogScaleService();

    public double Scale
    {
        get => _scale;
        set
        {
            // Unlike SetField, this setter raises PropertyChanged even when the value does not
            // change.
            _scale = value;
            OnPropertyChanged(nameof(Scale));
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns and notifies only when the value differs under the default equality comparer, and
    /// returns whether it changed.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
