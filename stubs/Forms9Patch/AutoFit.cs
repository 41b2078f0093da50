// Stand-in for the Forms9Patch package: the AutoFit modes of Forms9Patch.Label.

namespace Forms9Patch
{
    /// <summary>How a Label fits its text: not at all, by shrinking the font so the text fits the
    /// width in <see cref="Label.Lines"/> lines, or by limiting it to that many lines.</summary>
    public enum AutoFit
    {
        None,
        Width,
        Lines
    }
}
