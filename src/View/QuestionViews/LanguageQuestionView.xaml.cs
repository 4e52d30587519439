/*
 * Content view for a language question whose XAML bindings read from the LanguageViewModel passed
 * to its constructor.
 */
using TalviBex.Viewmodel.QuestionViewModels;
using Syncfusion.Maui.ListView;

namespace TalviBex.View.QuestionViews;

public partial class LanguageQuestionView : ContentView
{
    public LanguageQuestionView(LanguageViewModel languageViewModel)
	{
		InitializeComponent();
		BindingContext = languageViewModel;
	}
}
