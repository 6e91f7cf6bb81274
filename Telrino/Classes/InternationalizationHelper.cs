#region Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Telrino.Configuration;

#endregion Namespaces

namespace Telrino.Classes
{
    /// <summary>
    /// A place holder class for helping deal with placeholders.
    /// </summary>
    public class PlaceHolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceHolder"/> class.
        /// </summary>
        /// <param name="match">The match.</param>
        internal PlaceHolder(Match match)
            : this(match.Groups[0].Value, match.Groups[2].Value, match.Groups[4].Value)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceHolder"/> class.
        /// </summary>
        /// <param name="placeHolder">The place holder.</param>
        /// <param name="idenrifier">The idenrifier.</param>
        /// <param name="defaultValue">The default value.</param>
        internal PlaceHolder(string placeHolder, string idenrifier, string defaultValue)
        {
            Value = placeHolder;
            Identifier = idenrifier;
            Default = defaultValue;
        }

        /// <summary> Gets the identifier. </summary>
        /// <value> The identifier. </value>
        public string Identifier { get; private set; }

        /// <summary> Gets the default. </summary>
        /// <value> The default. </value>
        public string Default { get; private set; }

        /// <summary> Gets or sets the value. </summary>
        /// <value> The value. </value>
        internal string Value { get; set; }
    }

    /// <summary> Internationalization helper. </summary>
    public static class InternationalizationHelper
    {
        /// <summary>Default regex search string for searching all 3 parts of placehoderS.</summary>
        private readonly static string SearchString = @"(@@)([^@]*)(@@)([^@]*)(@@)";

        /// <summary> Finds all distinct placeholders. </summary>
        /// <param name="content"> The content. </param>
        /// <returns> The placeholders found, one per identifier. </returns>
        public static List<PlaceHolder> FindAllPlaceHolders(string content)
        {
            var regex = new Regex(InternationalizationHelper.SearchString);

            //Due to some bad behavior with how the regex works when you first and next iterate through the content won't work (getting the same groups), just do a find and process and moving on (we could potentially add processing the groups for out of order merge placeholders).
            List<PlaceHolder> placeHolders = new List<PlaceHolder>();
            var matches = regex.Matches(content);
            PlaceHolder tempPlaceHolder;
            foreach (Match match in matches)
            {
                var newPlaceHolder = new PlaceHolder(match);
                // Only the first occurrence of each identifier is kept; later ones with different
                // defaults are dropped, and ReplacePlaceHolder replaces only the exact text of the
                // kept one.
                tempPlaceHolder = placeHolders.Find(delegate(PlaceHolder p) { return p.Identifier == newPlaceHolder.Identifier; });
                if (tempPlaceHolder == null)
                {
                    placeHolders.Add(newPlaceHolder);
                }
            }

            return placeHolders;
        }

        /// <summary>
        /// Replaces the match with the value / default.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="placeHolder">The merge field.</param>
        /// <param name="value">The value.</param>
        /// <param name="html">if set to <c>true</c> [returns HTML].</param>
        /// <returns> The updated text. </returns>
        public static string ReplacePlaceHolder(string content, PlaceHolder placeHolder, string value, bool html)
        {
            if (placeHolder != null)
            {
                string newValue = string.Empty;
                // An empty or null value falls back to the placeholder's default.
                if (!String.IsNullOrEmpty(value))
                {
                    newValue = value;
                }
                else
                {
                    newValue = placeHolder.Default;
                }

                // Return html if needed.
                if (html)
                {
                    // In HTML mode a placeholder used as an attribute value is replaced first with
                    // quotes entity-encoded; other occurrences get the unencoded value from the
                    // final replace.
                    string newerValue = newValue.Replace(@"""", @"&quot;");
                    content = content.Replace(string.Format("=\"{0}\"", placeHolder.Value), string.Format("=\"{0}\"", newerValue));
                }
                else
                {
                    // Outside HTML quotes are backslash-escaped, so the result can sit inside a
                    // double-quoted script string.
                    newValue = newValue.Replace(@"""", @"\""");
                }

                // Every occurrence of the exact placeholder text is replaced, including duplicates
                // skipped by FindAllPlaceHolders.
                return content.Replace(placeHolder.Value, newValue);
            }

            return content;
        }

        /// <summary>Splits the place holder.</summary>
        /// <param name="placholder">The placholder.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="value">The value.</param>
        public static void SplitPlaceHolder(string placholder, out string identifier, out string value)
        {
            // Empty pieces are removed, so "@@Name@@Guest@@" gives identifier "Name" and value
            // "Guest", while "@@Guest@@" gives only a value and a null identifier.
            string[] holders = placholder.Split(new string[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);

            if (holders != null && holders.Length > 0)
            {
                value = holders.Length > 1 ? holders[1] : holders[0];
                identifier = holders.Length > 1 ? holders[0] : null;
            }
            else
            {
                value = placholder;
                identifier = null;
            }
        }

        /// <summary>
        /// Reports whether a language folder exists under the install's JavaScript component path;
        /// an empty or null language returns false without touching the file system.
        /// </summary>
        public static Boolean CheckJOCsTranslated(string language)
        {
            if (String.IsNullOrEmpty(language))
                return false;

            string jocResourcesPath = Path.Combine(Path.Combine(Install.Instance.ProductInfo.InstallPath, @"Projects Server\Web Site\Components\JavaScript Object Components\Components"), language);

            return Directory.Exists(jocResourcesPath);;
        }
    }
}
