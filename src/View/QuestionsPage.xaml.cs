/*
 * Hands its navigation and itself to the injected view model, then binds to it. The page scrolls
 * back to the top whenever the view model raises PageChanged, and it passes back presses and
 * appearance to the view model.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class QuestionsPage : ContentPage
{
    private QuestionsViewModel questionsViewModel;

    public QuestionsViewModel ViewModel => questionsViewModel;

    public QuestionsPage(QuestionsViewModel questionsViewModel)
    {
        InitializeComponent();

        questionsViewModel.Navigation = Navigation;
        questionsViewModel.CurrentPage = this;

        BindingContext = questionsViewModel;

        this.questionsViewModel = questionsViewModel;

        this.questionsViewModel.PageChanged += () =>
        {
            // Jumps to the top without animation, and the returned task is not awaited.
            QuestionsPageScrollView.ScrollToAsync(0, 0, false);
        };
    }

	protected override bool OnBackButtonPressed()
	{
        questionsViewModel.onBackClicked();
		// Returning true marks the back press as handled, so the platform does not pop this page
		// itself.
		return true;
	}

	protected override void OnAppearing()
	{
		questionsViewModel.OnAppearing();
		base.OnAppearing();
	}
}
