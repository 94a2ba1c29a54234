/*
 * Lists the two places an article can be read from.
 */
namespace CPAMLib
{
    public enum ArticleSource
    {
        CodeProject,
        TextFile
    }
}
