/*
 * Holds one statement entry for binding: name, index and parent IndexItem are fixed at
 * construction, while the visual state stays settable. MarkVisibility, Border, BorderThickness,
 * BorderMargin and ButtonWidth report changes through OnPropertyChanged; Background and
 * OuterBackground are plain auto-properties and raise nothing.
 */
using DalnoDex.Core.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    public class StatementItem : INotifyPropertyChanged
    {
        public StatementItem(string name, int statementIndex, IndexItem parent)
        {
            Name = name;
            StatementIndex = statementIndex;
            Parent = parent;
            // Brush, mark and thickness start unmarked. Subclasses then overwrite them through
            // their own update.
            Background = Brushes.White;
            OuterBackground = Brushes.White;
            // These setters run OnPropertyChanged before anyone can subscribe, so the
            // null-conditional invoke simply skips them.
            MarkVisibility = Visibility.Hidden;
            BorderThickness = 1;
            // The default button width is 71.5.
            ButtonWidth = 71.5;
        }

        public string Name { get; private set; }
        public int StatementIndex { get; private set; }
        public IndexItem Parent { get; private set; }
        /// <summary>
        /// A change to either brush after binding is not pushed to the view, because no
        /// PropertyChanged is raised for it.
        /// </summary>
        public Brush Background { get; set; }
        public Brush OuterBackground { get; set; }

        private Visibility _markVisibility;
        public Visibility MarkVisibility
        {
            get => _markVisibility;
            set
            {
                // Unlike the setters below, this one always raises PropertyChanged, even when the
                // value stays the same.
                _markVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor never assigns Border, so it reads null until first set; the
        /// null-forgiving initializer only silences the nullable warning.
        /// </summary>
        private Brush _border = null!;
        public Brush Border
        {
            get => _border;
            set
            {
                // Here the comparison is done with Equals, not by reference. An equal brush that
                // is a separate instance therefore raises no notification.
                if (Equals(value, _border))
                {
                    return;
                }
                _border = value;
                OnPropertyChanged();
            }
        }

        private double _borderThickness;
        public double BorderThickness
        {
            get => _borderThickness;
            set
            {
                // Double.Equals treats NaN as equal to NaN, so setting NaN twice raises the event
                // once.
                if (value.Equals(_borderThickness))
                {
                    return;
                }
                _borderThickness = value;
                OnPropertyChanged();
            }
        }

        private Thickness _borderMargin;
        public Thickness BorderMargin
        {
            get => _borderMargin;
            set
            {
                // Thickness equality compares all four sides, so assigning new Thickness(1) over
                // an existing Thickness(1) raises nothing.
                if (value.Equals(_borderMargin))
                {
                    return;
                }
                _borderMargin = value;
                OnPropertyChanged();
            }
        }

        private double _buttonWidth;
        public double ButtonWidth
        {
            get => _buttonWidth;
            set
            {
                if (value.Equals(_buttonWidth))
                {
                    return;
                }
                _buttonWidth = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName supplies the calling setter's name, such as "ButtonWidth", so a
            // renamed property keeps notifying under its new name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
