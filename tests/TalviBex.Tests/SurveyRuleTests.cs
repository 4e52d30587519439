using Newtonsoft.Json;
using TalviBex.Model;
using TalviBex.Utils.Restrictions;

namespace TalviBex.Tests;

/// <summary>The survey's rules tested on the app's own code.</summary>
public class SurveyRuleTests
{
    /// <summary>
    /// Rules are "type criteria joiner" separated by ";". Answers: question 1 is "3", 2 is "Yes", 3 has none, 4 is "0";
    /// the subject lives in Bristol, is of party D and has 2 of product DON10 in the cart. Each rule joins what
    /// follows it with its own operator: "A AND; B OR; C" reads A AND (B OR C).
    /// </summary>
    [Theory]
    [InlineData("", true)]
    [InlineData("Question 2|=|YES AND", true)]
    [InlineData("Question 3|=|x AND", false)]
    [InlineData("Question 2|!=|no AND", true)]
    [InlineData("Question 3|!=|x AND", false)]
    [InlineData("Question 1|>=|3 AND", true)]
    [InlineData("Question 1|>|3 AND", false)]
    [InlineData("Question 1|<=|2 AND", false)]
    [InlineData("Question 1|<|4 AND", true)]
    [InlineData("Question 2|>|1 AND", false)]
    [InlineData("Question 2|CONTAINS|Ye AND", true)]
    [InlineData("Question 2|CONTAINS|ye AND", false)]
    [InlineData("Question 3|NOTCONTAINS|x AND", true)]
    [InlineData("Question 2|NOTCONTAINS|Ye AND", false)]
    [InlineData("Question 4|EMPTY|x AND", true)]
    [InlineData("Question 3|EMPTY|x AND", true)]
    [InlineData("Question 1|NOTBLANK|x AND", true)]
    [InlineData("Question 4|NOTBLANK|x AND", false)]
    [InlineData("Subject City|=|bristol AND", true)]
    [InlineData("SubjectOther Party|=|D AND", true)]
    [InlineData("Product DON10|>=|2 AND", true)]
    [InlineData("Question 99|=|1 AND", true)]
    [InlineData("Question 1|=|9 OR; Question 2|=|Yes AND", true)]
    [InlineData("Question 1|=|3 AND; Question 2|=|No OR", false)]
    [InlineData("Question 1|=|9 OR; Question 2|=|Yes AND; Question 4|=|1 AND", false)]
    [InlineData("Question 1|=|3 OR; Question 2|=|No AND; Question 4|=|1 AND", true)]
    [InlineData("Question 1|=|9 AND; Question 2|=|No OR; Question 4|EMPTY|x AND", false)]
    public void RestrictionsShowAQuestionOnlyWhenTheirRulesHold(string rules, bool shown)
    {
        var petition = new Petition { Questions = Enumerable.Range(1, 5).Select(id => new Question { Id = id }).ToList() };
        var answers = new PetitionAnswers(new Subject { City = "Bristol", Other = new Dictionary<string, string> { ["Party"] = "D" } });
        answers.Cart = new Cart { Items = { new ProductOrder("DON10", 2, "10") } };
        answers.Answers.AddRange([new QuestionAnswer(1, "3"), new QuestionAnswer(2, "Yes"), new QuestionAnswer(4, "0")]);
        var question = petition.Questions[4];
        question.Restrictions = rules == "" ? null : JsonConvert.SerializeObject(rules.Split("; ").Select(r => r.Split(' '))
            .Select(r => new Restriction { type = r[0], criteria = r[1], joiningOperator = r[2] }));

        Assert.Equal(shown, RestrictionEvaluator.IsRestrictedQuestionAvailable(question, petition, answers));
    }
}
