/*
 * Builds the XAML-defined queue-card question view and binds it to the given view model after
 * InitializeComponent.
 */
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace TalviBex.View.QuestionViews {
	public partial class QueuecardView : ContentView {
		public QueuecardView(QueuecardViewModel queuecardViewModel)
		{
			InitializeComponent();
			BindingContext = queuecardViewModel;
		}
	}
}
