/*
 * Shows one clickable entry per question and reports which entry was clicked. A change to
 * Questions, CurrentQuestion or CurrentFocusIndex rebuilds the list through Update. Update labels
 * each entry with the question's number and the count of its main statements that have answers. It
 * highlights the entry whose question is the same object as CurrentQuestion. A click raises
 * ClickIndex with the entry's data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalnoDex.Common.Models;
using DalnoDex.Core.Models.Examination;

namespace DalnoDex.Common.VerticalTypeset.Controls
{
    /// <summary>
    /// VerticalProgressControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VerticalProgressControl : UserControl
    {
        public VerticalProgressControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered as tunnelling, so when the control raises it, handlers on its ancestors run
        /// from the root down toward this control.
        /// </summary>
        public static RoutedEvent ClickIndexEvent = EventManager.RegisterRoutedEvent("ClickIndex", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(VerticalProgressControl));
        public event RoutedEventHandler ClickIndex
        {
            add { AddHandler(ClickIndexEvent, value); }
            remove { RemoveHandler(ClickIndexEvent, value); }
        }
        public static readonly DependencyProperty CurrentQuestionProperty = DependencyProperty.Register("CurrentQuestion", typeof(object), typeof(VerticalProgressControl), new PropertyMetadata(OnPropertyChanged));
        public object CurrentQuestion
        {
            get
            {
                return GetValue(CurrentQuestionProperty);
            }
            set
            {
                SetValue(CurrentQuestionProperty, value);
            }
        }

        public static readonly DependencyProperty QuestionsProperty = DependencyProperty.Register("Questions", typeof(List<Question>), typeof(VerticalProgressControl), new PropertyMetadata(OnPropertyChanged));
        public List<Question> Questions
        {
            get
            {
                return (List<Question>)GetValue(QuestionsProperty);
            }
            set
            {
                SetValue(QuestionsProperty, value);
            }
        }

        public static readonly DependencyProperty CurrentFocusIndexProperty = DependencyProperty.Register("CurrentFocusIndex", typeof(int), typeof(VerticalProgressControl), new PropertyMetadata(OnPropertyChanged));
        public int CurrentFocusIndex
        {
            get
            {
                return (int)GetValue(CurrentFocusIndexProperty);
            }
            set
            {
                SetValue(CurrentFocusIndexProperty, value);
            }
        }

        /// <summary>
        /// A question button raises ClickIndex with its IndexItem as the original source.
        /// </summary>
        private void ProgressButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The sender must be a FrameworkElement; its DataContext is the generated IndexItem,
            // since the list's items come from Update.
            RaiseEvent(new RoutedEventArgs(ClickIndexEvent, ((FrameworkElement)sender).DataContext));
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as VerticalProgressControl;
            // The callback is registered only on this control's properties, so d is always a
            // VerticalProgressControl here.
            control.Update();
        }
        private void Update()
        {

            if (Questions != null)
            {
                // Select is deferred, so every enumeration of this ItemsSource builds fresh
                // IndexItem objects rather than reusing earlier ones.
                ItemsControl.ItemsSource = Questions.Select((x, i) =>
                {
                    var count = x.MainStatements.Count(m => m.Answers.Count > 0);
                    // Single-digit numbers get a padding space and {count,2} right-aligns the
                    // count to width 2. For example, i=2 with count 5 gives "【3】 （ 5問）", and i=11
                    // with count 12 gives "【12】（12問）".
                    var space = i + 1 < 10 ? " " : "";
                    var q = new IndexItem($"【{i + 1}】{space}（{count,2}問）", i);
                    q.Count = $"（{count,2}問）";
                    // CurrentQuestion is typed object, so this is a reference comparison;
                    // FindResource throws if no "CurrentBrush" resource is reachable.
                    if (x == CurrentQuestion)
                    {
                        q.Background = (System.Windows.Media.Brush)FindResource("CurrentBrush");
                    }
                    return q;
                });



            }
        }
    }
}
