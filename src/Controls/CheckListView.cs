/*
 * Extends the Syncfusion list view with one button that expands or collapses every group at once,
 * keeping the state in a flag and swapping the chevron icon to match.
 */
using CommunityToolkit.Mvvm.Input;
using TalviBex.Model;
using TalviBex.Utils;
using MvvmHelpers;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace TalviBex.Controls;

public partial class CheckListView : SfListView
{
    private SearchCriteria _searchCriteria = new();
    private bool isExpanded = false;

    public CheckListView()
    {
        InitializeComponent();
    }   

    private void ToggleClicked(object sender, EventArgs e)
    {
        if (ItemsSource is null) return;
        
        if (isExpanded)
        {
            this.CollapseAll();
            this.ExpandButton.Text = FAIcons.ChevronDown;
        }
        else
        {
            this.ExpandAll();
            this.ExpandButton.Text = FAIcons.ChevronUp;
        }

        // The flag flips only after a toggle ran, so a click while ItemsSource is null leaves
        // state and icon unchanged.
        isExpanded = !isExpanded;
    }
}
