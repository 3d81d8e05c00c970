// Part of the MongoDB stand-in (see InMemoryMongoServer.cs): query filters, sorting, projections
// and the counting $group, with MongoDB's rules for dotted paths and array members.
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoStandIn;

internal static class Query
{
    public static bool Matches(BsonDocument document, BsonDocument filter) =>
        filter.All(element => element.Name switch
        {
            "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
            "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
            "$nor" => !element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
            var name when name.StartsWith('$') => throw new NotSupportedException($"query operator {name}"),
            var path => MatchesCondition(Values(document, path), element.Value),
        });

    /// <summary>
    /// The values a dotted path reaches, stepping into each document of an array on the way.
    /// </summary>
    public static List<BsonValue> Values(BsonValue value, string path)
    {
        var found = new List<BsonValue>();
        Collect(value, path.Split('.'), 0, found);
        return found;
    }

    private static void Collect(BsonValue value, string[] parts, int index, List<BsonValue> found)
    {
        if (index == parts.Length)
        {
            found.Add(value);
            return;
        }

        if (value is BsonDocument document && document.TryGetValue(parts[index], out var member))
        {
            Collect(member, parts, index + 1, found);
        }
        else if (value is BsonArray array)
        {
            if (int.TryParse(parts[index], out var position) && position < array.Count)
                Collect(array[position], parts, index + 1, found);
            foreach (var item in array.OfType<BsonDocument>())
                Collect(item, parts, index, found);
        }
    }

    private static bool MatchesCondition(List<BsonValue> values, BsonValue condition)
    {
        if (condition is BsonDocument operators && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith('$'))
            return operators.All(o => MatchesOperator(values, o, operators));

        return EqualsAny(values, condition);
    }

    private static bool MatchesOperator(List<BsonValue> values, BsonElement element, BsonDocument operators) => element.Name switch
    {
        "$eq" => EqualsAny(values, element.Value),
        "$ne" => !EqualsAny(values, element.Value),
        "$gt" => Candidates(values).Any(v => Compare(v, element.Value) > 0),
        "$gte" => Candidates(values).Any(v => Compare(v, element.Value) >= 0),
        "$lt" => Candidates(values).Any(v => Compare(v, element.Value) < 0),
        "$lte" => Candidates(values).Any(v => Compare(v, element.Value) <= 0),
        "$in" => element.Value.AsBsonArray.Any(v => EqualsAny(values, v)),
        "$nin" => !element.Value.AsBsonArray.Any(v => EqualsAny(values, v)),
        "$exists" => values.Count > 0 == element.Value.ToBoolean(),
        "$size" => values.Any(v => v is BsonArray a && a.Count == element.Value.ToInt32()),
        "$not" => !MatchesCondition(values, element.Value),
        "$regex" => Candidates(values).Any(v => v.IsString && Regex(element.Value, operators.GetValue("$options", "").AsString).IsMatch(v.AsString)),
        "$options" => true,
        "$elemMatch" => values.OfType<BsonArray>().Any(a => a.Any(item => MatchesElement(item, element.Value.AsBsonDocument))),
        _ => throw new NotSupportedException($"query operator {element.Name}"),
    };

    /// <summary>
    /// An $elemMatch of operators applies to the member itself; one of fields (or of $and, $or,
    /// $nor) applies to the member as a document.
    /// </summary>
    private static bool MatchesElement(BsonValue item, BsonDocument condition) =>
        condition.ElementCount > 0 && condition.GetElement(0).Name is ['$', ..] and not ("$and" or "$or" or "$nor")
            ? MatchesCondition([item], condition)
            : item is BsonDocument document && Matches(document, condition);

    /// <summary>
    /// A field matches a value it holds, or that one of the array members it holds equals; null
    /// also matches a missing field.
    /// </summary>
    private static bool EqualsAny(List<BsonValue> values, BsonValue expected)
    {
        if (expected is BsonRegularExpression regex)
            return Candidates(values).Any(v => v.IsString && Regex(regex.Pattern, regex.Options).IsMatch(v.AsString));
        if (expected.IsBsonNull && values.Count == 0)
            return true;
        return Candidates(values).Any(v => Compare(v, expected) == 0);
    }

    private static IEnumerable<BsonValue> Candidates(List<BsonValue> values) =>
        values.Concat(values.OfType<BsonArray>().SelectMany(a => a));

    private static Regex Regex(BsonValue pattern, string options)
    {
        if (pattern is BsonRegularExpression regex)
            (pattern, options) = (regex.Pattern, regex.Options + options);

        var regexOptions = RegexOptions.None;
        foreach (var option in options)
        {
            // Letters other than i, m, s and x are dropped, and patterns run on the .NET regex
            // engine rather than MongoDB's PCRE, so some pattern syntax behaves differently.
            regexOptions |= option switch
            {
                'i' => RegexOptions.IgnoreCase,
                'm' => RegexOptions.Multiline,
                's' => RegexOptions.Singleline,
                'x' => RegexOptions.IgnorePatternWhitespace,
                _ => RegexOptions.None,
            };
        }
        return new Regex(pattern.AsString, regexOptions);
    }

    /// <summary>
    /// Compares values of one kind (numbers with numbers); values of different kinds never compare
    /// equal, less or greater.
    /// </summary>
    private static int? Compare(BsonValue left, BsonValue right)
    {
        if (left.IsNumeric && right.IsNumeric)
            return left.ToDecimal().CompareTo(right.ToDecimal());
        if (left.BsonType != right.BsonType)
            return null;
        return left.CompareTo(right);
    }

    public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
    {
        var list = documents.ToList();
        var keys = sort.Select(e => (e.Name, Direction: e.Value.ToInt32())).ToList();
        return list.OrderBy(d => d, Comparer<BsonDocument>.Create((x, y) =>
        {
            foreach (var (path, direction) in keys)
            {
                var order = SortValue(x, path).CompareTo(SortValue(y, path));
                if (order != 0)
                    return order * direction;
            }
            return 0;
        })).ToList();
    }

    /// <summary>
    /// An array field sorts as the whole array, whereas MongoDB sorts by its smallest member
    /// ascending and its largest descending.
    /// </summary>
    private static BsonValue SortValue(BsonDocument document, string path) =>
        Values(document, path).FirstOrDefault() ?? BsonNull.Value;

    /// <summary>
    /// Inclusion or exclusion of top-level fields; _id is kept unless excluded.
    /// </summary>
    public static BsonDocument Project(BsonDocument document, BsonDocument projection)
    {
        var fields = projection.Where(e => e.Name != "_id").ToList();
        var including = fields.Any(e => e.Value.ToBoolean());
        var keepId = projection.GetValue("_id", true).ToBoolean();
        // A dotted path keeps or drops its whole top-level field, where MongoDB keeps or drops
        // only the named subfield.
        var names = fields.Select(e => e.Name.Split('.')[0]).ToHashSet();
        var projected = new BsonDocument();
        foreach (var element in document)
        {
            var keep = element.Name == "_id" ? keepId : names.Contains(element.Name) == including;
            if (keep)
                projected.Add(element);
        }
        return projected;
    }

    /// <summary>
    /// Groups by a constant _id (as a count does) with $sum accumulators of a number or a field.
    /// </summary>
    public static IEnumerable<BsonDocument> Group(List<BsonDocument> documents, BsonDocument group)
    {
        if (documents.Count == 0)
            yield break;
        if (group["_id"] is BsonString { Value: var id } && id.StartsWith('$'))
            throw new NotSupportedException("$group by a field");

        var result = new BsonDocument("_id", group["_id"]);
        foreach (var accumulator in group.Where(e => e.Name != "_id"))
        {
            var sum = accumulator.Value.AsBsonDocument.GetElement(0);
            if (sum.Name != "$sum")
                throw new NotSupportedException($"accumulator {sum.Name}");
            result[accumulator.Name] = sum.Value.IsString
                ? documents.Sum(d => Values(d, sum.Value.AsString[1..]).Where(v => v.IsNumeric).Sum(v => v.ToInt64()))
                : documents.Count * sum.Value.ToInt64();
        }
        yield return result;
    }
}
