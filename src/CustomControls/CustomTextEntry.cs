/*
 * Another empty Entry subclass, a separate type from CustomEntry but identical in behavior.
 */
namespace TalviBex.CustomControls
{
    public class CustomTextEntry : Entry
    {

    }
}
