/*
 * Plays tic-tac-toe on a page that also acts as a plugin. Boards are items of activitiesControl,
 * and cells holds the nine buttons of the board in play, found by Grid row and column. A click
 * runs SetButtonTag, which marks an empty cell with the current player's image and Tag, then
 * CheckWin. On a win or a full board, CheckWin disables that board, appends a new one and points
 * cells at it. Turns alternate through next_x, and cells_used counts the marks on the current
 * board.
 */
namespace UserPlugins.Games.Games.TicTacToe
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using PanaceaLib;
    using PanaceaLib.Controls;
    using PanaceaLib.Interfaces;

    public partial class TicTacToe : PanaceaPage, IPlugin, IDisposable
    {
        /// <summary>
        /// Grid of the board in play; FillActiveCells reloads cells only when given a different
        /// grid, and AddGame disables this one when its game ends.
        /// </summary>
        private Grid activeBoard = null;
        /// <summary>
        /// Marks placed on the current board; 9 with no winning line is a draw. Reset to 0 whenever
        /// a board ends.
        /// </summary>
        private int cells_used = 0;
        /// <summary>
        /// True when X moves next. It is not reset between boards: X wins with the fifth mark,
        /// leaving this false, so O moves first on the next board.
        /// </summary>
        private bool next_x = true;
        /// <summary>
        /// Row-major [row, column] view of the active board's buttons. Entries stay null until
        /// FillActiveCells runs, and CheckSymbol treats the resulting exceptions as no line.
        /// </summary>
        private Button[,] cells = new Button[3, 3];

        public IMainScreenButton MainButton { get; set; }

        public void Dispose()
        {
        }




        /// <summary>
        /// Plugin entry point; shows this same page instance.
        /// </summary>
        public void Call()
        {
            ShowGame(this, null);
        }
        public ObservableCollection<String> TicTacToes { get; set; }


        /// <summary>
        /// Starts with a single board name; UserControl_Loaded binds cells only when exactly one
        /// item exists, which matches this start.
        /// </summary>
        public TicTacToe()
        {
            InitializeComponent();
            this.TicTacToes = new ObservableCollection<string>();
            TicTacToes.Add("Game 1");


            this.DataContext = TicTacToes;
        }

        /// <summary>
        /// Nothing to prepare, so the plugin hooks return an already completed task.
        /// </summary>
        public Task Init()
        {
            return Task.CompletedTask;
        }

        public void LoadTicTacToe_Async(object parameters)
        {
        }


        /// <summary>
        /// Each helper of this kind marks one fixed cell of the active board through SetButtonTag;
        /// SetBotMid, for example, uses cells[2, 1].
        /// </summary>
        private void SetTopLeft()
        {
            this.SetButtonTag(cells[0, 0]);
        }

        private void SetTopMid()
        {
            this.SetButtonTag(cells[0, 1]);
        }

        private void SetTopRight()
        {
            MessageBox.Show("top right");
            this.SetButtonTag(cells[0, 2]);
        }

        private void SetMidLeft()
        {
            this.SetButtonTag(cells[1, 0]);
        }

        private void SetMidMid()
        {
            this.SetButtonTag(cells[1, 1]);
        }

        private void SetMidRight()
        {
            this.SetButtonTag(cells[1, 2]);
        }

        private void SetBotLeft()
        {
            this.SetButtonTag(cells[2, 0]);
        }

        private void SetBotMid()
        {
            this.SetButtonTag(cells[2, 1]);
        }

        private void SetBotRight()
        {
            this.SetButtonTag(cells[2, 2]);
        }

        /// <summary>
        /// Any exception from Host.ShowPage is logged here.
        /// </summary>
        public void ShowGame(object sender, object[] parameters)
        {
            try
            {
                Host.ShowPage(this);
            }
            catch (Exception e)
            {
                Host.Logger.Error(this, e.Message);
            }
        }
        public Task Execute()
        {
            return Task.CompletedTask;
        }

        

        /// <summary>
        /// AddGame turns off hit testing on finished boards, so clicks only arrive from the board
        /// in play.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SetButtonTag((Button)sender);
        }

        /// <summary>
        /// Marks the cell only when its Tag is null, so a second click on a marked cell changes
        /// nothing and keeps the turn. The Tag text X or O is what CheckSymbol compares.
        /// </summary>
        private void SetButtonTag(Button caller)
        {
            // Invoke runs synchronously on the UI thread, so the Tag and count are set before
            // CheckWin reads them.
            this.Dispatcher.Invoke(() =>
            {
                if (next_x && caller.Tag == null)
                {
                    next_x = false;
                    BitmapImage bmpImage = new BitmapImage();
                    bmpImage.BeginInit();
                    // Loads the X image from this assembly's resources.
                    bmpImage.UriSource = new Uri("pack://application:,,,/UserPlugins.Games;component/Games/TicTacToe/images/x.png", UriKind.Absolute);
                    bmpImage.EndInit();
                    caller.Background = new ImageBrush(bmpImage);
                    caller.Tag = "X";
                    cells_used++;
                }
                else if (!next_x && caller.Tag == null)
                {
                    next_x = true;
                    BitmapImage bmpImage = new BitmapImage();
                    bmpImage.BeginInit();
                    bmpImage.UriSource = new Uri("pack://application:,,,/UserPlugins.Games;component/Games/TicTacToe/images/o.png", UriKind.Absolute);
                    bmpImage.EndInit();
                    caller.Background = new ImageBrush(bmpImage);
                    caller.Tag = "O";
                    cells_used++;
                }
            });
            // Runs after every click, including one that placed no mark.
            CheckWin(caller.Parent);
        }

        /// <summary>
        /// X is checked before O. On a win or a draw the count goes back to 0, AddGame locks the
        /// finished board and appends a new one, and then cells is moved to the new board. This
        /// order is required, because AddGame disables whatever grid activeBoard refers to at that
        /// moment.
        /// </summary>
        private void CheckWin(DependencyObject parent)
        {
            // Each ending branch resets the count and closes the board through AddGame, then shows
            // the message. After that it takes the container at index Count - 1, which is the
            // board just added, and binds cells to its first Grid.
            this.Dispatcher.Invoke(() =>
            {
                if (this.CheckSymbol(parent, "X"))
                {
                    this.cells_used = 0;
                    this.AddGame(null, null);
                    MessageBox.Show("Player 'X' wins");
                    var container = activitiesControl.ItemContainerGenerator.ContainerFromIndex(TicTacToes.Count - 1);
                    Grid board = this.FindFirstChild<Grid>((FrameworkElement)container);
                    this.FillActiveCells(board);
                }
                else if (CheckSymbol(parent, "O"))
                {
                    this.cells_used = 0;
                    this.AddGame(null, null);
                    MessageBox.Show("Player 'O' wins");
                    var container = activitiesControl.ItemContainerGenerator.ContainerFromIndex(TicTacToes.Count - 1);
                    Grid board = this.FindFirstChild<Grid>((FrameworkElement)container);
                    this.FillActiveCells(board);
                }
                else if (cells_used == 9)
                {
                    this.cells_used = 0;
                    this.AddGame(null, null);
                    MessageBox.Show("Draw!");
                    var container = activitiesControl.ItemContainerGenerator.ContainerFromIndex(TicTacToes.Count - 1);
                    Grid board = this.FindFirstChild<Grid>((FrameworkElement)container);
                    this.FillActiveCells(board);
                }
            });
        }

        /// <summary>
        /// Tests the three rows, three columns and two diagonals of cells. A null Tag or button
        /// throws inside a try, and that line counts as not won. Example: a top row of X, X and
        /// null fails on the third Tag and falls through to the next check.
        /// </summary>
        private bool CheckSymbol(DependencyObject parent, String Symbol)
        {
            try
            {
                if (cells[0, 0].Tag.ToString().Equals(Symbol) && cells[0, 1].Tag.ToString().Equals(Symbol) && cells[0, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }
            try
            {
                if (cells[1, 0].Tag.ToString().Equals(Symbol) && cells[1, 1].Tag.ToString().Equals(Symbol) && cells[1, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[2, 0].Tag.ToString().Equals(Symbol) && cells[2, 1].Tag.ToString().Equals(Symbol) && cells[2, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[0, 0].Tag.ToString().Equals(Symbol) && cells[1, 0].Tag.ToString().Equals(Symbol) && cells[2, 0].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[0, 1].Tag.ToString().Equals(Symbol) && cells[1, 1].Tag.ToString().Equals(Symbol) && cells[2, 1].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[0, 2].Tag.ToString().Equals(Symbol) && cells[1, 2].Tag.ToString().Equals(Symbol) && cells[2, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[0, 0].Tag.ToString().Equals(Symbol) && cells[1, 1].Tag.ToString().Equals(Symbol) && cells[2, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }

            try
            {
                if (cells[2, 0].Tag.ToString().Equals(Symbol) && cells[1, 1].Tag.ToString().Equals(Symbol) && cells[0, 2].Tag.ToString().Equals(Symbol))
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Skips the lookup when given the board already active; otherwise it maps each [row,
        /// column] to the button at that Grid position.
        /// </summary>
        private void FillActiveCells(Grid board)
        {
            if (board != this.activeBoard)
            {
                this.cells[0, 0] = this.GetButton(board, 0, 0);
                this.cells[0, 1] = this.GetButton(board, 0, 1);
                this.cells[0, 2] = this.GetButton(board, 0, 2);
                this.cells[1, 0] = this.GetButton(board, 1, 0);
                this.cells[1, 1] = this.GetButton(board, 1, 1);
                this.cells[1, 2] = this.GetButton(board, 1, 2);
                this.cells[2, 0] = this.GetButton(board, 2, 0);
                this.cells[2, 1] = this.GetButton(board, 2, 1);
                this.cells[2, 2] = this.GetButton(board, 2, 2);
                this.activeBoard = board;
            }
        }

        /// <summary>
        /// Returns the grid child at the given row and column. First throws when no child sits
        /// there, and the cast throws when that child is not a Button.
        /// </summary>
        public Button GetButton(Grid grid, int row, int column)
        {
            return (Button)grid.Children.Cast<UIElement>()
                .First(e => Grid.GetRow(e) == row && Grid.GetColumn(e) == column);

        }

        /// <summary>
        /// Depth-first search that checks each child before its subtree and returns the first
        /// descendant of type T, or null for a null root or no match.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T found)
                    {
                        return found;
                    }

                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks all direct children for T before descending, then searches each child's subtree
        /// in order, so a direct child wins over a deeper match. Children that are not
        /// FrameworkElements become null slots and are skipped.
        /// </summary>
        private T FindFirstChild<T>(FrameworkElement element) where T : FrameworkElement
        {
            int n = VisualTreeHelper.GetChildrenCount(element);

            var frameworkElements = new FrameworkElement[n];

            for (int i = 0; i < n; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                frameworkElements[i] = child;
                if (child is T found)
                {
                    return found;
                }
            }
            for (int i = 0; i < n; i++)
            {
                if (frameworkElements[i] != null)
                {
                    T t = FindFirstChild<T>(frameworkElements[i]);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Must run while activeBoard still refers to the finished board. The new board is named from
        /// the count before adding, for example "Game 2" when one board exists.
        /// </summary>
        private void AddGame(object sender, RoutedEventArgs e)
        {
            // Disabling hit tests freezes the finished board. activeBoard itself is left
            // unchanged; FillActiveCells moves it to the new board later.
            this.Dispatcher.Invoke(() =>
            {
                this.activeBoard.IsHitTestVisible = false;
                TicTacToes.Add("Game " + (TicTacToes.Count + 1));
            });
        }

        public void OpenItem(ServerItem item)
        {
        }



        /// <summary>
        /// Binds cells to the first board only on the first load, when no board is active and
        /// exactly one item exists, so later loads keep the current board.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.activeBoard == null && this.activitiesControl.ItemContainerGenerator.Items.Count == 1)
            {
                var container = activitiesControl.ItemContainerGenerator.ContainerFromIndex(0);
                Grid board = FindFirstChild<Grid>((FrameworkElement)container);
                FillActiveCells(board);
            }

        }
    }
}
