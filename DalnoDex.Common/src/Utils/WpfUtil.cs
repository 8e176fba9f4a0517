using DalnoDex.Core.Models.Setting;
using Reactive.Bindings;
using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalnoDex.Common.Utils
{
    public class WpfUtil
    {
        public static ReactiveProperty<double> ViewBoxScale { get; } = new ReactiveProperty<double>();
        public static ReactiveProperty<BitmapScalingMode> BitmapScalingMode { get; } = new ReactiveProperty<BitmapScalingMode>(System.Windows.Media.BitmapScalingMode.Unspecified, mode: ReactivePropertyMode.Default);
        public static ReactiveProperty<double> MainGridWidth { get; } = new ReactiveProperty<double>();
        public static ReactiveProperty<double> MainGridHeight { get; } = new ReactiveProperty<double>();
        public static ReactiveProperty<double> ViewWidth { get; } = new ReactiveProperty<double>(1024, mode: ReactivePropertyMode.Default);
        public static ReactiveProperty<double> ViewHeight { get; } = new ReactiveProperty<double>(768, mode: ReactivePropertyMode.Default);

        public static void DoEvents()
        {
            DispatcherFrame innerFrame = new();
            // The callback ends the nested frame once the queue reaches Background priority, so
            // PushFrame returns after pending higher-priority work has run.
            DispatcherOperationCallback callback = new(frameObj =>
            {
                ((DispatcherFrame)frameObj).Continue = false;
                return null;
            });
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, innerFrame);
            Dispatcher.PushFrame(innerFrame);  // Do the loop ;
        }

        public static void SetViewSize(double width, double height)
        {
            ViewWidth.Value = width;
            ViewHeight.Value = height;
        }
        public static void SetWideView(UseWideMode displayUseWide)
        {
            // Default uses the normal 1024×768 size here, the same as NotUse.
            if ((displayUseWide == UseWideMode.NotUse) || (displayUseWide == UseWideMode.Default))
            {
                SetNormalView();
            } 
            else if (displayUseWide == UseWideMode.Use)
            {
                SetViewSize(1280, 720);
            }
            else if (displayUseWide == UseWideMode.Auto)
            {
                // For example, a 1920×1080 grid gives a ratio of 1.78, which is closest to
                // 1280/720, so wide is chosen. A zero height gives infinity, which leads to wide,
                // and 0/0 gives NaN, which leads to wide as well.
                var ratio = MainGridWidth.Value / MainGridHeight.Value;
                var nRatio = 1024.0 / 768.0;
                var wRatio = 1280.0 / 720.0;
                if (Math.Abs(ratio - nRatio) <= Math.Abs(ratio - wRatio)) SetNormalView();
                // 等しい場合は nRatioを優先
                else SetViewSize(1280, 720);
            }
        }

        public static void SetNormalView()
        {
            SetViewSize(1024, 768);
        }

        public static void ToggleNormalWideView()
        {
            // A tolerance is used for the comparison. Any width other than 1024 switches back to
            // normal.
            if (Math.Abs(ViewWidth.Value - 1024.0) < 0.1) SetViewSize(1280, 720);
            else SetNormalView();
        }

    }
}
