// Stand-in for Livet's view-model messaging (package not served here): messages and the messenger that hands them on.
using System;
using System.Windows;

namespace Livet.Messaging
{
    public class InteractionMessage
    {
        public InteractionMessage(string messageKey)
        {
            MessageKey = messageKey;
        }

        public string MessageKey { get; }
    }

    public class InteractionMessageRaisedEventArgs : EventArgs
    {
        public InteractionMessageRaisedEventArgs(InteractionMessage message)
        {
            Message = message;
        }

        public InteractionMessage Message { get; }
    }

    public class InteractionMessenger
    {
        /// <summary>
        /// Views that act on messages (dialogs, window transitions) subscribe here.
        /// </summary>
        public event EventHandler<InteractionMessageRaisedEventArgs> Raised;

        public void Raise(InteractionMessage message)
        {
            Raised?.Invoke(this, new InteractionMessageRaisedEventArgs(message));
        }
    }

    public class InformationMessage : InteractionMessage
    {
        public InformationMessage(string text, string caption, MessageBoxImage image, string messageKey) : base(messageKey)
        {
            Text = text;
            Caption = caption;
            Image = image;
        }

        public InformationMessage(string text, string caption, string messageKey)
            : this(text, caption, MessageBoxImage.Information, messageKey)
        {
        }

        public string Text { get; }
        public string Caption { get; }
        public MessageBoxImage Image { get; }
    }

    public enum TransitionMode
    {
        Normal,
    }

    public class TransitionMessage : InteractionMessage
    {
        public TransitionMessage(Type windowType, ViewModel transitionViewModel, TransitionMode mode) : base(null)
        {
            WindowType = windowType;
            TransitionViewModel = transitionViewModel;
            Mode = mode;
        }

        public Type WindowType { get; }
        public ViewModel TransitionViewModel { get; }
        public TransitionMode Mode { get; }
    }
}
