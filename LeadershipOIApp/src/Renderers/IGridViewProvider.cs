/*
 * Grid view operations: reload the data, or scroll to an item index with or without animation.
 */
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    public interface IGridViewProvider
    {
        void ReloadData();

        void ScrollToItemWithIndex(int index, bool animated);
    }
}
