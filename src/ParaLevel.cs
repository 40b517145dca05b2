/// <summary>
/// 段落级别
/// </summary>
public enum ParaLevel
{
    Title,
    Subtitle,
    Head1,
    Head2,
    Head3,
    BoldPara,
    Para
}
