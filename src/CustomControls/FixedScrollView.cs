/*
 * A ScrollView subclass that adds no members and changes no defaults.
 */
namespace TalviBex.CustomControls;

public class FixedScrollView : ScrollView
{
    public FixedScrollView()
    {

    }
}
