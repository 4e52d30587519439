/*
 * Holds one street name, set by the constructor and writable afterward.
 */
namespace TalviBex.Model;

public class StreetFilterItem
{
    public string Name { get; set; }

    public StreetFilterItem(string name)
    {
        Name = name;
    }
}
