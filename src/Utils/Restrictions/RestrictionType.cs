namespace TalviBex.Utils.Restrictions;

/// <summary>
/// What a restriction reads: an answer, a subject field, a product in the cart or a subject's extra field.
/// </summary>
public enum RestrictionType
{
    Question,
    Subject,
    Product,
    SubjectOther
}

/// <summary>
/// Comparisons written in a restriction's criteria: =, !=, &gt;=, &gt;, &lt;=, &lt;, CONTAINS, NOTCONTAINS, EMPTY, NOTBLANK.
/// </summary>
public enum RestrictionOperator
{
    Equal,
    NotEqual,
    GreaterThanOrEqual,
    GreaterThan,
    LessThanOrEqual,
    LessThan,
    Contains,
    NotContains,
    Empty,
    NotBlank
}

public enum RestrictionJoinOperator
{
    And,
    Or
}
