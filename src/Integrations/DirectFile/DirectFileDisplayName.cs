namespace Jalridex.Mddso.Api.Integrations.DirectFile;

/// <summary>
/// Builds the repository name a direct (upload) scan is shown under: the uploaded file names
/// joined with ", ", cut after <see cref="MaxVisibleLength"/> characters with a ", +N more" suffix
/// for the names left out (e.g. "a.jar, b.jar, +3 more"). At least one name is always shown.
/// </summary>
public static class DirectFileDisplayName
{
    /// <summary>
    /// Longest run of joined names shown before the remaining ones are counted instead.
    /// </summary>
    public const int MaxVisibleLength = 120;

    private const string Separator = ", ";

    public static string FromFileNames(IEnumerable<string> fileNames)
    {
        ArgumentNullException.ThrowIfNull(fileNames);

        var names = fileNames.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name.Trim()).ToList();
        if (names.Count == 0)
        {
            return string.Empty;
        }

        var visible = new List<string> { names[0] };
        var length = names[0].Length;
        for (var i = 1; i < names.Count; i++)
        {
            var nextLength = length + Separator.Length + names[i].Length;
            if (nextLength > MaxVisibleLength)
            {
                break;
            }

            visible.Add(names[i]);
            length = nextLength;
        }

        var hidden = names.Count - visible.Count;
        var joined = string.Join(Separator, visible);
        return hidden > 0 ? $"{joined}{Separator}+{hidden} more" : joined;
    }
}
