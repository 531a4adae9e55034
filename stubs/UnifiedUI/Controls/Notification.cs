// Stand-in for UnifiedUI.Controls.Notification and NotificationPopup: a message with its title and icon (the icon in a Border named "Icon"), listed in the notification area or shown for a few seconds as a popup window.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using UnifiedUI.Theme.Palettes;

namespace UnifiedUI.Controls
{
    public class Notification : UserControl
    {
        private readonly NotificationLayout layout = new NotificationLayout();

        public Notification()
        {
            Content = layout.Root;
        }

        public string Title { get => layout.Title.Text; set => layout.Title.Text = value; }
        public string Message { get => layout.Message.Text; set => layout.Message.Text = value; }
        public ControlTemplate IconMessage { get => layout.Icon.Template; set => layout.Icon.Template = value; }
    }

    public class NotificationPopup : Window
    {
        private static readonly TimeSpan ShownFor = TimeSpan.FromSeconds(5);
        private readonly NotificationLayout layout = new NotificationLayout();

        public NotificationPopup()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            BorderThickness = new Thickness(1);
            SetResourceReference(BorderBrushProperty, UnifiedUIBrushes.BackgroundSubLevel2Brush);
            Content = layout.Root;
            Loaded += (s, e) => PlaceAndExpire();
        }

        public new string Title { get => layout.Title.Text; set => layout.Title.Text = base.Title = value; }
        public string Message { get => layout.Message.Text; set => layout.Message.Text = value; }
        public ControlTemplate IconMessage { get => layout.Icon.Template; set => layout.Icon.Template = value; }

        // Shown at the bottom right of the application's main window when attached to it, else of the screen's work area.
        public bool IsAttachedToApplication { get; set; }

        private void PlaceAndExpire()
        {
            var main = Application.Current?.MainWindow;
            var area = IsAttachedToApplication && main != null && main != this && main.IsVisible
                ? new Rect(main.Left, main.Top, main.ActualWidth, main.ActualHeight)
                : SystemParameters.WorkArea;
            Left = area.Right - ActualWidth - 10;
            Top = area.Bottom - ActualHeight - 10;

            var timer = new DispatcherTimer { Interval = ShownFor };
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            timer.Start();
        }
    }

    // The content of both: the icon in a Border named "Icon", the title above the message.
    internal class NotificationLayout
    {
        public readonly Grid Root = new Grid { Margin = new Thickness(6), MaxWidth = 400 };
        public readonly Control Icon = new Control { Width = 24, Height = 24, Focusable = false };
        public readonly TextBlock Title = new TextBlock { FontWeight = FontWeights.Bold };
        public readonly TextBlock Message = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public NotificationLayout()
        {
            Root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Root.ColumnDefinitions.Add(new ColumnDefinition());
            var border = new Border { Name = "Icon", Child = Icon, Padding = new Thickness(4), Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top };
            var text = new StackPanel { Children = { Title, Message } };
            Grid.SetColumn(text, 1);
            Root.Children.Add(border);
            Root.Children.Add(text);
        }
    }
}
