/*
 * Pins down how replies are judged and shown: typo-tolerant matching of typed answers, the right,
 * losing and displayed reply for each question type, choice shuffling, order encoding, number
 * parsing, partial credit, collecting one answer per player, and masking listed words. Most cases
 * are data rows traced through the shared fixtures in Q. The helper L turns a pipe-joined string
 * into the list the code under test takes. The formatting test swaps the current culture and
 * restores it in a finally block, so no other test sees the change.
 */
using System.Globalization;

namespace Tests.Rules;

public class AnswersTests
{
    /// <summary>
    /// Gives an empty array for null or "", so an InlineData value of "" stands for an empty list,
    /// not a list holding one empty string.
    /// </summary>
    static string[] L(string s) => string.IsNullOrEmpty(s) ? [] : s.Split('|');

    /// <summary>
    /// Typo tolerance grows with length, as the rows show: none at 3 or 4 letters, one at 6 or 7,
    /// two at 8. "Jamca" misses "Jamaica" because it lacks two letters.
    /// </summary>
    [Theory]
    [InlineData("londn", "London", true)]        // 6 letters allow one typo
    [InlineData("Shod", "Shed", false)]          // 4 letters allow none
    [InlineData("Lodnon", "London", true)]       // a swapped pair is one edit
    [InlineData("Jamca", "Jamaica", false)]      // 7 letters allow only one
    [InlineData("Prtugl", "Portugal", true)]     // 8 letters allow two
    [InlineData("cot", "cat", false)]            // 3 letters allow none
    [InlineData("Tigers", "Tiger", true)]        // a plural counts
    [InlineData("box", "boxes", true)]           // ... either way round
    [InlineData("ponies", "pony", false)]        // no y -> ies rule
    [InlineData("1999", "1998", false)]          // numbers get no typo
    [InlineData("?!", "...", false)]             // nothing typed is wrong
    [InlineData("NYC", "New York|NYC", true)]    // any accepted answer
    public void A_typed_answer_is_judged_against_the_accepted_ones(string typed, string accepted, bool right) =>
        Assert.Equal(right, AnswerMatcher.IsCorrect(typed, L(accepted)));

    /// <summary>
    /// Case is lowered, punctuation such as "&amp;" and "!" is dropped, runs of spaces collapse,
    /// outer spaces go, and a leading "the" or "an" is removed, so "  The Rock &amp; Roll! "
    /// becomes "rock roll".
    /// </summary>
    [Theory]
    [InlineData("  The Rock & Roll! ", "rock roll")]
    [InlineData("An Owl", "owl")]
    [InlineData("Answer", "answer")]             // only a whole first word is an article
    public void Normalizing_drops_case_punctuation_spaces_and_a_leading_article(string text, string normal) =>
        Assert.Equal(normal, AnswerMatcher.Normalize(text));

    /// <summary>
    /// The theories pick these fixtures by key. "choice" has its right answer at index 2 ("Tiger")
    /// and "choice0" at index 0, so letters C and A are expected for them.
    /// </summary>
    static readonly Dictionary<string, TriviaQuestion> Q = new()
    {
        ["tf"] = new("q", "c", "?", Type: QuestionTypes.TrueFalse, IsTrue: true),
        ["tfNo"] = new("q", "c", "?", Type: QuestionTypes.TrueFalse, IsTrue: false),
        ["choice"] = new("q", "c", "?", Type: QuestionTypes.Choice, Choices: ["Cat", "Dog", "Tiger", "Lion"], CorrectChoice: 2),
        ["choice0"] = new("q", "c", "?", Type: QuestionTypes.Choice, Choices: ["Cat", "Dog", "Tiger", "Lion"], CorrectChoice: 0),
        ["over"] = new("q", "c", "?", Type: QuestionTypes.OverUnder, Number: 50, Line: 40, Unit: "kg"),
        ["under"] = new("q", "c", "?", Type: QuestionTypes.OverUnder, Number: 30, Line: 40, Unit: "kg"),
        ["number"] = new("q", "c", "?", Type: QuestionTypes.Number, Number: 42, Unit: "km"),
        ["two"] = new("q", "c", "?", Type: QuestionTypes.Number, Number: 2, Unit: "goals"),
        ["bare"] = new("q", "c", "?", Type: QuestionTypes.Number, Number: 3.5, Unit: " "),
        ["decades"] = new("q", "c", "?", Type: QuestionTypes.Number, Number: 1960, Unit: "years", Decades: true),
        ["order"] = new("q", "c", "?", Type: QuestionTypes.Order, Items: ["a", "b", "c"]),
        ["typed"] = new("q", "c", "?", Answers: ["Paris", "Lutetia"]),
    };

    /// <summary>
    /// Each row checks three things together: the replies that count as right, one reply that
    /// loses, and the text shown at the reveal. A choice answer is accepted as its letter and shown
    /// as "letter) text". An order question accepts no typed reply and loses with "No idea".
    /// </summary>
    [Theory]
    [InlineData("tf", "true", "false", "True")]
    [InlineData("tfNo", "false", "true", "False")]
    [InlineData("choice", "C", "A", "C) Tiger")]
    [InlineData("choice0", "A", "B", "A) Cat")]
    [InlineData("over", "over", "under", "Over (50 kg)")]
    [InlineData("under", "under", "over", "Under (30 kg)")]
    [InlineData("number", "42", "52", "42 km")]
    [InlineData("two", "2", "3", "2 goals")]               // a quarter more rounds back to 2
    [InlineData("bare", "3.5", "4", "3.5")]
    [InlineData("decades", "1960", "2450", "1960s")]
    [InlineData("order", "", "No idea", "a → b → c")]
    [InlineData("typed", "Paris|Lutetia", "No idea", "Paris")]
    public void Each_type_names_its_right_reply_a_losing_one_and_what_the_marker_sees(string kind, string accepted, string wrong, string shown)
    {
        var q = Q[kind];
        // Equal compares the accepted replies element by element against L's split, so their order
        // matters.
        Assert.Equal(L(accepted), QuestionReplies.Accepted(q));
        Assert.Equal(wrong, QuestionReplies.Wrong(q));
        Assert.Equal(shown, QuestionReplies.Shown(q));
    }

    /// <summary>
    /// Show turns a reply that names a button into that button's label, matching letters in any
    /// case, so "b" becomes "B) Dog". Anything else passes through unchanged, such as "E" beyond
    /// four choices or free text on a typed question.
    /// </summary>
    [Theory]
    [InlineData("tf", "false", "False")]
    [InlineData("tf", "maybe", "maybe")]
    [InlineData("choice", "b", "B) Dog")]
    [InlineData("choice", "E", "E")]
    [InlineData("under", "over", "Over")]
    [InlineData("decades", "1970", "1970s")]
    [InlineData("typed", "Rome", "Rome")]
    public void A_reply_is_shown_as_its_button_or_unchanged(string kind, string reply, string shown) =>
        Assert.Equal(shown, QuestionReplies.Show(Q[kind], reply));

    /// <summary>
    /// ChoiceIndex trims spaces and ignores case, then accepts only a single letter from A up to
    /// the number of choices. Every other reply yields null, which the rows write as -1.
    /// </summary>
    [Theory]
    [InlineData(" b ", 1)]
    [InlineData("D", 3)]
    [InlineData("E", -1)]   // past the last choice
    [InlineData("AB", -1)]
    [InlineData("", -1)]
    [InlineData("@", -1)]   // below A
    public void A_choice_reply_names_a_position_only_as_one_letter_of_a_button(string reply, int index) =>
        Assert.Equal(index < 0 ? null : index, QuestionReplies.ChoiceIndex(Q["choice"], reply));

    /// <summary>
    /// Twenty seeded shuffles must each keep the same texts with CorrectChoice still on "Tiger",
    /// must give more than five distinct orders, and must put the right answer in every position at
    /// least once.
    /// </summary>
    [Fact]
    public void Shuffled_choices_keep_the_right_answer_under_its_text_and_leave_the_question_alone()
    {
        var q = Q["choice"];
        var orders = new HashSet<string>();
        var places = new HashSet<int>();
        for (var seed = 0; seed < 20; seed++)
        {
            // WithChoicesShuffled returns a new question; the last assertion checks that the
            // original is unchanged.
            var s = QuestionReplies.WithChoicesShuffled(q, new Random(seed));
            // Sorting both lists compares them as the same set of texts, so only their order may
            // differ.
            Assert.Equal(q.Choices.Order(), s.Choices.Order());
            Assert.Equal("Tiger", s.Choices[s.CorrectChoice!.Value]);
            orders.Add(string.Join(",", s.Choices));
            places.Add(s.CorrectChoice.Value);
        }
        Assert.True(orders.Count > 5);
        Assert.Equal([0, 1, 2, 3], places.Order());   // it lands anywhere, its own place too
        // Other tests share this fixture, so changing it here would change what they expect.
        Assert.Equal(["Cat", "Dog", "Tiger", "Lion"], q.Choices);

        // Other kinds come back as they are and take nothing from the random source.
        var random = new Random(3);
        // A question that is not a choice comes back as the very same instance.
        Assert.Same(Q["typed"], QuestionReplies.WithChoicesShuffled(Q["typed"], random));
        // If the shuffle had drawn from random, its next value would differ from that of a fresh
        // generator with the same seed.
        Assert.Equal(new Random(3).Next(), random.Next());
    }

    /// <summary>
    /// Naming the choices in a new order moves CorrectChoice to where "Tiger" now sits, index 0.
    /// </summary>
    [Fact]
    public void Choices_named_again_move_the_right_answer_with_its_text() =>
        Assert.Equal(0, QuestionReplies.WithChoicesAs(Q["choice"], ["Tiger", "Cat", "Lion", "Dog"]).CorrectChoice);

    /// <summary>
    /// The new list must hold exactly the question's own choices, each once; a missing, foreign or
    /// repeated entry throws ArgumentException.
    /// </summary>
    [Theory]
    [InlineData("Cat|Dog|Tiger")]            // one missing
    [InlineData("Cat|Dog|Tiger|Puma")]       // a stranger
    [InlineData("Cat|Dog|Tiger|Lion|Cat")]   // a repeat added
    public void Choices_named_again_must_be_the_questions_own(string shown) =>
        Assert.Throws<ArgumentException>(() => QuestionReplies.WithChoicesAs(Q["choice"], L(shown)));

    /// <summary>
    /// For each item in the arranged order, the reply gives its position in the shown list. With
    /// shown b, c, a and arrangement a, b, c: a is at 2, b at 0 and c at 1, so the reply is
    /// "2,0,1".
    /// </summary>
    [Fact]
    public void An_order_reply_names_positions_of_the_shown_items() =>
        Assert.Equal("2,0,1", QuestionReplies.OrderReply(["b", "c", "a"], ["a", "b", "c"]));

    /// <summary>
    /// OrderItems reads a reply back against the shown items b, c, a, so "2, 0, 1" gives a, b, c,
    /// and spaces after the commas are allowed. Only a full permutation of 0 to n-1 counts; a
    /// repeat, a gap, an index out of range or an empty reply gives null.
    /// </summary>
    [Theory]
    [InlineData("2, 0, 1", "a|b|c")]
    [InlineData("0,0,1", null)]   // a position twice
    [InlineData("2,0", null)]     // not every position
    [InlineData("3,0,1", null)]   // past the end
    [InlineData("-1,0,1", null)]
    [InlineData("", null)]
    public void An_order_reply_reads_back_only_as_a_whole_arrangement(string reply, string items) =>
        Assert.Equal(items is null ? null : L(items), QuestionReplies.OrderItems(["b", "c", "a"], reply));

    /// <summary>
    /// Under de-DE the decimal separator would be a comma. Format must still use a dot, round to
    /// two decimals and add no thousands separator, so 1234.567 becomes "1234.57".
    /// </summary>
    [Fact]
    public void Numbers_are_formatted_invariantly_without_trailing_zeros()
    {
        var culture = CultureInfo.CurrentCulture;
        // CurrentCulture belongs to the thread and stays set for whatever runs next on it, hence
        // the restore in finally.
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal("3.1", QuestionReplies.Format(3.10));
            Assert.Equal("1234.57", QuestionReplies.Format(1234.567));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>
    /// SliderStep is 10 when Decades is set, even if Step says 5; otherwise it is Step, and 1 when
    /// neither is given.
    /// </summary>
    [Theory]
    [InlineData(true, 5.0, 10)]
    [InlineData(null, 5.0, 5)]
    [InlineData(null, null, 1)]
    public void The_slider_steps_by_decade_by_step_or_by_one(bool? decades, double? step, double expected) =>
        Assert.Equal(expected, new TriviaQuestion("q", "c", "?", Type: QuestionTypes.Number, Number: 1, Step: step, Decades: decades).SliderStep);

    /// <summary>
    /// Commas and spaces are stripped before an invariant parse, so "1,000" and " 1 000 " both read
    /// as 1000. Unparsable text and null give null.
    /// </summary>
    [Theory]
    [InlineData("1,000", 1000.0)]
    [InlineData(" 1 000 ", 1000.0)]
    [InlineData("-2.5", -2.5)]
    [InlineData("lots", null)]
    [InlineData(null, null)]
    public void A_typed_number_is_read_invariantly_past_separators(string text, double? number) =>
        Assert.Equal(number, PartialCredit.ParseNumber(text));

    [Fact]
    public void Only_the_exact_number_earns_credit()
    {
        // Each player's reply is read the way ParseNumber reads it, so "1,000" earns 1 against
        // 1000, while a near miss or an unreadable reply earns 0.
        var credit = PartialCredit.ByExactNumber(new Dictionary<string, string> { ["a"] = "1,000", ["b"] = "999", ["c"] = "lots" }, 1000);
        Assert.Equal(new Dictionary<string, double> { ["a"] = 1, ["b"] = 0, ["c"] = 0 }, credit);
    }

    /// <summary>
    /// ByWholeOrder gives 1 only for the exact sequence; a wrong order, a shorter list or no reply
    /// gives 0.
    /// </summary>
    [Theory]
    [InlineData("a|b|c", 1.0)]
    [InlineData("a|c|b", 0.0)]
    [InlineData("a|b", 0.0)]
    [InlineData(null, 0.0)]
    public void An_order_earns_all_or_nothing(string picked, double credit) =>
        Assert.Equal(credit, PartialCredit.ByWholeOrder(picked is null ? null : L(picked), ["a", "b", "c"]));

    [Fact]
    public void The_first_answer_from_a_player_of_the_question_counts_until_it_closes()
    {
        var t = DateTimeOffset.UnixEpoch;
        // Only the players named here may answer.
        var answers = new QuestionAnswers(["a", "b", "c"]);
        // Take returns whether it recorded the answer.
        Assert.True(answers.Take("a", "Paris", t));
        Assert.False(answers.Take("a", "Rome", t));     // a second answer is refused
        Assert.False(answers.Take("z", "Paris", t));    // not asked
        // After Close no answer is taken, even from a player who has not yet answered.
        answers.Close();
        Assert.False(answers.Take("b", "Paris", t));
        Assert.Equal("Paris", answers.AnswerOf("a"));
        Assert.True(answers.HasAnswered("a"));
        Assert.False(answers.HasAnswered("b"));
        // Replies holds only accepted answers; refused ones leave no trace.
        Assert.Equal(new Dictionary<string, string> { ["a"] = "Paris" }, answers.Replies);
    }

    /// <summary>
    /// AllAnswered checks only the players it is given, so an empty list counts as all answered.
    /// </summary>
    [Theory]
    [InlineData("a", "a|b", false)]
    [InlineData("a|b", "a|b", true)]
    [InlineData("a", "a", true)]
    [InlineData("", "a", false)]
    [InlineData("", "", true)]      // nobody to wait for
    public void All_answered_only_when_each_given_player_has(string answered, string given, bool all)
    {
        var answers = new QuestionAnswers(["a", "b"]);
        // Take's result is ignored here; every name in answered is one of the players asked.
        foreach (var p in L(answered)) answers.Take(p, "x", DateTimeOffset.UnixEpoch);
        Assert.Equal(all, answers.AllAnswered(L(given)));
    }

    /// <summary>
    /// Take stores the arrival time, which is measured against OpenedAt only at scoring, so
    /// OpenedAt may be set afterwards.
    /// </summary>
    [Fact]
    public void An_answer_scores_by_its_arrival_counted_from_the_opening()
    {
        var scoring = new ScoringSettings { CorrectAnswer = 100, SpeedBonus = 50, RoundMultipliers = [1, 2, 3] };
        var t = DateTimeOffset.UnixEpoch;
        var answers = new QuestionAnswers(["a", "b"]);
        answers.Take("a", "londn", t.AddSeconds(4));
        answers.Take("b", "Paris", t.AddSeconds(1));
        answers.OpenedAt = t;
        // "londn" matches "London". Arriving at 4 s of a 10 s limit leaves 0.6 of the 50 bonus,
        // and round 1 uses multiplier 2: (100 + 30) × 2 = 260.
        Assert.Equal(260, answers.Score("a", ["London"], 10, 1, scoring).Points);
        // b's reply is wrong, so arriving earlier earns nothing.
        Assert.Equal(0, answers.Score("b", ["London"], 10, 1, scoring).Points);
        answers.OpenedAt = null;   // no open time: no time taken
        // With no opening time the whole bonus applies: (100 + 50) × 2 = 300.
        Assert.Equal(300, answers.Score("a", ["London"], 10, 1, scoring).Points);
    }

    /// <summary>
    /// Each listed word becomes one asterisk per letter, in any case, and surrounding punctuation
    /// stays. A listed word inside a longer word is left alone.
    /// </summary>
    [Theory]
    [InlineData("What the FUCK, you Ass!", "What the ****, you ***!")]
    [InlineData("a class act from Scunthorpe", "a class act from Scunthorpe")]
    [InlineData("asshole.", "*******.")]
    public void Listed_words_are_masked_whole_in_any_case(string reply, string shown) =>
        Assert.Equal(shown, Trivia.Game.ProfanityFilter.Mask(reply));
}
