using TalviBex.Class;
using TalviBex.Constant;
using TalviBex.CustomControls;
using TalviBex.Resource;
using TalviBex.Services;
using TalviBex.ViewModel;

namespace TalviBex.View;

public partial class ContactInfoView : ContentView
{
	public ContactInfoView()
	{
		InitializeComponent();
    }

	/// <summary>
	/// Every item builds all three inputs and lets IsSingleLine, IsMultiLine and IsCheckbox decide
	/// which show. With no flag set the item is empty. With several set, each matching input shows,
	/// and both text inputs edit the same AnswerStringValue.
	/// </summary>
	private static DataTemplate CreateQuestionTemplate()
	{
		return new DataTemplate(() =>
		{
			var singleLineLabel = new MyLabel { HorizontalTextAlignment = TextAlignment.Center };
			singleLineLabel.SetBinding(Label.TextProperty, "Text");

			var singleLineEntry = new TextEntry();
			singleLineEntry.SetBinding(TextEntry.TextProperty, "AnswerStringValue");

			var singleLineLayout = new StackLayout
			{
				Margin = new Thickness(20),
				Orientation = StackOrientation.Vertical
			};
			singleLineLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSingleLine");
			singleLineLayout.Children.Add(singleLineLabel);
			singleLineLayout.Children.Add(singleLineEntry);

			var multiLineLabel = new MyLabel { HorizontalTextAlignment = TextAlignment.Center };
			multiLineLabel.SetBinding(Label.TextProperty, "Text");

			// HeightRequest fixes the box at 200 units.
			var multiLineEditor = new Editor
			{
				Visual = VisualMarker.Material,
				BackgroundColor = Colors.Transparent,
				HeightRequest = 200
			};
			multiLineEditor.SetBinding(Editor.TextProperty, "AnswerStringValue");

			var multiLineLayout = new StackLayout { Margin = new Thickness(20) };
			multiLineLayout.SetBinding(VisualElement.IsVisibleProperty, "IsMultiLine");
			multiLineLayout.Children.Add(multiLineLabel);
			multiLineLayout.Children.Add(multiLineEditor);

			var answerCheckBox = new CheckBox();
			Grid.SetColumn(answerCheckBox, 0);
			answerCheckBox.SetBinding(CheckBox.IsCheckedProperty, "AnswerBoolValue", BindingMode.TwoWay);

			var checkBoxLabel = new MyLabel
			{
				FontSize = 12,
				LineBreakMode = LineBreakMode.WordWrap
			};
			Grid.SetColumn(checkBoxLabel, 1);
			checkBoxLabel.SetBinding(Label.TextProperty, "Text");

			// Column 0 is fixed at 50 units for the box. The star column takes the remaining
			// width, so WordWrap breaks long wording inside it.
			var checkBoxGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(new GridLength(50)),
					new ColumnDefinition(GridLength.Star)
				}
			};
			checkBoxGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCheckbox");
			checkBoxGrid.Children.Add(answerCheckBox);
			checkBoxGrid.Children.Add(checkBoxLabel);

			var rootLayout = new StackLayout { Orientation = StackOrientation.Vertical };
			rootLayout.Children.Add(singleLineLayout);
			rootLayout.Children.Add(multiLineLayout);
			rootLayout.Children.Add(checkBoxGrid);
			return rootLayout;
		});
	}
}
