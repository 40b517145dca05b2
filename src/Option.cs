/// <summary>
/// 试题选项的标签，按选项的顺序
/// </summary>
public enum Option
{
    A,
    B,
    C,
    D,
    E,
    F,
    G,
    H
}
