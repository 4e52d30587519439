/*
 * Builds the checkbox view, tints its checkbox with the theme color, and binds the given view
 * model.
 */
namespace TalviBex.View;

public partial class CheckboxView : ContentView
{
    public CheckboxView(Viewmodel.QuestionViewModels.CheckboxViewModel checkboxViewModel)
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates _checkbox.
        _checkbox.Color = Model.Constants.Colors.AppThemeColor;
        BindingContext = checkboxViewModel;
    }
}
