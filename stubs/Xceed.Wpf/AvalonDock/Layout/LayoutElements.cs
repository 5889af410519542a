// Stand-in for Xceed AvalonDock's layout model: LayoutRoot > LayoutPanel > LayoutAnchorablePane >
// LayoutAnchorable, written from what AlnoBex's MainWindow declares and its layout serializer needs.
// Plain objects usable from XAML; each one reports its changes so that DockingManager can show them again.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>Common base: raises PropertyChanged when a property is set to a new value.</summary>
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The whole layout: one root panel.</summary>
    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel _rootPanel;

        public LayoutPanel RootPanel
        {
            get => _rootPanel;
            set => SetProperty(ref _rootPanel, value);
        }
    }

    /// <summary>Panes side by side: in columns when Horizontal, in rows when Vertical.</summary>
    [ContentProperty(nameof(Children))]
    public class LayoutPanel : LayoutElement
    {
        private Orientation _orientation = Orientation.Horizontal;

        public Orientation Orientation
        {
            get => _orientation;
            set => SetProperty(ref _orientation, value);
        }

        public ObservableCollection<LayoutAnchorablePane> Children { get; } = new ObservableCollection<LayoutAnchorablePane>();
    }

    /// <summary>A pane of one anchorable, shown under its title.</summary>
    [ContentProperty(nameof(Children))]
    public class LayoutAnchorablePane : LayoutElement
    {
        public ObservableCollection<LayoutAnchorable> Children { get; } = new ObservableCollection<LayoutAnchorable>();
    }

    /// <summary>A titled piece of content (a tree, a grid...), known to the layout file by its ContentId.</summary>
    [ContentProperty(nameof(Content))]
    public class LayoutAnchorable : LayoutElement
    {
        private string _title;
        private string _contentId;
        private object _content;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ContentId
        {
            get => _contentId;
            set => SetProperty(ref _contentId, value);
        }

        public object Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }
    }
}
