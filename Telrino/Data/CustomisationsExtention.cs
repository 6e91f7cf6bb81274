/*
 * Derives a customisation's group from the part of its enum name before the first underscore.
 */
using System;
using System.Linq;

namespace Telrino.Data
{
    public static class CustomisationsExtention
    {
        /// <summary>
        /// For example, a member named Abc_Def maps to CustomisationsGroup.Abc. A name without an
        /// underscore gives None, and a prefix that has no matching group member makes Enum.Parse
        /// throw.
        /// </summary>
        public static CustomisationsGroup GetGroup(this Customisations customisations)
        {
            CustomisationsGroup group = CustomisationsGroup.None;

            string theName = customisations.ToString();
            if (theName.Contains('_'))
            {
                theName = theName.Substring(0, theName.IndexOf('_'));
                group = (CustomisationsGroup)Enum.Parse(typeof(CustomisationsGroup), theName);
            }

            return group;
        }
    }
}
