using TalviBex.Model;
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class WalklistDetailsPage : ContentPage
{
    private readonly WalklistDetailsViewModel walklistDetailsViewModel;

    public WalklistDetailsPage(WalklistDetailsViewModel walklistDetailsViewModel)
    {
        InitializeComponent();
        // The view model pushes the survey and text pages through this page's stack.
        walklistDetailsViewModel.Navigation = Navigation;
        this.walklistDetailsViewModel = walklistDetailsViewModel;
        BindingContext = walklistDetailsViewModel;
    }

    /// <summary>
    /// Each row's buttons inherit the row's subject as their binding context.
    /// </summary>
    private static Subject SubjectOf(object sender) => (sender as BindableObject).BindingContext as Subject;

    /// <summary>
    /// A canvassed subject is neither surveyed nor knocked again; the view model tells the user.
    /// </summary>
    private void StartSurvey_Clicked(object sender, EventArgs e)
    {
        var subject = SubjectOf(sender);
        if (subject.IsCanvassed)
            walklistDetailsViewModel.ShowSubjectCanvassedError();
        else
            walklistDetailsViewModel.startSurvey(subject);
    }

    private void Knock_Clicked(object sender, EventArgs e)
    {
        var subject = SubjectOf(sender);
        if (subject.IsCanvassed)
            walklistDetailsViewModel.ShowSubjectCanvassedError();
        else
            walklistDetailsViewModel.knockSubject(subject);
    }

    private void Text_Clicked(object sender, EventArgs e)
    {
        walklistDetailsViewModel.OpenTextMessagePopup(SubjectOf(sender));
    }

    private void KnockHousehold_Clicked(object sender, EventArgs e)
    {
        walklistDetailsViewModel.knockHoushold();
    }
}
