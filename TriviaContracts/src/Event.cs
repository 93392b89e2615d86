/*
 * Immutable records for screen changes and player input, compared by value.
 */
using System;

namespace Trivia.Contracts;

public record SetScreen(string Screen, 
    object Data);

public record SetScreenFor(string PlayerId, 
    string Screen, 
    object Data);

public record SubmitInput(string Kind, 
    string Value);

/// <summary>
/// Adds sender and arrival time to SubmitInput's fields.
/// </summary>
public record ReceivedInput(string PlayerId, 
    string Kind,
    string Value, 
    DateTimeOffset ReceivedAt);
