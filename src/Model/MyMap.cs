/*
 * MAUI map that also tracks a selected pin and a list of custom pins; MyPins stays null until it
 * is assigned.
 */
using TalviBex.Viewmodel;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using System.Collections.Generic;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace TalviBex.Model
{
    public class MyMap : Map
    {
        public MyMap(MapSpan region) : base(region)
        {
        }

        public MyPin SelectedPin { get; set; }

        public List<MyPin> MyPins { get; set; }
    }
}
