using System;
using System.Collections.Generic;
using System.Linq;
using TalviBex.Data.Local;
using TalviBex.Handlers;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Microsoft.Extensions.Logging;

namespace TalviBex.Viewmodel;

/// <summary>
/// Builds the map of subject pins and refreshes the selected pin from the local database when the
/// page reappears.
/// </summary>
public class WalklistMapViewModel : CoreViewModel
{
    private readonly INavigation navigation;
    private readonly Petition petition;

    public MyMap WalklistMap { get; set; }

    public WalklistMapViewModel(INavigation navigation, Petition petition)
    {
        this.navigation = navigation;
        this.petition = petition;
        this.setupWalklistMap();
    }

    public void OnAppearing()
    {
        try
        {
            if (this.WalklistMap.SelectedPin != null)
            {
                // The pin is refreshed with the subject of highest status at that address, so its
                // marker reflects the latest knock.
                var subjects = App.WalklistDatabase.GetSubjectsAtAddress(this.WalklistMap.SelectedPin.Subject.Address,
                    this.WalklistMap.SelectedPin.Subject.Apartment, "");

                if (subjects != null && subjects.Any())
                {
                    if (subjects.Count == 1)
                    {
                        this.WalklistMap.SelectedPin.Subject = subjects.First();
                    }
                    else
                    {
                        var subjectWithHighestStatus = subjects[0];
                        foreach (var subject in subjects)
                        {
                            subjectWithHighestStatus =
                                WalklistDatabaseController.highestStatus(subjectWithHighestStatus, subject);
                        }

                        this.WalklistMap.SelectedPin.Subject = subjectWithHighestStatus;
                    }
                }
                ((CustomMapHandler)this.WalklistMap.Handler).UpdateMarker(this.WalklistMap.SelectedPin);
            }
        }
        catch (Exception e)
        {
            Logger.CaptureException(e, "Could not refresh the selected pin");
        }
    }

    public void setupWalklistMap()
    {
        // Add the subject pins
        List<MyPin> pins = App.WalklistDatabase.GetSubjectMapPins();
        // With no pins the map is never created, and the page shows no map.
        if (pins.Count > 0)
        {
            // Limit the Map span to be half a mile
            Logger.CaptureMessage("Initializing Map with total locations " + pins.Count.ToString(), LogLevel.Information);
            this.WalklistMap = new MyMap(MapSpan.FromCenterAndRadius(pins[0].Location, Distance.FromMiles(0.5)))
            {
                IsShowingUser = true
            };
        }

        //Add Event handlers for map clicked event.
        this.WalklistMap?.MapClicked += WalklistMap_MapClicked;

        // Don't know how to do the data binding without serious refactoring,
        // so will just pass the navigation in as an argument.
        MyPin.navigation = this.navigation;
        MyPin.petition = this.petition;

        // Add pins after new map weas created (so they are added to the new map)
        foreach (var pin in pins)
        {
            this.WalklistMap.Pins.Add(pin);
        }
        this.OnPropertyChanged(nameof(this.WalklistMap));
    }

    private void WalklistMap_MapClicked(object sender, MapClickedEventArgs e)
    {
        // Deselect the pin
        this.WalklistMap.SelectedPin = null;
    }
}
