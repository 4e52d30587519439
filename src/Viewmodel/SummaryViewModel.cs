/*
 * Builds the read-only review shown before submitting. It holds a contact block drawn from the
 * petition's contact questions, one cart line per product with the cart's payment type, and a
 * question-and-answer line for each question that is neither contact info nor donation. Next
 * creates a SubmitViewModel over the same answers and pushes the submit page.
 */
using TalviBex.Model;
using TalviBex.View;

namespace TalviBex.Viewmodel
{
	public class SummaryViewModel : QuestionsViewModel
	{
		private ContactInfoViewModel contactInfo;
		public ContactInfoViewModel ContactInfo
		{
			get => contactInfo;
			set => SetProperty(ref contactInfo, value);
		}
		private CartViewModel cart;
		public CartViewModel Cart
		{
			get => cart;
			set => SetProperty(ref cart, value);
		}

		private List<QuestionAnswerViewModel> questionAnswers;
		public List<QuestionAnswerViewModel> QuestionAnswers
		{
			get => questionAnswers;
			set => SetProperty(ref questionAnswers, value);
		}
		public SummaryViewModel(PetitionAnswers surveyAnswers) : base(surveyAnswers,false,false)
		{
			InitializeSummaryData(surveyAnswers);
		}

		/// <summary>
		/// Each tap creates a new SubmitViewModel, stores it in the inherited submitViewModel field
		/// and pushes a new submit page.
		/// </summary>
		public override async Task onNextClicked()
		{
			submitViewModel = new SubmitViewModel(this.SurveyAnswers);
			await Navigation.PushAsync(new SubmitPage(submitViewModel));
		}

		private void InitializeSummaryData(PetitionAnswers surveyAnswers)
		{
			var petition = GlobalPetition;

			ContactInfo = new ContactInfoViewModel(petition, surveyAnswers);
			Cart = new CartViewModel(surveyAnswers.Cart);

			QuestionAnswers = petition.Questions
				.Where(q => !q.IsContactInfo() && !q.IsContactInfoQuestion() && !q.IsDonation())
				.Select(q => new QuestionAnswerViewModel(q, petition, surveyAnswers))
				.ToList();
		}

		public sealed class ContactInfoViewModel
		{
			/// <summary>
			/// Maps each contact question's variable, such as "$CITY", to its raw answer; a
			/// duplicate variable among the contact questions makes ToDictionary throw.
			/// </summary>
			private readonly IDictionary<string, string> contactInfoByVariable;

			/// <summary>
			/// Missing keys and null answers both read as an empty string, and values are trimmed,
			/// so the properties below never return null.
			/// </summary>
			public string this[string key] => contactInfoByVariable.ContainsKey(key)
				? contactInfoByVariable[key]?.Trim() ?? string.Empty
				: string.Empty;

			/// <summary>
			/// With both names missing this yields a single space; with only a last name, the
			/// result has a leading space.
			/// </summary>
			public string Name => this["$FIRST_NAME"] + " " + this["$LAST_NAME"];

			public string Address1 => this["$ADDRESS"];
			public string Address2 => this["$APARTMENT"];
			public string CityStateAndZip => $"{this["$CITY"]}, {this["$STATE"]} {this["$ZIP"]}";
			public string HomePhone => this["$HOME"];
			public string CellPhone => this["$CELL"];
			public string Email => this["$EMAIL"];

			public string[] FullContactInfoLines
			{
				get
				{
					var contactInfo = GetFullContactInfoLines().ToArray();
					// Returns null rather than an empty array when no contact line has content.
					return contactInfo.Length == 0 ? null : contactInfo;
				}
			}
			public ContactInfoViewModel(Petition petition, PetitionAnswers answers)
			{
				this.contactInfoByVariable = petition.GetContactInfoQuestiona().ToDictionary(
					x => x.Variable,
					x => answers.GetAnswerForQuestion(x));
			}

			private bool IsAnyPresent(params string[] keys)
			{
				return keys != null && keys.Any(x => !string.IsNullOrWhiteSpace(this[x]));
			}

			private bool IsPresent(string key)
			{
				// Unlike the indexer, this checks the raw value and treats null, empty and
				// whitespace-only answers as absent.
				return contactInfoByVariable.ContainsKey(key) && !string.IsNullOrWhiteSpace(contactInfoByVariable[key]);
			}

			private IEnumerable<string> GetFullContactInfoLines()
			{
				// Lines come out in a fixed order: name, address, apartment, city/state/zip, home
				// phone, cell phone, email, each only when it has content.
				if (IsAnyPresent("$FIRST_NAME", "$LAST_NAME"))
				{
					yield return Name;
				}
				if (IsPresent("$ADDRESS"))
				{
					yield return Address1;
				}
				if (IsPresent("$APARTMENT"))
				{
					yield return Address2;
				}
				if (IsAnyPresent("$CITY", "$STATE", "$ZIP"))
				{
					// City and state give "Springfield, IL 62701". City and zip without state give
					// "Springfield 62701". City alone gives "Springfield". Without city, state and
					// zip give "IL 62701".
					yield return IsPresent("$CITY")
						? IsPresent("$STATE")
							? $"{this["$CITY"]}, {this["$STATE"]} {this["$ZIP"]}"
							: IsPresent("$ZIP")
								? this["$CITY"] + " " + this["$ZIP"]
								: this["$CITY"]
						: this["$STATE"] + " " + this["$ZIP"];
				}

				if (IsPresent("$HOME"))
				{
					yield return HomePhone;
				}
				if (IsPresent("$CELL"))
				{
					yield return CellPhone;
				}
				if (IsPresent("$EMAIL"))
				{
					yield return Email;
				}
			}
		}

		public sealed class CartViewModel
		{
			private readonly List<ProductViewModel> products;

			public List<ProductViewModel> Products => this.products;

			public CartViewModel(Cart cart)
			{
				// A null cart yields an empty product list, so the summary shows no products.
				if (cart == null)
				{
					this.products = new List<ProductViewModel>();
					return;
				}

				var paymentType = GetPaymentTypeFrom(cart);

				// Every product shares the single payment type worked out for the cart.
				this.products = cart.Items.Select(x => new ProductViewModel(x, paymentType)).ToList();
			}

			private string GetPaymentTypeFrom(Cart cart)
			{
				// Cash takes precedence over the method type; a missing or unrecognized method
				// shows "UNKNOWN".
				if (cart?.IsCash == true)
					return "Cash";

				return cart?.PaymentMethodType switch
				{
					Constants.PaymentMethodType.CC => "Credit Card",
					Constants.PaymentMethodType.ACH => "E-Check",
					_ => "UNKNOWN",
				};
			}
		}

		public sealed class ProductViewModel
		{
			private readonly ProductOrder product;
			private readonly string paymentType;

			public string Description => product.SKU;
			/// <summary>
			/// The cost text is shown as stored after a dollar sign, with no number formatting.
			/// </summary>
			public string Amount => "$" + product.Cost;
			public string PaymentType => paymentType;

			public ProductViewModel(ProductOrder product, string paymentType)
			{
				this.product = product;
				this.paymentType = paymentType;
			}
		}

		public sealed class QuestionAnswerViewModel
		{
			private readonly string question;
			private readonly string answer;

			public string Question => question;
			public string Answer => answer;

			/// <summary>
			/// Unanswered questions show in red; answered ones use black on the light theme and
			/// white on any other theme.
			/// </summary>
			public Color FontColor => string.IsNullOrWhiteSpace(answer)
				? Colors.Red
				: Application.Current.RequestedTheme != AppTheme.Light ? Colors.White : Colors.Black;

			public QuestionAnswerViewModel(Question question, Petition petition, PetitionAnswers petitionAnswers)
			{
				this.question = question.Title;
				// Choice answers are matched by exact id: a single choice is saved as its id, several
				// as a list of quoted ids such as ["4","9"]. When an answer was typed into "other",
				// its text is shown as is.
				if (question.IsStandardMultiple() || question.IsStandard() || question.IsStandardOther())
				{
					var questionAnswerModel = petitionAnswers.Answers.Find(x => x.Question == question.Id);
					var encodedAnswer = petitionAnswers.GetAnswerForQuestion(question);
					// A stored "4" matches only choice 4, by equality. A stored ["4","9"] matches
					// choices 4 and 9 through their quoted form, but not 14 or 49, and the matched
					// values are joined with ", ".
					if (encodedAnswer == null)
						this.answer = string.Empty;
					else if (questionAnswerModel.IsOtherAnswer)
						this.answer = encodedAnswer;
					else
						this.answer = string.Join(", ", petition
							.GetAnswers(question)
							.Where(x => encodedAnswer == x.Id.ToString() || encodedAnswer.Contains($"\"{x.Id}\""))
							.Select(x => x.Value));
				}
				else if (question.IsSignature())
				{
					// Counts as signed only when a stored answer exists and reports HasValue;
					// otherwise the answer stays null and shows in red.
					var hasSignature = petitionAnswers.Answers.Find(x => x.Question == question.Id) is { HasValue: true };
					if (hasSignature)
						this.answer = "Has Signature";
				}
				else if (question.IsPicture())
				{
					// A picture counts only when its stored Answer is non-empty.
					var hasPicture = petitionAnswers.Answers.Find(x => x.Question == question.Id) is { Answer.Length: > 0 };
					if (hasPicture)
						this.answer = "Has Picture";
				}
				else if (question.IsCheckbox())
				{
					// Checkbox and date answers use the stored StringAnswer, which is null when
					// the question has no stored answer.
					var checkAnswer = petitionAnswers.Answers.Find(x => x.Question == question.Id);
					this.answer = checkAnswer?.StringAnswer;
				}
				else if(question.IsDate())
				{
					var dateAnswer = petitionAnswers.Answers.Find(x => x.Question == question.Id);
					this.answer = dateAnswer?.StringAnswer;
				}
				else
				{
					// All other question types use the answer lookup's text directly.
					this.answer = petitionAnswers.GetAnswerForQuestion(question);
				}
			}
		}
	}
}
