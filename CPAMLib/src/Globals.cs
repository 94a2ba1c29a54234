using System;

namespace CPAMLib
{
    public class Globals
    {
        /// <summary>
        /// Returns the default when the number is not a defined member. This cast only works for
        /// enums backed by int.
        /// </summary>
        public static T IntToEnum<T>(int value, T defaultValue)
        {

            //verify that the value exists in the enum
            return Enum.IsDefined(typeof(T), value) ? (T)(object)value : defaultValue;
        }

        /// <summary>
        /// Returns the default when the text is not a defined member name. The match is case
        /// sensitive, so "articles" would fall back.
        /// </summary>
        public static T StringToEnum<T>(string value, T defaultValue)
        {

            //verify that the value exists in the enum
            return Enum.IsDefined(typeof(T), value) ? (T)Enum.Parse(typeof(T), value) : defaultValue;
        }
    }


}
