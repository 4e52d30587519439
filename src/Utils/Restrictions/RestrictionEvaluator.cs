/*
 * Turns a question's restriction rules into an expression tree and evaluates it against the
 * petition and the answers given so far. IsRestrictedQuestionAvailable drops Question rules whose
 * target question is not in the petition. Parse folds the remaining rules right to left into
 * binary nodes. Evaluate then walks the tree, fetching each rule's actual value with ValueOf and
 * testing it with Compare.
 */
using TalviBex.Model;

namespace TalviBex.Utils.Restrictions;

/// <summary>
/// Decides whether a question's restrictions let it be shown, given the survey so far.
/// </summary>
public static class RestrictionEvaluator
{
    /// <summary>
    /// True for a question without restrictions. Each restriction joins what follows it with its own
    /// operator, so "A, OR" then "B, AND" then "C" reads A OR (B AND C).
    /// </summary>
    public static bool IsRestrictedQuestionAvailable(Question question, Petition petition, PetitionAnswers answers)
    {
        // A rule on a question the script does not hold is passed over.
        var expression = Parse(question?.GetRestrictions()?.QuestionRestrictions?.FindAll(r => !Restriction.Question.Equals(r.type, StringComparison.OrdinalIgnoreCase)
            || petition?.Questions?.Exists(q => q.Id.ToString() == r.criteria?.Split('|')[0]) == true));
        // No expression means no restrictions, or none that survived parsing, so the question is
        // shown.
        return expression == null || Evaluate(expression, petition, answers);
    }

    public static RestrictionExpression Parse(List<Restriction> restrictions)
    {
        RestrictionExpression expression = null;
        // Walking from last to first makes each earlier rule the left side of a node whose right
        // side is everything after it. With A (OR), B (AND) and C, step one gives C, then B AND C,
        // then A OR (B AND C). The last rule's own joining operator is never read.
        for (int i = (restrictions?.Count ?? 0) - 1; i >= 0; i--)
        {
            var restriction = restrictions[i];
            // Criteria read "name|operator|value", so "12|>=|3" targets question 12 with
            // GreaterThanOrEqual and "3"; segments after the third are ignored.
            var criteria = restriction.criteria?.Split('|');
            // A skipped rule takes its joining operator with it: if B is dropped from A (OR), B
            // (AND), C, the result is A OR C. Enum.TryParse ignores case here, and numeric text
            // also parses.
            if (criteria == null || criteria.Length < 3
                || !Enum.TryParse(restriction.type, true, out RestrictionType type)
                || !Operators.TryGetValue(criteria[1], out var comparison))
            {
                continue;
            }
            var rule = new RestrictionEvaluationExpression(type, comparison, criteria[0], criteria[2]);
            // Anything but Or, including null, joins with And.
            var join = Restriction.Or.Equals(restriction.joiningOperator, StringComparison.OrdinalIgnoreCase)
                ? RestrictionJoinOperator.Or : RestrictionJoinOperator.And;
            expression = expression == null ? rule : new BinaryRestrictionExpression(rule, join, expression);
        }
        return expression;
    }

    /// <summary>
    /// Keys match exactly, so a lowercase "contains" is not recognised and its rule is dropped.
    /// </summary>
    private static readonly Dictionary<string, RestrictionOperator> Operators = new()
    {
        ["="] = RestrictionOperator.Equal,
        ["!="] = RestrictionOperator.NotEqual,
        [">="] = RestrictionOperator.GreaterThanOrEqual,
        [">"] = RestrictionOperator.GreaterThan,
        ["<="] = RestrictionOperator.LessThanOrEqual,
        ["<"] = RestrictionOperator.LessThan,
        ["CONTAINS"] = RestrictionOperator.Contains,
        ["NOTCONTAINS"] = RestrictionOperator.NotContains,
        ["EMPTY"] = RestrictionOperator.Empty,
        ["NOTBLANK"] = RestrictionOperator.NotBlank,
    };

    private static bool Evaluate(RestrictionExpression expression, Petition petition, PetitionAnswers answers)
    {
        switch (expression)
        {
            case BinaryRestrictionExpression binary:
                var left = Evaluate(binary.Left, petition, answers);
                // Short-circuits, so the right side is evaluated only when the left does not
                // already decide the result.
                return binary.Operator == RestrictionJoinOperator.Or
                    ? left || Evaluate(binary.Right, petition, answers)
                    : left && Evaluate(binary.Right, petition, answers);
            case RestrictionEvaluationExpression rule:
                return Compare(rule.Operator, ValueOf(rule, petition, answers), rule.Value);
            default:
                // Node types other than the two above count as satisfied.
                return true;
        }
    }

    private static string ValueOf(RestrictionEvaluationExpression rule, Petition petition, PetitionAnswers answers)
    {
        switch (rule.Type)
        {
            case RestrictionType.Question:
                // For Question rules the name is a question id; a non-numeric name or an id
                // missing from the petition gives null.
                var source = int.TryParse(rule.Name, out var questionId) ? petition?.Questions?.Find(q => q.Id == questionId) : null;
                return source == null ? null : answers?.GetAnswerForQuestion(source);
            case RestrictionType.Subject:
                // Looks up a public Subject property by name regardless of case; an unknown name
                // or a missing subject gives null.
                var property = typeof(Subject).GetProperty(rule.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                return answers?.Subject == null ? null : property?.GetValue(answers.Subject)?.ToString();
            case RestrictionType.SubjectOther:
                return answers?.Subject?.Other != null && answers.Subject.Other.TryGetValue(rule.Name, out var other) ? other : null;
            case RestrictionType.Product:
                // Takes the first cart item whose SKU matches exactly, including case, and returns
                // its quantity as text. No such item gives null, and a quantity of 0 gives "0";
                // EMPTY matches both.
                return answers?.Cart?.Items?.Find(item => item.SKU == rule.Name)?.Quantity.ToString();
            default:
                return null;
        }
    }

    /// <summary>
    /// Text comparisons ignore case except CONTAINS; the ordering ones compare whole numbers. A missing value
    /// matches only EMPTY and NOTCONTAINS, and "0" counts as empty.
    /// </summary>
    private static bool Compare(RestrictionOperator comparison, string actual, string expected)
    {
        // Both sides must parse as whole numbers, so "2.5" or null makes every ordering test
        // false; "3" > "2" is true.
        bool Numbers(Func<int, int, bool> test) =>
            int.TryParse(actual, out var a) && int.TryParse(expected, out var b) && test(a, b);

        return comparison switch
        {
            RestrictionOperator.Equal => actual != null && actual.Equals(expected, StringComparison.OrdinalIgnoreCase),
            RestrictionOperator.NotEqual => actual != null && !actual.Equals(expected, StringComparison.OrdinalIgnoreCase),
            RestrictionOperator.GreaterThanOrEqual => Numbers((a, b) => a >= b),
            RestrictionOperator.GreaterThan => Numbers((a, b) => a > b),
            RestrictionOperator.LessThanOrEqual => Numbers((a, b) => a <= b),
            RestrictionOperator.LessThan => Numbers((a, b) => a < b),
            RestrictionOperator.Contains => actual != null && actual.Contains(expected),
            RestrictionOperator.NotContains => actual == null || !actual.Contains(expected),
            RestrictionOperator.Empty => string.IsNullOrEmpty(actual) || actual == "0",
            RestrictionOperator.NotBlank => !string.IsNullOrEmpty(actual) && actual != "0",
            _ => true
        };
    }
}
