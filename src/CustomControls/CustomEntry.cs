/*
 * Declares an Entry subclass that adds no members, so it behaves exactly as Entry.
 */
namespace TalviBex.CustomControls
{
  public  class CustomEntry : Entry
    {

    }
}
