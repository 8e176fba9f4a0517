/*
 * Backs a menu of examination lists for a logged-in user. Clicks, logout and resets are forwarded
 * as events for the owner to handle. The constructor that takes test sections wires ResetCommand
 * to DoReset and defaults to not allowing logout. The other constructor does neither and defaults
 * to allowing logout.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using Reactive.Bindings;
using System;
using System.Collections.Generic;

namespace DalnoDex.Common.ViewModels
{
    public class MenuViewModel : ViewModelBase, IMenuViewModel
    {
        public delegate void ClickStartExaminationMethodDelegate(ExaminationListItem examinationItem);
        public event ClickStartExaminationMethodDelegate StartExaminationEvent;

        public delegate void LogoutMethodDelegate();
        public event LogoutMethodDelegate LogoutEvent;

        public ReactiveProperty<List<ExaminationListItem>> List1 { get; } = new ReactiveProperty<List<ExaminationListItem>>();
        public ReactiveProperty<List<ExaminationListItem>> List2 { get; } = new ReactiveProperty<List<ExaminationListItem>>();
        public ReactiveProperty<int> VerticalOffset { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();
        public ReactiveCommand ResetCommand { get; } = new ReactiveCommand();

        public MenuViewModel(User user, bool isLogoutable = true)
        {
            User = user;
            IsLogoutable = isLogoutable;
        }

        /// <summary>
        /// Each ResetCommand parameter is cast to ExaminationListItem before it reaches DoReset, so
        /// a parameter of another type throws at the cast.
        /// </summary>
        public MenuViewModel(User user, IEnumerable<TestSection> testSectionList, bool isLogoutable = false)
        {
            User = user;
            TestSectionList = testSectionList;
            // Replaces the Message instance created by the property initializer, so bindings made
            // before construction ends are not involved.
            Message = new ReactiveProperty<string>();
            ResetCommand.Subscribe(x => DoReset((ExaminationListItem)x));
            IsLogoutable = isLogoutable;
        }

        public IEnumerable<TestSection> TestSectionList { get; }

        public bool IsLogoutable { get; private set; }

        public void Initialize()
        {

        }

        /// <summary>
        /// ログアウト
        /// </summary>
        public void Logout()
        {
            LogoutEvent?.Invoke();
        }

        public void ClickExamination(ExaminationListItem examinationItem)
        {
            StartExaminationEvent?.Invoke(examinationItem);
        }

        private User _user;
        /// <summary>
        /// Raises PropertyChanged only when a different reference is assigned; assigning the same
        /// user is a no-op.
        /// </summary>
        public User User
        {
            get { return _user; }
            set
            {
                if (_user == value)
                    return;
                _user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Marks every item in every section as resettable. It relies on TestSectionList, which
        /// only the section-taking constructor sets.
        /// </summary>
        public void ShowReset()
        {
            foreach (var testSection in TestSectionList)
            {
                foreach (var exam in testSection.Items)
                {
                    exam.IsResetabled = true;
                }
            }
        }

        public void DoReset(ExaminationListItem item)
        {
            ResetEvent?.Invoke(item);
        }

        public delegate void ResetMethodDelegate(ExaminationListItem examinationItem);
        public event ResetMethodDelegate ResetEvent;
    }
}
