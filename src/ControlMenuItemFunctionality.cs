/*
 * Adapts a sortable virtual list view and a timeline graph control to the shared edit-menu
 * interface, so Copy, Select All and the help topic work the same way for either control. Each
 * adapter holds only the control and the help topic id given to its constructor. The list adapter
 * copies the selected rows' text and returns it. For Select All it defers to the list's connected
 * selection when one is set, and otherwise selects the rows itself. The graph adapter copies a
 * rendered image and always delegates selection to the graph's timeline item selection.
 */
using System.Drawing;

namespace NationalInstruments.TestStand.Profiler
{
    /// <summary>
    /// Edit-menu adapter for a list view. Copy depends only on the list's own selected rows, while
    /// Select All may go through a selection shared with other views.
    /// </summary>
    class ListControlMenuItemFunctionality : IControlMenuItemFunctionality
    {
        SortableVirtualListView mListView;
        int mHelpTopicId;

        public ListControlMenuItemFunctionality(SortableVirtualListView listView, int helpTopicId)
        {
            mListView = listView;
            mHelpTopicId = helpTopicId;
        }

        public bool CanCopy
        {
            get
            {
                // Copy is enabled by any selected row, whether or not a connected selection is
                // set.
                return mListView.SelectedIndices.Count > 0;
            }
        }
        public string Copy()
        {
            // The list view builds the text of the selected rows. The same string goes to the
            // clipboard and back to the caller.
            string selectionText = mListView.GetSelectionText();
            System.Windows.Forms.Clipboard.SetText(selectionText);
            return selectionText;
        }

        public bool CanSelectAll
        {
            get
            {
                // When the list shares a selection with other views, that shared object decides.
                // Otherwise the list must have at least one row and be in multi-select mode.
                if (mListView.ConnectedSelection != null)
                    return mListView.ConnectedSelection.CanSelectAll;
                else
                    return mListView.VirtualListSize > 0 && mListView.MultiSelect;
            }
        }
        public void SelectAll()
        {
            if (mListView.ConnectedSelection != null)
            {
                mListView.ConnectedSelection.SelectAll();
            }
            else
            {
                // The updates are bracketed by BeginUpdate and EndUpdate, so the list is not
                // repainted after each index is added. Clearing first leaves exactly indices 0
                // through VirtualListSize-1 selected, for example 0 to 4 for five rows.
                mListView.BeginUpdate();
                mListView.SelectedIndices.Clear();
                int count = mListView.VirtualListSize;
                for (int i = 0; i < count; ++i)
                    mListView.SelectedIndices.Add(i);
                mListView.EndUpdate();
            }
        }

        public int HelpTopicId
        {
            get
            {
                return mHelpTopicId;
            }
        }

    }
    
    /// <summary>
    /// Edit-menu adapter for a timeline graph, which copies as an image rather than as text.
    /// </summary>
    class GraphControlMenuItemFunctionality : IControlMenuItemFunctionality
    {
        TimelineGraphControl mGraphControl;
        int mHelpTopicId;

        public GraphControlMenuItemFunctionality(TimelineGraphControl graphControl, int helpTopicId)
        {
            mGraphControl = graphControl;
            mHelpTopicId = helpTopicId;
        }

        public bool CanCopy
        {
            get
            {
                // Copy is disabled while either dimension of the graph's document size is zero or
                // negative.
                return mGraphControl.DocumentSize.Width > 0 && mGraphControl.DocumentSize.Height > 0;
            }
        }
        public string Copy()
        {
            // Copy checks CanCopy again itself, so a call on an empty graph changes nothing, and a
            // null image from the graph also leaves the clipboard as it was.
            if (CanCopy)
            {
                System.Drawing.Bitmap graphImage = mGraphControl.GetGraphImage();
                if (graphImage != null)
                {
                    // The bitmap is not disposed: a clipboard may keep the object itself. Copy
                    // always returns empty text because the result is an image.
                    System.Windows.Forms.Clipboard.SetImage(graphImage);
                }
            }
            return string.Empty;
        }

        public bool CanSelectAll
        {
            get
            {
                // Selection has no local fallback here, unlike the list adapter: the timeline item
                // selection always decides.
                return mGraphControl.TimelineItemSelection.CanSelectAll;
            }
        }
        public void SelectAll()
        {
            mGraphControl.TimelineItemSelection.SelectAll();
        }

        public int HelpTopicId
        {
            get
            {
                return mHelpTopicId;
            }
        }

    }
} // namespace NationalInstruments.TestStand.Profiler
