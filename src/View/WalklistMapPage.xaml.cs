using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class WalklistMapPage : ContentPage
{
	/// <summary>
	/// Receives the view model through its constructor and makes it the binding source for the
	/// page's XAML bindings.
	/// </summary>
	public WalklistMapPage(WalklistMapViewModel walklistMapViewModel)
	{
		InitializeComponent();
		BindingContext = walklistMapViewModel;
	}

	protected override void OnAppearing()
	{
		// Skips the call when the binding context is null or has been replaced by another type.
		if (BindingContext is WalklistMapViewModel viewModel)
		{
			viewModel.OnAppearing();
		}

		base.OnAppearing();
	}
}
