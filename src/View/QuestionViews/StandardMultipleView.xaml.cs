/*
 * Hosts a multiple-choice question layout whose bindings resolve against the view model passed in.
 */
namespace TalviBex.View.QuestionViews;

public partial class StandardMultipleView : ContentView
{
    public StandardMultipleView(Viewmodel.QuestionViewModels.StandardMultipleViewModel standardMultipleViewModel)
    {
        InitializeComponent();
        BindingContext = standardMultipleViewModel;
    }
}
