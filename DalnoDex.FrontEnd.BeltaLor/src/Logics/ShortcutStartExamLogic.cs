/*
 * Exam logic whose start button stays collapsed until ShowStartButton is called, after which it
 * stays visible for the rest of this object's life.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using System.Collections.Generic;
using System.Windows;

namespace DalnoDex.FrontEnd.BeltaLor.Logics
{
    public class ShortcutStartExamLogic : BeltaLorExaminationLogic
    {
        #region Private
        /// <summary>
        /// Starts collapsed; this class only ever changes it to Visible.
        /// </summary>
        private Visibility _visibilityStartButton = Visibility.Collapsed;
        #endregion Private

        #region Constructor

        public ShortcutStartExamLogic(Setting setting, UserData userData, IEnvironmentService environmentService, List<Question> questions, IUserService userService, int statementCount, DataSkillIndex dataIndex = null,
            ExaminationListItem examinationListItem = null)
            : base(setting, userData, environmentService, questions, userService, statementCount, dataIndex, examinationListItem)
        {
        }

        #endregion Constructor

        #region Override PropertyChanged

        public override Visibility VisibilityStartButton => _visibilityStartButton;

        public override void ShowStartButton()
        {
            _visibilityStartButton = Visibility.Visible;
            // The override reads this field, so the notify makes bound views query it again and
            // show the button.
            NotifyPropertyChanged("VisibilityStartButton");
        }
        #endregion Override PropertyChanged
    }
}
