using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>Per topic, the questions played — so a game asks each one once before any repeats. Pure data and
/// derivations; the host owns the file.</summary>
public class SeenQuestions
{
    public Dictionary<string, List<string>> Topics { get; set; } = new();

    /// <summary>
    /// An unknown topic gets a fresh empty list that isn't stored, so reading never adds a topic.
    /// </summary>
    public IReadOnlyList<string> For(string topic) =>
        Topics.TryGetValue(topic, out var ids) ? ids : new List<string>();

    public void Add(string topic, string id)
    {
        if (!Topics.TryGetValue(topic, out var ids)) Topics[topic] = ids = new List<string>();
        // A replayed question isn't listed twice, and the order of first play is kept.
        if (!ids.Contains(id)) ids.Add(id);
    }

    /// <summary>
    /// A draw that holds an id already listed means the hub ran out of unseen ones, so the topic's
    /// list starts over and this game's questions begin its next pass.
    /// </summary>
    public void StartOverIfRepeated(string topic, IEnumerable<string> drawn)
    {
        if (drawn.Any(For(topic).Contains)) Topics[topic] = new List<string>();
    }

    public string ToJson() => JsonSerializer.Serialize(this);

    /// <summary>
    /// A JSON literal null still yields an empty record rather than null.
    /// </summary>
    public static SeenQuestions FromJson(string json) =>
        JsonSerializer.Deserialize<SeenQuestions>(json) ?? new SeenQuestions();
}
