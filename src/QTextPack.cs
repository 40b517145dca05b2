/// <summary>
/// TextBlock pairs a TextBlockType with a text and two integer positions.
/// TextBlockUtility.ParseBlockType classifies a single markup token as the opening or closing tag
/// for bold, italic, color or size, and returns Text for anything else.
/// </summary>
public class TextBlock
{
    public TextBlockType blockType;
    public string text;
    public int startNum;
    public int endNum;
}

public class TextBlockUtility
{
    public static string _text;

    public static TextBlockType ParseBlockType(string str)//解析br text是xml中的属性文本
    {
        switch (str)//解析范围依次是：加粗左标记、加粗右标记、斜体左标记、斜体右标记、颜色右标记、文字大小右标记、颜色左标记、文字大小左标记、则是text
        {
            case "<b>":
                return TextBlockType.BoldL;
            case "</b>":
                return TextBlockType.BoldR;
            case "<i>":
                return TextBlockType.ItalicL;
            case "</i>":
                return TextBlockType.ItalicR;
            case "</color>":
                return TextBlockType.ColorR;
            case "</size>":
                return TextBlockType.SizeR;
        }
        // Opening size and color tags are matched only by prefix and closing ">", so "<size=20>"
        // gives SizeL whatever its value. Unknown tags such as "<u>" fall through to Text.
        if (str.StartsWith("<size=") && str.EndsWith(">"))
            return TextBlockType.SizeL;
        if (str.StartsWith("<color=") && str.EndsWith(">"))
            return TextBlockType.ColorL;
        else
            return TextBlockType.Text;
    }
}
