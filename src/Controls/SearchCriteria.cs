namespace TalviBex.Controls;

/// <summary>
/// What a CheckListView is filtered by.
/// </summary>
public class SearchCriteria
{
}
