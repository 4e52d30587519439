/*
 * Map pin tied to a walklist subject; clicking its marker opens the detail page for that address.
 */
using Microsoft.Maui.Controls.Maps;
using Android.Gms.Maps.Model;
using TalviBex.View;
using TalviBex.Viewmodel;
using System.Collections.Generic;

namespace TalviBex.Model
{
    public class MyPin : Pin
    {
        public Subject Subject { get; set; }

        public int BackgroundColor { get; set; }

        public Marker Marker { get; set; }

		/// <summary>
		/// Static, so every pin shares it; it must be set before OnMarkerClicked runs, and petition
		/// is passed on even while it is still null.
		/// </summary>
		public static Microsoft.Maui.Controls.INavigation navigation;

		public static Petition petition = null;

		/// <summary>
		/// Reads the pin passed in rather than this one, and does not await PushAsync.
		/// </summary>
		public void OnMarkerClicked(MyPin SelectedPin)
		{
			List<Subject> subjects = App.WalklistDatabase.GetSubjectsAtAddress(SelectedPin.Subject.Address, SelectedPin.Subject.Apartment, "");
			navigation.PushAsync(new WalklistDetailsPage(new WalklistDetailsViewModel(
				new WalklistFilterViewModel(petition), new WalklistFilterViewModel.WalklistAddress(petition, SelectedPin.Subject.Address, SelectedPin.Subject.Apartment, subjects), false)));
		}
    }
}
