// Stand-in for UnifiedUI's popup button (the button of the notification area): a toggle button showing its Image template, which opens its PopupContent below it while checked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using UnifiedUI.Theme.Palettes;

namespace UnifiedUI.Controls
{
    public class PopupButton : ToggleButton
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(nameof(Image), typeof(ControlTemplate), typeof(PopupButton));

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(PopupButton));

        private readonly Popup popup;

        public PopupButton()
        {
            var icon = new Control { Width = 20, Height = 20, Focusable = false };
            icon.SetBinding(TemplateProperty, new Binding(nameof(Image)) { Source = this });
            Content = icon;

            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding(nameof(PopupContent)) { Source = this });
            var frame = new Border { BorderThickness = new Thickness(1), Padding = new Thickness(4), Child = content };
            frame.SetResourceReference(Border.BackgroundProperty, UnifiedUIBrushes.BackgroundBrush);
            frame.SetResourceReference(Border.BorderBrushProperty, UnifiedUIBrushes.BackgroundSubLevel2Brush);
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false, Child = frame };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            popup.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
        }

        public ControlTemplate Image
        {
            get { return (ControlTemplate)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }
    }
}
