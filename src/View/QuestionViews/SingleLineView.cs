/*
 * Binds a one-line answer view to its view model and, once loaded, takes the entry's return key
 * type from it.
 */
namespace TalviBex.View.QuestionViews;

using TalviBex.CustomControls;
using TalviBex.Viewmodel.QuestionViewModels;

public partial class SingleLineView
{
    public SingleLineView(SingleLineViewModel singleLineViewModel)
    {
        this.InitializeComponent();

        this.BindingContext = singleLineViewModel;
        this.Loaded += this.SingleLineView_Loaded;
    }

    private void SingleLineView_Loaded(object sender, EventArgs e)
    {
        // The type check skips the assignment if BindingContext was replaced with another type
        // before loading.
        if (this.BindingContext is SingleLineViewModel singleLineViewModel)
        {
            this.Answer_Entry.ReturnType = singleLineViewModel.ReturnLastOne;
        }
    }
}
