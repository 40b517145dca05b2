/*
 * Checks that ParseBlockType maps every opening and closing bold, italic, color and size tag to
 * its own block type. Strings that are not complete tags are classified as Text.
 */
using Xunit;

public class TextBlockUtilityTests
{
    [Fact]
    public void ParseBlockTypeClassifiesEachTagKindAndPlainText()
    {
        Assert.Equal(TextBlockType.BoldL, TextBlockUtility.ParseBlockType("<b>"));
        Assert.Equal(TextBlockType.BoldR, TextBlockUtility.ParseBlockType("</b>"));
        Assert.Equal(TextBlockType.ItalicL, TextBlockUtility.ParseBlockType("<i>"));
        Assert.Equal(TextBlockType.ItalicR, TextBlockUtility.ParseBlockType("</i>"));
        Assert.Equal(TextBlockType.ColorL, TextBlockUtility.ParseBlockType("<color=#ff0000>"));
        Assert.Equal(TextBlockType.ColorR, TextBlockUtility.ParseBlockType("</color>"));
        Assert.Equal(TextBlockType.SizeL, TextBlockUtility.ParseBlockType("<size=24>"));
        Assert.Equal(TextBlockType.SizeR, TextBlockUtility.ParseBlockType("</size>"));
        // A string that only contains the start of a tag, or a tag without its closing bracket,
        // counts as plain text.
        Assert.Equal(TextBlockType.Text, TextBlockUtility.ParseBlockType("Intro <b"));
        Assert.Equal(TextBlockType.Text, TextBlockUtility.ParseBlockType("<size=24"));
    }
}
