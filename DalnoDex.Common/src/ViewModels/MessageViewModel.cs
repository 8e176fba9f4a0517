/*
 * Holds a message and an optional title for a message view. TitleVisibility follows Title,
 * collapsing when it is null or empty.
 */
using Livet;
using Reactive.Bindings;
using System.Reactive.Linq;
using System.Windows;

namespace DalnoDex.Common.ViewModels
{
    public class MessageViewModel : ViewModel
    {
        public ReactiveProperty<string> Message { get; private set; }

        public ReactiveProperty<string> Title { get; private set; }

        public ReactiveProperty<Visibility> TitleVisibility { get; private set; }

        public MessageViewModel()
        {
            Message = new ReactiveProperty<string>("");
            Title = new ReactiveProperty<string>();
            // Title starts null, so the title area starts collapsed until a non-empty title is
            // set.
            TitleVisibility = Title.Select(x => !string.IsNullOrEmpty(x) ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty();
        }

        public void Initialize()
        {

        }
    }
}
