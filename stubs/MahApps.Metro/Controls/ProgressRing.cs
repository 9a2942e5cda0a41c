// Stand-in for MahApps.Metro's ProgressRing: an indeterminate progress bar while IsActive is true.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ProgressBar
    {
        /// <summary>
        /// Defaults to false here, unlike MahApps.Metro's true, and only toggles IsIndeterminate.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing),
                new PropertyMetadata(false, (d, e) => ((ProgressRing)d).IsIndeterminate = (bool)e.NewValue));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }
}
