using System.Collections.Generic;
using System.Reflection;

namespace CPAMLib
{
    /// <summary>
    /// Compares two objects by the values of the named properties, in turn: each next property
    /// breaks a tie on the one before. Descending puts the largest first.
    /// </summary>
    public class GenericComparer<T>: IComparer<T>
    {
        PropertyInfo[] m_properties;
        GenericSortOrder m_sortOrder;

        public GenericComparer(string propertyName, GenericSortOrder sortOrder)
            :this(new string[] { propertyName }, sortOrder)
        {
        }

        public GenericComparer(string[] propertyNames, GenericSortOrder sortOrder)
        {
            m_properties = new PropertyInfo[propertyNames.Length];
            for (int i = 0; i < propertyNames.Length; i++)
            {
                m_properties[i] = typeof(T).GetProperty(propertyNames[i]);
            }
            m_sortOrder = sortOrder;
        }

        public int Compare(T x, T y)
        {
            int result = 0;
            foreach (PropertyInfo property in m_properties)
            {
                result = Comparer<object>.Default.Compare(property.GetValue(x), property.GetValue(y));
                if (result != 0)
                {
                    break;
                }
            }
            return (m_sortOrder == GenericSortOrder.Descending) ? -result : result;
        }
    }
}
