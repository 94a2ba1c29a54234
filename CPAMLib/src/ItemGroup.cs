/*
 * Names item groups such as articles, tips, blogs and questions.
 */
namespace CPAMLib
{
    public enum ItemGroup
    {
        Articles,
        Tips,
        Blogs,
        Questions,
        Answers,
        Overall
    }
}
