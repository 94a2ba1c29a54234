using System.Xml.Linq;

namespace CPAMLib
{
    /// <summary>
    /// Reads the data file's elements, so that a missing child falls back to a default.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Returns the value of the named child element, or defaultValue when there is none.
        /// </summary>
        public static string GetValue(this XElement element, string name, string defaultValue)
        {
            XElement child = element.Element(name);
            return (child != null) ? child.Value : defaultValue;
        }
    }
}
