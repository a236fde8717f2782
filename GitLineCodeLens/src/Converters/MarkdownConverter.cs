/*
 * Declares a class whose only member is a shared static instance.
 */
namespace GitLineCodeLens.Converters
{
    internal class MarkdownConverter
    {

        public static readonly MarkdownConverter Instance = new MarkdownConverter();
    }
}
