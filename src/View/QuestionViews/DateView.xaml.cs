/*
 * Loads the date question layout and binds it to the given view model.
 */
using TalviBex.Viewmodel.QuestionViewModels;

namespace TalviBex.View.QuestionViews;

public partial class DateView : ContentView
{
	public DateView(DateViewModel dateViewModel)
	{
		InitializeComponent();

        #region Binding
        // XAML bindings in this view resolve against this view model.
        BindingContext = dateViewModel;
        #endregion
    }
}
