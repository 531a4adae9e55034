// Stand-in for LiveCharts.Wpf.Axis and AxesCollection: an axis' title and the formatter of its labels, bindable from a chart's XAML.
using System;
using System.Windows;

namespace LiveCharts.Wpf
{
    public class Axis : Freezable
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));

        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        protected override Freezable CreateInstanceCore() => new Axis();
    }

    public class AxesCollection : FreezableCollection<Axis>
    {
    }
}
