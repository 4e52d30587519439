/*
 * Keeps a list choice and a free-text Other entry mutually exclusive: picking a list item clears
 * the entry, and focusing the entry clears the view model's selected answer.
 */
namespace TalviBex.View.QuestionViews;

public partial class StandardOtherQuestionView : ContentView
{
    readonly Viewmodel.QuestionViewModels.StandardOtherViewModel viewModel;

    public StandardOtherQuestionView(Viewmodel.QuestionViewModels.StandardOtherViewModel standardOtherViewModel)
    {
        InitializeComponent();
        // The field is kept so Other_Focused can clear SelectedAnswer without casting
        // BindingContext.
        BindingContext = viewModel = standardOtherViewModel;
    }

    public StandardOtherQuestionView()
    {
        InitializeComponent();
    }

    private void StandardOtherQuestion_SelectionChanged(object sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
        {
            Other.Text = null;
        }
    }

    private void StandardOtherQuestion_Loaded(object sender, Syncfusion.Maui.ListView.ListViewLoadedEventArgs e)
    {
    }

    private void Other_Focused(object sender, FocusEventArgs e)
    {
        viewModel.SelectedAnswer = null;
    }

    private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A change that only removes items leaves CurrentSelection empty and keeps the typed text.
        if (e.CurrentSelection.Count > 0)
        {
            Other.Text = null;
            Other.Unfocus();
        }
    }

}
