/*
 * Content view for a multi-line question; the MultiLineViewModel passed in becomes the binding
 * context for the controls that InitializeComponent builds from XAML.
 */
using Syncfusion.Maui.Core;
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace TalviBex.View.QuestionViews;

public partial class MultiLineView : ContentView
{
    public MultiLineView(MultiLineViewModel multiLineViewModel)
    {
        InitializeComponent();
        BindingContext = multiLineViewModel;
    }
}
