// Stand-in for the host library's controls: the page base, the lazily loaded tab control that lists
// groups (tabs), custom buttons, a search box and the items of the chosen group, and the error popup.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PanaceaLib.Controls
{
    public class PanaceaPage : UserControl
    {
    }

    public class ErrorPopup : UserControl
    {
        public ErrorPopup()
        {
            Content = new TextBlock { Text = "An error occurred.", Margin = new Thickness(20) };
        }
    }

    public class LazyLoadingTabControl : UserControl
    {
        private readonly StackPanel _tabs = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ListBox _items = new ListBox();
        private readonly TextBox _search = new TextBox { MinWidth = 150 };
        private List<ServerGroupItem> _categories;
        private ObservableCollection<ServerItem> _customButtons;

        public event EventHandler<ServerGroupItem> CategoryRequested;

        /// <summary>Raised with the clicked item as sender.</summary>
        public event EventHandler ItemClick;

        public event EventHandler<string> Search;

        public event EventHandler<ServerItem> ButtonClicked;

        public LazyLoadingTabControl()
        {
            var search = new Button { Content = "Search" };
            search.Click += (s, e) => Search?.Invoke(this, _search.Text);
            _items.MouseUp += (s, e) =>
            {
                if (_items.SelectedItem != null)
                    ItemClick?.Invoke(_items.SelectedItem, EventArgs.Empty);
            };
            var top = new DockPanel();
            DockPanel.SetDock(_tabs, Dock.Top);
            top.Children.Add(_tabs);
            var bar = new StackPanel { Orientation = Orientation.Horizontal, Children = { _search, search, _buttons } };
            DockPanel.SetDock(bar, Dock.Top);
            top.Children.Add(bar);
            top.Children.Add(_items);
            Content = top;
        }

        public ServerGroupItem SelectedCategory { get; private set; }

        /// <summary>The groups shown as tabs; the checked one is requested at once.</summary>
        public List<ServerGroupItem> CustomCategories
        {
            get { return _categories; }
            set
            {
                _categories = value;
                _tabs.Children.Clear();
                foreach (var category in value ?? new List<ServerGroupItem>())
                {
                    var tab = new ToggleButton { Content = category.ToString(), Tag = category };
                    tab.Click += (s, e) => Select((ServerGroupItem)((FrameworkElement)s).Tag);
                    _tabs.Children.Add(tab);
                }
                var selected = value?.Find(c => c.IsChecked) ?? (value?.Count > 0 ? value[0] : null);
                if (selected != null)
                    Select(selected);
            }
        }

        public ObservableCollection<ServerItem> CustomButtons
        {
            get { return _customButtons; }
            set
            {
                _customButtons = value;
                ShowButtons();
                if (value != null)
                    value.CollectionChanged += (s, e) => ShowButtons();
            }
        }

        /// <summary>Shows the items of the current group; animate is the host's page animation.</summary>
        public void SetItemsSource(IEnumerable<ServerItem> items, bool animate)
        {
            _items.ItemsSource = items;
        }

        private void Select(ServerGroupItem category)
        {
            SelectedCategory = category;
            foreach (ToggleButton tab in _tabs.Children)
                tab.IsChecked = tab.Tag == category;
            CategoryRequested?.Invoke(this, category);
        }

        private void ShowButtons()
        {
            _buttons.Children.Clear();
            foreach (var item in _customButtons ?? new ObservableCollection<ServerItem>())
            {
                var button = new Button { Content = item.ToString(), Tag = item };
                button.Click += (s, e) => ButtonClicked?.Invoke(this, (ServerItem)((FrameworkElement)s).Tag);
                _buttons.Children.Add(button);
            }
        }
    }
}
