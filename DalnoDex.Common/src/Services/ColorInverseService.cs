/*
 * Switches every open WPF window between normal colours and a colour-inverting shader effect,
 * following a single shared ColorStyle. Setting ColorStyle applies the effect through Update and
 * then raises PropertyChanged. Only windows open at the time of the call are affected, so windows
 * opened later need another Update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using DalnoDex.Core.Annotations;
using DalnoDex.Core.Models;
using DalnoDex.Common.Shaders;

namespace DalnoDex.Common.Services;

public class ColorInverseService : INotifyPropertyChanged
{
    private ColorStyles _colorStyle;
    public static ColorInverseService Current { get; } = new ColorInverseService();

    public ColorStyles ColorStyle
    {
        get => _colorStyle;
        set
        {
            // Setting the same style again does nothing, so the windows are not reapplied and no
            // change is raised.
            if (value == _colorStyle)
            {
                return;
            }
            _colorStyle = value;
            Update();
            OnPropertyChanged(nameof(ColorStyle));
        }
    }

    public bool Enabled { get; set; }

    public static ColorStyles GetCurrentColorStyle()
    {
        return Current.ColorStyle;
    }

    /// <summary>
    /// Only Normal and Inverse are handled. Any other ColorStyles value leaves the current window
    /// effects as they are.
    /// </summary>
    public static void Update()
    {
        if (Current.ColorStyle == ColorStyles.Normal)
        {
            Current.ForceNormal();
        }
        else if (Current.ColorStyle == ColorStyles.Inverse)
        {
            Current.ForceInverse();
        }
    }

    public void ForceNormal()
    {
        // MainWindow is set separately and then again through Windows, and the null-forgiving
        // operator means a missing main window throws.
        Application.Current.MainWindow!.Effect = null;
        foreach (Window w in Application.Current.Windows)
        {
            w.Effect = null;
        }
    }

    private void ForceInverse()
    {
        Application.Current.MainWindow!.Effect = new InvertEffect();
        foreach (Window w in Application.Current.Windows)
        {
            // Each window gets its own InvertEffect instance.
            w.Effect = new InvertEffect();
        }
    }

    /// <summary>
    /// Removes every merged resource dictionary whose Source contains "Colors.Normal". The matches
    /// are collected first because removing items from MergedDictionaries while enumerating it
    /// would throw.
    /// </summary>
    public void Clear()
    {
        var deleted = new List<ResourceDictionary>();
        foreach (var rd in Application.Current.Resources.MergedDictionaries)
        {
            if (rd.Source.ToString().Contains("Colors.Normal"))
            {
                deleted.Add(rd);
            }
        }

        foreach (var rd in deleted)
        {
            Application.Current.Resources.MergedDictionaries.Remove(rd);
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
