/*
 * Holds the list read from the locations key, which stays null when that key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalviBex.Model
{
	public class LocationList
	{
		[JsonProperty("locations")]
		public List<Location> Locations { get; set; }
	}
}
