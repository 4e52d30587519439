/*
 * Builds the view from its markup and binds it to the YesNoViewModel given by the caller.
 */
using TalviBex.Viewmodel.QuestionViewModels;

namespace TalviBex.View.QuestionViews
{
    public partial class YesNoView : ContentView
    {
        public YesNoView(YesNoViewModel yesNoViewModel)
        {
            InitializeComponent();
            BindingContext = yesNoViewModel;
        }
    }
}
