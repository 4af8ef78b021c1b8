// Stand-in for MaterialDesignThemes.Wpf (not served by the package registry): only the controls
// the program names, in their plainest working form, under the library's XAML namespace URI.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf.Transitions")]

namespace MaterialDesignThemes.Wpf.Transitions
{
    // One page of a Transitioner.
    public class TransitionerSlide : ContentControl
    {
    }

    // A Selector that shows only its selected slide; the others stay collapsed.
    public class Transitioner : Selector
    {
        public Transitioner()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            ItemContainerGenerator.StatusChanged += (s, e) => ShowSelected();
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TransitionerSlide;

        protected override DependencyObject GetContainerForItemOverride() => new TransitionerSlide();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ShowSelected();
        }

        /// <summary>
        /// Unlike the library's Transitioner, which animates the change between slides, this stub
        /// only switches Visibility, so a new slide appears at once.
        /// </summary>
        private void ShowSelected()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is UIElement slide)
                    slide.Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        ArrowUpDown,
        CameraVideo,
        Close,
        ImageTextOutline,
        MenuDown,
        TextureBox,
    }

    // An icon: shows the name of its Kind.
    public class PackIcon : ContentControl
    {
        /// <summary>
        /// This stub shows the Kind's name as text, while the library's PackIcon draws a vector
        /// path for each kind.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIcon()
        {
            Content = Kind.ToString();
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    // Content with a badge in its top right corner.
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(nameof(Badge), typeof(object), typeof(Badged));

        static Badged()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var badge = new FrameworkElementFactory(typeof(ContentPresenter));
            badge.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BadgeProperty));
            badge.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            badge.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            // This stub draws the badge as plain red text, while the library's Badged draws it on
            // a coloured background that it exposes as properties.
            badge.SetValue(TextElement.ForegroundProperty, Brushes.Red);
            grid.AppendChild(badge);
            TemplateProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Badged)) { VisualTree = grid }));
        }

        public object Badge
        {
            get => GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }
    }
}
