/*
 * Builds the XAML-defined screen question view and then sets the given view model as its binding
 * context, so its bindings read from that model.
 */
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace TalviBex.View.QuestionViews
{
    public partial class ScreenView : ContentView
    {
        public ScreenView(ScreenViewModel screenViewModel)
        {
            InitializeComponent();
            BindingContext = screenViewModel;
        }
    }
}
