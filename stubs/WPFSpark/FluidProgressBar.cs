// Stand-in for WPFSpark's FluidProgressBar: a plain indeterminate progress bar.
using System.Windows.Controls;

namespace WPFSpark
{
    public class FluidProgressBar : ProgressBar
    {
        public FluidProgressBar()
        {
            IsIndeterminate = true;
            Height = 4;
        }
    }
}
