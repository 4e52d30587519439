/*
 * Displays a XAML-defined view whose bindings draw their data from the standard question view
 * model passed in at construction.
 */
using TalviBex.Viewmodel.QuestionViewModels;
using Syncfusion.Maui.ListView;

namespace TalviBex.View.QuestionViews;

public partial class StandardQuestionView : ContentView
{
    public StandardQuestionView(StandardQuestionViewModel standardQuestionViewModel)
    {
	    InitializeComponent();
	    // Bindings in the XAML loaded above read their values from this view model.
	    BindingContext = standardQuestionViewModel;
	}

	private void StandardQuestion_Loaded(object sender, ListViewLoadedEventArgs e)
	{
	}

	private void StandardQuestion_Loaded_1(object sender, EventArgs e)
	{

	}
}
