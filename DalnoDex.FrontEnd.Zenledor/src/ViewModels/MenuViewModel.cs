/*
 * Holds the menu screen's state (the user, two lists of examination items and a message) and turns
 * user actions into events for an outer handler. Logout, ClickExamination and ResetCommand each
 * raise their matching event and do nothing when none is attached. ShowReset marks the items of
 * List1 as resettable.
 */
using System;
using System.Collections.Generic;
using DalnoDex.Core.Models;
using Livet;
using Reactive.Bindings;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.FrontEnd.Zenledor.ViewModels
{
    public class MenuViewModel : ViewModel, IMenuViewModel
    {
        private User _User;
        public User User
        {
            get
            { return _User; }
            set
            {
                // Assigning the same user again raises no change notification.
                if (_User == value)
                    return;
                _User = value;
                RaisePropertyChanged("User");
            }
        }

        public MenuViewModel(User user, bool isLogoutable)
        {
            User = user;
            // The lists and the message start with a null Value until a caller assigns them.
            List1 = new ReactiveProperty<List<ExaminationListItem>>();
            List2 = new ReactiveProperty<List<ExaminationListItem>>();
            Message = new ReactiveProperty<string>();
            IsLogoutable = true;

            ResetCommand.Subscribe(x =>
            {
                // The command parameter is cast to ExaminationListItem, so any other non-null type
                // throws, while a null parameter reaches ResetEvent as null.
                DoReset((ExaminationListItem)x);
            });
        }

        public void Initialize()
        {
        }

        public ReactiveProperty<List<ExaminationListItem>> List1 { get; private set; }
        public ReactiveProperty<List<ExaminationListItem>> List2 { get; private set; }
        public ReactiveProperty<string> Message { get; private set; }

        public bool IsLogoutable { get; private set; }
        public ReactiveCommand ResetCommand { get; } = new ReactiveCommand();

        public delegate void ClickStartExaminationMethodDelegate(ExaminationListItem examinationItem);
        public event ClickStartExaminationMethodDelegate StartExaminationEvent;

        public delegate void LogoutMethodDelegate();
        public event LogoutMethodDelegate LogoutEvent;

        public void Logout()
        {
            if (LogoutEvent != null)
            {
                LogoutEvent();
            }
        }

        public void ClickExamination(ExaminationListItem examinationItem)
        {
            if (StartExaminationEvent != null)
            {
                StartExaminationEvent(examinationItem);
            }
        }

        public delegate void ResetMethodDelegate(ExaminationListItem examinationItem);
        public event ResetMethodDelegate ResetEvent;
        public void DoReset(ExaminationListItem item)
        {
            ResetEvent?.Invoke(item);
        }
        public void ShowReset()
        {
            // Touches List1 only, and needs List1.Value assigned first, since a null list throws
            // here.
            foreach (var item in List1.Value)
            {
                item.IsResetabled = true;
            }
        }
    }
}
