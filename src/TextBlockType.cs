/// <summary>
/// 富文本片段的类型：加粗、斜体、颜色、文字大小的左右标记，或文本
/// </summary>
public enum TextBlockType
{
    BoldL,
    BoldR,
    ItalicL,
    ItalicR,
    ColorL,
    ColorR,
    SizeL,
    SizeR,
    /// <summary>
    /// Text is the only member without a left and right pair.
    /// </summary>
    Text
}
