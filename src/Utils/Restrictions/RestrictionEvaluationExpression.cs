/*
 * Leaf restriction node: type and operator applied to a name/value pair.
 */
namespace TalviBex.Utils.Restrictions;

public record RestrictionEvaluationExpression(RestrictionType Type, RestrictionOperator Operator, string Name, string Value) : RestrictionExpression;
