/*
 * Draws a grid on a Canvas: 21 vertical lines splitting the width into 20 equal steps, plus lines
 * along the top and bottom edges. The grid is rebuilt on load and on every resize.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DalnoDex.Common.Controls
{
    public class VolumeMeterBorder : Canvas
    {
        public VolumeMeterBorder()
        {
            Loaded += OnLoaded;
            // SizeChanged can share this handler because its event args derive from
            // RoutedEventArgs.
            SizeChanged += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Clearing first keeps a resize from stacking new lines on old ones.
            Children.Clear();

            foreach (var i in Enumerable.Range(0, 21))
            {
                // For a width of 200, lines fall at 0, 10, 20 and so on up to 200.
                var x = ActualWidth / 20 * i;
                var path = new Path
                {
                    Data = new LineGeometry(new Point(x, 0), new Point(x, ActualHeight)),
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                };
                Children.Add(path);
            }

            foreach (var i in Enumerable.Range(0, 2))
            {
                var y = ActualHeight * i;
                var path = new Path
                {
                    Data = new LineGeometry(new Point(0, y), new Point(ActualWidth, y)),
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                };
                Children.Add(path);
            }
        }
    }
}
