// Replacement for the Zen helper library, written from the mod's calls: a list of names, stored comma separated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zen.Lib.Config;

public class StringList : List<string>
{
    public StringList() { }
    public StringList(IEnumerable<string> items) : base(items) { }

    public bool Contains(string item, bool ignoreCase) =>
        this.Any(s => string.Equals(s, item, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

    public override string ToString() => string.Join(", ", this);

    public static StringList Parse(string text) =>
        new(text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
}
