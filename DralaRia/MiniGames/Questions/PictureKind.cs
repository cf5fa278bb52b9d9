/*
 * The archery range accepts only Text among these, or no picture at all.
 */
namespace DralaRia.MiniGames.Questions
{
    public enum PictureKind
    {
        None,
        Text,
        Lines,
        Tokens,
        Grid,
        Dots,
        NumberLine,
        Pie,
        Clock,
        ColorWord,
        Arrows,
        Scales,
        Swatches,
        Speaker,
        Flag,
        Row,
    }
}
