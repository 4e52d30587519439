/*
 * Empty base record shared by the binary and leaf restriction nodes.
 */
namespace TalviBex.Utils.Restrictions;

public record RestrictionExpression();
