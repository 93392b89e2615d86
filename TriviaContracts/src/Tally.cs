/*
 * Immutable records for a labelled list of ranked player totals.
 */
using System.Collections.Generic;

namespace Trivia.Contracts;

public record Tally(string Label, 
    IReadOnlyList<TallyLine> Lines);

public record TallyLine(int Rank, 
    string PlayerId, 
    string Name,
    int Total);
