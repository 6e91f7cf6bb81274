/*
 * Exercises AppSettingsDocument against temporary .config files: each test writes or omits a file,
 * loads it with Get, edits it, saves, and loads it again to check what reached disk. Values are
 * read back through GetAnyString with XPath. IsModified, together with a file overwritten behind
 * the document's back, shows that Save writes nothing when no edit changed the XML. Every test
 * deletes its file in finally, so a failed assertion leaves nothing in the temp folder.
 */
using System.IO;
using System.Linq;
using Telrino.Classes.Configuration;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one at a time, never in parallel with the other
    /// classes in SampleInstall.Collection.
    /// </summary>
    [Collection(SampleInstall.Collection)]
    public class AppSettingsDocumentTests
    {
        const string Keys = "/configuration/appSettings/add";

        /// <summary>
        /// GetRandomFileName only makes a name, so the file does not exist until a test writes it
        /// or Get creates it.
        /// </summary>
        static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
        }

        [Fact]
        public void KeysAreAddedSetRemovedAndSavedIntoANewAppSettingsSection()
        {
            string path = NewPath();
            // The file has no appSettings section, so the first AddKey has to create one.
            File.WriteAllText(path, "<configuration><system.web /></configuration>");
            try
            {
                AppSettingsDocument config = AppSettingsDocument.Get(path);
                foreach (string key in new[] { "Name", "Count", "On", "Gone" })
                    config.AddKey(key, "old");
                // Name already exists, so this adds no second entry: after Gone is removed the
                // reread count is 3, not 4.
                config.AddKey("Name", "ignored");
                config.SetKey("Name", "new");
                config.SetKey("Count", 5);
                config.SetKey("On", true);
                config.RemoveKey("Gone");
                config.Save();

                AppSettingsDocument reread = AppSettingsDocument.Get(path);
                Assert.Equal(3, reread.XmlDocument.SelectNodes(Keys).Count);
                // The int and bool are stored as the strings 5 and true, and the removed Gone
                // reads back as an empty string, which gives the trailing separator.
                Assert.Equal("new|5|true|", string.Join("|", new[] { "Name", "Count", "On", "Gone" }
                    .Select(k => reread.GetAnyString(Keys + "[@key='" + k + "']/@value"))));

                // Storing the value already present and removing an absent key change nothing, so
                // IsModified stays false.
                reread.SetKey("Name", "new");
                reread.RemoveKey("Missing");
                Assert.False(reread.IsModified);
                // Overwriting the file first proves that the next Save writes nothing while the
                // document is unmodified.
                File.WriteAllText(path, "untouched");
                reread.Save();
                Assert.Equal("untouched", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SetAnyStringSetsExistingNodesAndCreatesMissingOnesOnlyWhenAsked()
        {
            string path = NewPath();
            // The note element supplies both element text and an attribute to overwrite, while no
            // missing element exists.
            File.WriteAllText(path, "<configuration><configSections><section name=\"custom\" type=\"System.Configuration.IgnoreSection\" /></configSections>"
                + "<custom><note kind=\"a\">old</note></custom></configuration>");
            try
            {
                AppSettingsDocument config = AppSettingsDocument.Get(path);
                // Without the create flag, an existing element's text and an existing attribute
                // are replaced, but the missing path is left alone and reads back as an empty
                // string.
                config.SetAnyString("/configuration/custom/note", "new");
                config.SetAnyString("/configuration/custom/note/@kind", "b");
                config.SetAnyString("/configuration/custom/missing", "m");
                config.Save();
                AppSettingsDocument reread = AppSettingsDocument.Get(path);
                Assert.Equal("new|b|", reread.GetAnyString("/configuration/custom/note") + "|"
                    + reread.GetAnyString("/configuration/custom/note/@kind") + "|" + reread.GetAnyString("/configuration/custom/missing"));

                // With the create flag, absent elements along the path are built (extra and other
                // here), and a final @ step becomes an attribute.
                reread.SetAnyString("/configuration/custom/extra/item", "e", true);
                reread.SetAnyString("/configuration/custom/other/@type", "t", true);
                // Values are stored literally: @home stays element text, and the & in a=1&b=2
                // survives the save and the reload.
                reread.SetAnyString("/configuration/custom/extra/at", "@home", true);
                reread.SetAnyString("/configuration/custom/other/@query", "a=1&b=2", true);
                reread.Save();
                AppSettingsDocument created = AppSettingsDocument.Get(path);
                // Reading the created nodes alongside the earlier note shows that creation added
                // to the section without disturbing what was there.
                Assert.Equal("e|t|new|@home|a=1&b=2", string.Join("|", new[] { "extra/item", "other/@type", "note", "extra/at", "other/@query" }
                    .Select(p => created.GetAnyString("/configuration/custom/" + p))));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GetCreatesAMissingFileAndDeleteRemovesIt()
        {
            string path = NewPath();
            try
            {
                // Get on a path with no file creates one whose root element is configuration.
                AppSettingsDocument config = AppSettingsDocument.Get(path);
                Assert.True(File.Exists(path));
                Assert.Equal("configuration", config.XmlDocument.DocumentElement.Name);
                config.RemoveKey("Missing");
                Assert.False(config.IsModified);

                // Calling Delete twice shows it does not throw on an absent file; File.Delete in
                // finally likewise tolerates the file being gone.
                AppSettingsDocument.Delete(path);
                Assert.False(File.Exists(path));
                AppSettingsDocument.Delete(path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
