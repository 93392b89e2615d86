using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Trivia.Contracts
{
    /// <summary>
    /// Type decides which optional fields must be set. A choice question needs Choices and
    /// CorrectChoice, and a number question needs Number, because the reply rules read them without
    /// null checks.
    /// </summary>
    public record TriviaQuestion(
        string Id,
        string Category,
        string Question,
        IReadOnlyList<string>? Answers = null,
        string Type = QuestionTypes.Typed,
        bool? IsTrue = null,
        IReadOnlyList<string>? Choices = null,
        int? CorrectChoice = null,
        double? Number = null,
        string? Unit = null,
        IReadOnlyList<string>? Items = null,
        double? Line = null,
        double? Min = null,
        double? Max = null,
        string Scale = QuestionTypes.Linear,
        string? Difficulty = null,
        double? Step = null,
        bool? Decades = null)
    {
        /// <summary>
        /// Decades always step by 10, whatever Step says. Otherwise the step is Step, or 1 when
        /// Step is unset.
        /// </summary>
        public double SliderStep => Decades == true ? 10 : Step ?? 1;
    }

    public record TopicInfo(
        string Id,
        string Name);

    public static class QuestionDifficulties
    {
        public const string Easy = "easy";
        public const string Medium = "medium";
        public const string Hard = "hard";

        public static readonly IReadOnlyList<string> All = new[] { Easy, Medium, Hard };
    }

    public static class QuestionTypes
    {
        public const string Typed = "typed";
        public const string TrueFalse = "trueFalse";
        public const string Choice = "choice";
        public const string Number = "number";
        public const string Order = "order";
        public const string OverUnder = "overUnder";

        /// <summary>
        /// These are values for Scale, not question kinds, so they are left out of All.
        /// </summary>
        public const string Linear = "linear";
        public const string Log = "log";

        public static readonly IReadOnlyList<string> All =
            new[] { Typed, TrueFalse, Choice, Number, Order, OverUnder };
    }

    /// Which buttons a question puts on screen and what to accept when one is pressed.
    /// Every front end deals with these rules, so they live in the contracts.
    public static class QuestionReplies
    {
        public const string True = "true";
        public const string False = "false";
        public const string Over = "over";
        public const string Under = "under";

        /// The letter a marker presses for the choice at a position - "A", "B"...
        public static string Letter(int index) => ((char)('A' + index)).ToString();

        /// Every reply that counts as a win. There is more than one whenever a typed
        /// question's answers include synonyms.
        public static IReadOnlyList<string> Accepted(TriviaQuestion q) => q.Type switch
        {
            QuestionTypes.TrueFalse => new[] { q.IsTrue == true ? True : False },
            QuestionTypes.Choice => new[] { Letter(q.CorrectChoice!.Value) },
            QuestionTypes.OverUnder => new[] { q.Number > q.Line ? Over : Under },
            QuestionTypes.Number => new[] { Format(q.Number!.Value) },
            // A reply is the items in their order, so there isn't a fixed one.
            QuestionTypes.Order => Array.Empty<string>(),
            _ => q.Answers!
        };

        /// A reply that loses, for proving the other way round. Over-shooting a number is
        /// the obvious wrong answer, by one where a quarter more rounds back to it (0, 1, 2);
        /// typed questions get a reply no answer matches.
        public static string Wrong(TriviaQuestion q) => q.Type switch
        {
            QuestionTypes.TrueFalse => q.IsTrue == true ? False : True,
            QuestionTypes.Choice => q.CorrectChoice == 0 ? Letter(1) : Letter(0),
            QuestionTypes.OverUnder => q.Number > q.Line ? Under : Over,
            QuestionTypes.Number => Format(Math.Round(q.Number!.Value * 1.25) is var over && over != q.Number ? over : q.Number.Value + 1),
            _ => "No idea"
        };

        /// What the marker sees.
        public static string Shown(TriviaQuestion q) => q.Type switch
        {
            QuestionTypes.OverUnder => Show(q, Accepted(q)[0]) + " (" + WithUnit(q, q.Number!.Value) + ")",
            QuestionTypes.Number => WithUnit(q, q.Number!.Value),
            QuestionTypes.Order => string.Join(" → ", q.Items!),
            _ => Show(q, Accepted(q)[0])
        };

        /// What the marker sees, for one reply - "B) Tiger" rather than "B". Returns the
        /// reply unchanged if it is not one of the buttons.
        public static string Show(TriviaQuestion q, string reply) => q.Type switch
        {
            QuestionTypes.TrueFalse => reply == True ? "True" : reply == False ? "False" : reply,
            QuestionTypes.Choice => ChoiceIndex(q, reply) is int i ? Letter(i) + ") " + q.Choices![i] : reply,
            QuestionTypes.OverUnder => reply == Over ? "Over" : reply == Under ? "Under" : reply,
            QuestionTypes.Number when q.Decades == true => reply + "s",
            _ => reply
        };

        /// The position a reply of A-D corresponds to. Null when the reply isn't one of
        /// the buttons.
        public static int? ChoiceIndex(TriviaQuestion q, string reply)
        {
            var trimmed = reply.Trim().ToUpperInvariant();
            // Only a single letter counts. "AB", "" and anything below 'A' become -1, and lower
            // case is accepted because of the upper-casing.
            var index = trimmed.Length == 1 ? trimmed[0] - 'A' : -1;

            // A letter past the last choice, such as "E" with four choices, gives null.
            return index >= 0 && index < q.Choices!.Count ? index : null;
        }

        /// The same question with its choices shown in a different order, so the correct one
        /// moves too.
        public static TriviaQuestion WithChoicesShuffled(TriviaQuestion q, Random random)
        {
            // Other kinds come back unchanged and take nothing from the random source.
            if (q.Type != QuestionTypes.Choice)
            {
                return q;
            }

            // The choices are shuffled in a copy, so the question passed in keeps its own order.
            var shown = new List<string>(q.Choices!);

            for (var i = shown.Count - 1; i > 0; i--)
            {
                // Next(i + 1) lets j equal i, so an item can stay where it is. Excluding i would
                // rule out some orders and bias the shuffle.
                var j = random.Next(i + 1);
                (shown[i], shown[j]) = (shown[j], shown[i]);
            }

            return WithChoicesAs(q, shown);
        }

        /// The same question with its choices shown in `shown`'s order, the correct one
        /// moving wherever its text lands - so a play that has to survive a round trip can
        /// name the order it showed. Shuffling it again instead can put the right answer
        /// under another letter. `shown` has to be the same choices - anything else is a
        /// different question, and that's a bug worth stopping rather than playing.
        public static TriviaQuestion WithChoicesAs(TriviaQuestion q, IReadOnlyList<string> shown)
        {
            if (q.Type != QuestionTypes.Choice)
            {
                return q;
            }

            // Except compares as sets, so the count check is what rules out a missing choice
            // replaced by a repeat. For choices [Cat, Dog, Tiger], [Tiger, Cat, Dog] passes while
            // [Cat, Dog] fails.
            if (shown.Count != q.Choices!.Count || q.Choices.Except(shown).Any())
            {
                throw new ArgumentException(
                    $"Question {q.Id}: the shown choices aren't the question's choices.", nameof(shown));
            }

            // The correct choice is found again by its text, so it follows that text to its new
            // position; with repeated texts the first match is taken.
            var correct = shown.ToList().IndexOf(q.Choices[q.CorrectChoice!.Value]);

            return q with { Choices = shown, CorrectChoice = correct };
        }

        /// A reply for an order question - the positions of the shown items, in the order
        /// they are to be tapped. Positions, not texts.
        public static string OrderReply(IReadOnlyList<string> shown, IReadOnlyList<string> inOrder) =>
            string.Join(",", inOrder.Select(item => shown.ToList().IndexOf(item)));

        /// The items in the order a reply names them, or null if it doesn't name a valid,
        /// duplicate-free arrangement of every position.
        public static IReadOnlyList<string>? OrderItems(IReadOnlyList<string> shown, string reply)
        {
            var positions = reply.Split(',');
            var ordered = new List<string>();

            foreach (var position in positions)
            {
                // int.TryParse allows surrounding spaces, so "2, 0, 1" is read like "2,0,1". A
                // position named twice is caught through its item, so "0,0,1" gives null.
                if (!int.TryParse(position, out var index) || index < 0 || index >= shown.Count ||
                    ordered.Contains(shown[index]))
                {
                    return null;
                }

                ordered.Add(shown[index]);
            }

            // A reply naming only some positions is rejected, so "2,0" for three items gives null.
            // An empty reply splits into one empty position, fails to parse and also gives null.
            return ordered.Count == shown.Count ? ordered : null;
        }

        /// How a number is accepted and shown: invariant decimal point and no trailing zeros,
        /// whatever the locale.
        public static string Format(double number) => number.ToString("0.##", CultureInfo.InvariantCulture);

        private static string WithUnit(TriviaQuestion q, double number)
        {
            if (q.Decades == true)
            {
                return Format(number) + "s"; // decades carry no unit - "1960s", not "1960s years"
            }

            // A blank unit shows the number alone: 42 with "km" gives "42 km", and 42 with no unit
            // gives "42".
            return string.IsNullOrWhiteSpace(q.Unit) ? Format(number) : Format(number) + " " + q.Unit;
        }
    }
}
