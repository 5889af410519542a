// Stand-in for Xceed AvalonDock's DockingManager: shows its Layout (LayoutRoot > LayoutPanel >
// LayoutAnchorablePane > LayoutAnchorable, one anchorable a pane) as panes side by side with splitters between
// them. No nested panels, tabs, floating, docking by drag or auto-hide. The anchorables' contents become part
// of this control's tree, so they inherit its DataContext.
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty(nameof(Layout))]
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(
            nameof(Layout), typeof(LayoutRoot), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).Render()));

        /// <summary>The layout shown; setting it shows the new layout.</summary>
        public LayoutRoot Layout
        {
            get => (LayoutRoot)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        // The borders that currently hold the anchorables' contents (when they are elements), emptied before
        // the next render so that each element is free to be given to its new holder.
        private readonly List<Border> _hosts = new List<Border>();
        private readonly List<INotifyPropertyChanged> _watchedElements = new List<INotifyPropertyChanged>();
        private readonly List<INotifyCollectionChanged> _watchedCollections = new List<INotifyCollectionChanged>();

        private void Render()
        {
            foreach (var element in _watchedElements)
                element.PropertyChanged -= OnLayoutPropertyChanged;
            foreach (var collection in _watchedCollections)
                collection.CollectionChanged -= OnLayoutCollectionChanged;
            _watchedElements.Clear();
            _watchedCollections.Clear();

            foreach (var host in _hosts)
                host.Child = null;
            _hosts.Clear();

            LayoutRoot root = Layout;
            if (root == null)
            {
                Content = null;
                return;
            }
            WatchElement(root);
            Content = root.RootPanel == null ? null : BuildPanel(root.RootPanel);
        }

        private void OnLayoutPropertyChanged(object sender, PropertyChangedEventArgs e) => Render();

        private void OnLayoutCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Render();

        private void WatchElement(INotifyPropertyChanged element)
        {
            element.PropertyChanged += OnLayoutPropertyChanged;
            _watchedElements.Add(element);
        }

        private void WatchCollection(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += OnLayoutCollectionChanged;
            _watchedCollections.Add(collection);
        }

        private UIElement BuildPanel(LayoutPanel panel)
        {
            WatchElement(panel);
            WatchCollection(panel.Children);

            bool horizontal = panel.Orientation == Orientation.Horizontal;
            var grid = new Grid();
            foreach (var child in panel.Children)
            {
                if (child == null)
                    continue;
                if (CountDefinitions(grid, horizontal) > 0)
                {
                    var splitter = new GridSplitter
                    {
                        ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                    };
                    if (horizontal)
                        splitter.Width = 5;
                    else
                        splitter.Height = 5;
                    AddCell(grid, horizontal, GridLength.Auto, splitter);
                }
                AddCell(grid, horizontal, new GridLength(1, GridUnitType.Star), BuildPane(child));
            }
            return grid;
        }

        private static int CountDefinitions(Grid grid, bool horizontal) =>
            horizontal ? grid.ColumnDefinitions.Count : grid.RowDefinitions.Count;

        private static void AddCell(Grid grid, bool horizontal, GridLength size, UIElement element)
        {
            int index = CountDefinitions(grid, horizontal);
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(element, index);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(element, index);
            }
            grid.Children.Add(element);
        }

        private UIElement BuildPane(LayoutAnchorablePane pane)
        {
            WatchElement(pane);
            WatchCollection(pane.Children);

            LayoutAnchorable anchorable = pane.Children.FirstOrDefault();
            if (anchorable == null)
                return new Border();
            WatchElement(anchorable);

            var dock = new DockPanel();
            var header = new Border
            {
                Background = SystemColors.ControlBrush,
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(4, 2, 4, 2),
                Child = new TextBlock { Text = anchorable.Title, FontWeight = FontWeights.SemiBold },
            };
            DockPanel.SetDock(header, Dock.Top);
            dock.Children.Add(header);
            dock.Children.Add(Host(anchorable.Content));
            return dock;
        }

        // An element is held by a Border, which lets go of it at once when emptied; any other content is
        // shown through a ContentControl (its template makes new visuals each time).
        private UIElement Host(object content)
        {
            if (content is UIElement element)
            {
                var border = new Border { Child = element };
                _hosts.Add(border);
                return border;
            }
            return new ContentControl { Content = content, Focusable = false, IsTabStop = false };
        }
    }
}
