/*
 * Tree node joining two restriction sub-expressions with a join operator.
 */
namespace TalviBex.Utils.Restrictions;

public record BinaryRestrictionExpression(RestrictionExpression Left, RestrictionJoinOperator Operator, RestrictionExpression Right) : RestrictionExpression;
