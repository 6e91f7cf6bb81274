/*
 * Tests the application's static helpers and extension methods for dates, time zones, placeholder
 * text, XML, clamping, currency strings and product installation data. Most facts pass explicit
 * cultures or zones, or set the thread culture and restore it, so their results depend on the
 * inputs rather than on regional settings. Clock-based checks are written relative to
 * DateTime.Now. The product test writes a random temp file and deletes it in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Telrino.Classes;
using Telrino.Classes.Helpers;
using Telrino.Configuration;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class HelperTests
    {
        /// <summary>
        /// Each call builds a new CultureInfo, so changing one (as the spaced de-DE case does)
        /// cannot leak into other assertions.
        /// </summary>
        static CultureInfo C(string name) { return new CultureInfo(name); }

        [Fact]
        public void UserDateAndTimeFormatsAndParsingFollowTheCulture()
        {
            // The result follows the field order of the culture's short date pattern and uses its
            // date separator, with single letters d, m and y.
            Assert.Equal("m/d/y", DateFormatHelper.UserDateFormat(C("en-US")));
            Assert.Equal("d/m/y", DateFormatHelper.UserDateFormat(C("en-GB")));
            Assert.Equal("d.m.y", DateFormatHelper.UserDateFormat(C("de-DE")));
            Assert.Equal("y/m/d", DateFormatHelper.UserDateFormat(C("ja-JP")));
            // A separator of more than one character, here a dot and a space, is kept whole in the
            // result.
            CultureInfo spaced = C("de-DE");
            spaced.DateTimeFormat.DateSeparator = ". ";
            spaced.DateTimeFormat.ShortDatePattern = "dd. MM. yyyy";
            Assert.Equal("d. m. y", DateFormatHelper.UserDateFormat(spaced));
            // The time format is passed through from the culture; the 24-hour pattern of fr-FR
            // comes out as HH:mm.
            Assert.Equal(C("en-US").DateTimeFormat.ShortTimePattern, DateFormatHelper.UserTimeFormat(C("en-US")));
            Assert.Equal("HH:mm", DateFormatHelper.UserTimeFormat(C("fr-FR")));

            // Parsing reads the date in the culture's field order, so in de-DE 15.01.2024 means
            // day 15 of month 1, and a time with or without seconds may follow.
            Assert.Equal(new DateTime(2024, 1, 15, 9, 5, 7), DateFormatHelper.UserDateToDateTime("1/15/2024 9:05:07", C("en-US")));
            Assert.Equal(new DateTime(2024, 1, 15, 10, 30, 0), DateFormatHelper.UserDateToDateTime("15.01.2024 10:30", C("de-DE")));
            // Input with only a date gives midnight.
            Assert.Equal(new DateTime(2024, 1, 15), DateFormatHelper.UserDateToDateTime("15/01/2024", C("fr-FR")));
            Assert.Equal(new DateTime(2024, 1, 15), DateFormatHelper.UserDateToDateTime("2024/01/15", C("ja-JP")));
            // Bad input does not throw: an impossible 31 February, or dashes where en-GB expects
            // slashes, both return DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, DateFormatHelper.UserDateToDateTime("31/02/2024", C("en-GB")));
            Assert.Equal(DateTime.MinValue, DateFormatHelper.UserDateToDateTime("15-01-2024", C("en-GB")));
        }

        [Fact]
        public void DateTimeExtensionsRoundMoveAndTestTimes()
        {
            // RoundUpMinutes(15) must land after the start, at most 15 minutes later, on a
            // quarter-hour boundary (a time of day that is a multiple of 900 seconds, with under a
            // second of slack).
            DateTime before = DateTime.Now;
            DateTime up = before.RoundUpMinutes(15);
            Assert.True(up > before && up <= DateTime.Now.AddMinutes(15));
            Assert.True(up.TimeOfDay.TotalSeconds % 900 < 1);
            // With the last time five minutes ago, RoundUpOrAddHours returns last plus one hour,
            // 55 minutes from now; with the last time an hour back, the minutes result must lie on
            // a 10-minute boundary.
            DateTime last = before.AddMinutes(-5);
            Assert.Equal(last.AddHours(1), before.RoundUpOrAddHours(last, 1));
            Assert.True(before.RoundUpOrAddMinutes(before.AddHours(-1), 10).TimeOfDay.TotalSeconds % 600 < 1);

            // Next(day) goes to that day of the month: still in this month when it lies ahead,
            // otherwise in the next, so 10 Jan gives 15 Jan and 20 Jan gives 15 Feb.
            Assert.Equal(new DateTime(2024, 1, 15), new DateTime(2024, 1, 10).Next(15));
            Assert.Equal(new DateTime(2024, 2, 15), new DateTime(2024, 1, 20).Next(15));
            Assert.Equal(new DateTime(2023, 2, 15), new DateTime(2023, 1, 31).Next(15));
            Assert.Equal(new DateTime(2024, 4, 30), new DateTime(2024, 3, 31).Next(30));
            // From 1 Feb 2024, the 31st overflows February's 29 days by two and gives 2 March.
            Assert.Equal(new DateTime(2024, 3, 2), new DateTime(2024, 2, 1).Next(31));

            DateTime monday = new DateTime(2024, 1, 15);
            // The next weekday is always strictly later, so from Monday 15 Jan, Monday gives the
            // 22nd and not the same day.
            Assert.Equal(new DateTime(2024, 1, 17), monday.Next(DayOfWeek.Wednesday));
            Assert.Equal(new DateTime(2024, 1, 21), monday.Next(DayOfWeek.Sunday));
            Assert.Equal(new DateTime(2024, 1, 22), monday.Next(DayOfWeek.Monday));
            Assert.Equal(monday.AddTicks(TimeSpan.TicksPerDay - 1), monday.AddTicks(TimeSpan.TicksPerDay - 1).Next(DayOfWeek.Monday));

            // SetTime keeps the date and uses only the time of day from the span; the two days in
            // the span are dropped.
            Assert.Equal(new DateTime(2024, 1, 15, 8, 30, 5), monday.SetTime(new TimeSpan(2, 8, 30, 5)));
            // SetDate keeps the time and takes only the date of its argument, so its 23:00 is
            // ignored.
            Assert.Equal(new DateTime(2023, 6, 1, 8, 30, 0), monday.SetTime(8, 30).SetDate(new DateTime(2023, 6, 1, 23, 0, 0)));

            // A start later than the end is a window across midnight: 22:00 to 06:00 holds 23:00
            // and 05:00 but not noon.
            TimeSpan h22 = TimeSpan.FromHours(22), h6 = TimeSpan.FromHours(6);
            Assert.True(monday.AddHours(23).IsTimeOfDayWithin(h22, h6));
            Assert.True(monday.AddHours(5).IsTimeOfDayWithin(h22, h6));
            Assert.False(monday.AddHours(12).IsTimeOfDayWithin(h22, h6));
            // 22 hours minus 10 is 12:00, so noon lying inside 06:00 to 12:00 shows that the end
            // bound counts as inside.
            Assert.True(monday.AddHours(12).IsTimeOfDayWithin(h6, h22.Add(TimeSpan.FromHours(-10))));
            Assert.False(monday.AddHours(5).IsTimeOfDayWithin(h6, h22));
            // Equal bounds cover the whole day, so midnight lies within 06:00 to 06:00.
            Assert.True(monday.IsTimeOfDayWithin(h6, h6));

            // Past times are judged against the limit in seconds, so 10 seconds ago passes and 120
            // seconds ago fails, yet a time one hour ahead also passes with the same limit of 60.
            Assert.True(DateTime.Now.AddSeconds(-10).IsNearCurrent(60));
            Assert.True(DateTime.Now.AddHours(1).IsNearCurrent(60));
            Assert.False(DateTime.Now.AddSeconds(-120).IsNearCurrent(60));
            // MinValue fails even with the largest limit, because int.MaxValue seconds is about 68
            // years, far short of the gap back to year 1.
            Assert.False(DateTime.MinValue.IsNearCurrent(int.MaxValue));
        }

        [Fact]
        public void DateTimeHelperConvertsBetweenZonesAndOffsets()
        {
            TimeZoneInfo london = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            TimeZoneInfo newYork = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            DateTime winter = new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc);
            DateTime summer = new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc);

            // New York is UTC-5 in January and London UTC+1 in July, so noon UTC gives 07:00 and
            // 13:00.
            Assert.Equal(new DateTime(2024, 1, 15, 7, 0, 0), DateTimeHelper.DateInTimezone(winter, newYork));
            Assert.Equal(new DateTime(2024, 7, 15, 13, 0, 0), DateTimeHelper.DateInTimezone(summer, london));
            // MinValue comes back unchanged from both overloads; shifting it back five hours for
            // New York would fall below the range of DateTime.
            Assert.Equal(DateTime.MinValue, DateTimeHelper.DateInTimezone(DateTime.MinValue, newYork));
            // The DateTimeOffset overload keeps the same instant and changes only the offset, -4
            // hours in New York's summer.
            DateTimeOffset inNy = DateTimeHelper.DateInTimezone(new DateTimeOffset(summer), newYork);
            Assert.Equal(TimeSpan.FromHours(-4), inNy.Offset);
            Assert.Equal(summer, inNy.UtcDateTime);
            Assert.Equal(DateTimeOffset.MinValue, DateTimeHelper.DateInTimezone(DateTimeOffset.MinValue, london));
            // DateTimeInTimezone gives the wall-clock time in the zone as a plain DateTime: noon
            // UTC is noon in London in January and 08:00 in New York in July.
            Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), DateTimeHelper.DateTimeInTimezone(new DateTimeOffset(winter), london));
            Assert.Equal(new DateTime(2024, 7, 15, 8, 0, 0), DateTimeHelper.DateTimeInTimezone(new DateTimeOffset(summer), newYork));
            Assert.Equal(DateTime.MinValue, DateTimeHelper.DateTimeInTimezone(DateTimeOffset.MinValue, london));

            // A zero offset gives a Utc-kind value, while a +5:45 offset gives its clock time of
            // 10:00 with Unspecified kind, not converted to UTC.
            DateTime utc = DateTimeHelper.ToDateTime(new DateTimeOffset(winter));
            Assert.Equal(DateTimeKind.Utc, utc.Kind);
            Assert.Equal(winter, utc);
            DateTime other = DateTimeHelper.ToDateTime(new DateTimeOffset(2024, 1, 15, 10, 0, 0, new TimeSpan(5, 45, 0)));
            Assert.Equal(new DateTime(2024, 1, 15, 10, 0, 0), other);
            Assert.Equal(DateTimeKind.Unspecified, other.Kind);

            // The instant is kept but expressed in the machine's local offset, so the expected
            // offset is read from TimeZoneInfo.Local.
            DateTimeOffset fromUtc = DateTimeHelper.ToDateTimeOffset(summer);
            Assert.Equal(summer, fromUtc.UtcDateTime);
            Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(summer), fromUtc.Offset);
            DateTime local = new DateTime(2024, 7, 15, 9, 0, 0, DateTimeKind.Local);
            // A Local-kind value must survive the round trip through ToDateTimeOffset and back.
            Assert.Equal(local, DateTimeHelper.ToDateTime(DateTimeHelper.ToDateTimeOffset(local)));
        }

        [Fact]
        public void PlaceHoldersAreFoundSplitAndReplaced()
        {
            // Placeholders take the form @@Identifier@@Default@@; Name appears twice with
            // different defaults but is reported once, giving two entries with the first default
            // kept.
            string text = "Hi @@Name@@Guest@@, you have @@Count@@0@@ (@@Name@@Friend@@)";
            var found = InternationalizationHelper.FindAllPlaceHolders(text);
            Assert.Equal(2, found.Count);
            Assert.Equal("Name", found[0].Identifier);
            Assert.Equal("Guest", found[0].Default);
            Assert.Equal("0", found[1].Default);
            // A single @@ does not make a placeholder.
            Assert.Empty(InternationalizationHelper.FindAllPlaceHolders("no @@ place holders"));

            string id, value;
            // With only one inner part the identifier is null and that part is the value; with no
            // inner text the whole input comes back as the value.
            InternationalizationHelper.SplitPlaceHolder("@@Name@@Guest@@", out id, out value);
            Assert.Equal(new[] { "Name", "Guest" }, new[] { id, value });
            InternationalizationHelper.SplitPlaceHolder("@@Guest@@", out id, out value);
            Assert.Equal(new[] { null, "Guest" }, new[] { id, value });
            InternationalizationHelper.SplitPlaceHolder("@@@@", out id, out value);
            Assert.Equal(new[] { null, "@@@@" }, new[] { id, value });

            // Replacement matches the placeholder's exact text, so @@Name@@Friend@@, with its
            // other default, is left alone.
            Assert.Equal("Hi Ann, you have @@Count@@0@@ (@@Name@@Friend@@)", InternationalizationHelper.ReplacePlaceHolder(text, found[0], "Ann", false));
            // An empty or null replacement falls back to the default, giving Guest and 0 here.
            Assert.Equal("Hi Guest, you have 0 (@@Name@@Friend@@)",
                InternationalizationHelper.ReplacePlaceHolder(InternationalizationHelper.ReplacePlaceHolder(text, found[0], "", false), found[1], null, false));
            // With false, quotes in the value are escaped with backslashes; with true, a quote
            // inside an HTML attribute value becomes &quot; while the same value in plain text
            // stays raw.
            Assert.Equal("say \\\"x\\\"", InternationalizationHelper.ReplacePlaceHolder("say @@Name@@Guest@@", found[0], "\"x\"", false));
            Assert.Equal("<input value=\"a&quot;b\"> a\"b",
                InternationalizationHelper.ReplacePlaceHolder("<input value=\"@@Name@@Guest@@\"> @@Name@@Guest@@", found[0], "a\"b", true));
            // A null placeholder returns the text as given, and CheckJOCsTranslated is false for
            // empty and null input.
            Assert.Equal(text, InternationalizationHelper.ReplacePlaceHolder(text, null, "x", true));
            Assert.False(InternationalizationHelper.CheckJOCsTranslated(""));
            Assert.False(InternationalizationHelper.CheckJOCsTranslated(null));
        }

        [Fact]
        public void XmlWithoutDocTypeIsKeptAndNumbersAreClampedAndShownAsCurrency()
        {
            // Well-formed input comes back reserialised, so <a/> becomes <a />; the unclosed
            // <a><b> is returned as given.
            Assert.Equal("<?xml version=\"1.0\"?><a />", XmlHelper.RemoveDocTypeTag("<?xml version=\"1.0\"?><a/>"));
            Assert.Equal("<a><b>", XmlHelper.RemoveDocTypeTag("<a><b>"));
            // A !DOCTYPE inside element content is text, not a declaration, and is kept.
            Assert.Equal("<a>!DOCTYPE</a>", XmlHelper.RemoveDocTypeTag("<a>!DOCTYPE</a>"));

            // Values below the range become the minimum and values above it the maximum.
            Assert.Equal(new[] { 0, 5, 10 }, new[] { (-3).Clamp(0, 10), 5.Clamp(0, 10), 42.Clamp(0, 10) });

            // ToCurrencyString follows the thread's current culture, so the test sets it and
            // restores the saved one in finally.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = C("en-US");
            try
            {
                // At least two decimals are shown and a third significant one is kept (2.125),
                // while 1.0001 rounds to 1.00 and the floating-point tail of 0.1 + 0.2 becomes
                // 0.30.
                Assert.Equal(new[] { "3.00", "1234.50", "2.125", "1.00", "0.30" },
                    new[] { 3.0.ToCurrencyString(), 1234.5.ToCurrencyString(), 2.125.ToCurrencyString(),
                        1.0001.ToCurrencyString(), (0.1 + 0.2).ToCurrencyString() });
                Thread.CurrentThread.CurrentCulture = C("de-DE");
                // de-DE uses a comma as the decimal separator and adds no thousands separator.
                Assert.Equal("1234,50", 1234.5.ToCurrencyString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ProductInfoLoadsApplication21ReplacesVariablesAndSavesTheConnectionString()
        {
            // The file lists an unrelated application with ID 7 before the one with ID 21, so
            // ProductInfo must find its entry by ID and not by position.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            string app21 = "<Application><ID>21</ID><Name>Product</Name><Version>5.1</Version><Build>42</Build><InstallPath>C:\\Prod</InstallPath>{0}</Application>";
            string config = "<Configuration><IISWebSiteName>Site</IISWebSiteName><ShippingVirtualDirectory>Ship</ShippingVirtualDirectory>"
                + "<ProjectsVirtualDirectory>Proj</ProjectsVirtualDirectory><ApplicationPoolName> </ApplicationPoolName></Configuration>";
            // Each call rewrites the whole file with the ID 21 block carrying the given
            // configuration XML and builds a new ProductInfo over it.
            Func<string, ProductInfo> write = block =>
            {
                File.WriteAllText(path, "<Applications><Application><ID>7</ID><Name>Other</Name></Application>" + string.Format(app21, block) + "</Applications>");
                return new ProductInfo(path);
            };
            try
            {
                ProductInfo info = write(config);
                Assert.True(info.IsInstalled && info.HasData);
                // An application pool name of one space reads as null, and so does the connection
                // string before any save.
                Assert.Equal(new object[] { 21, "Product", "5.1", 42, "C:\\Prod", "Site", null, null },
                    new object[] { info.ID, info.Name, info.Version, info.Build, info.InstallPath, info.IISWebSiteName, info.ApplicationPoolName, info.ConnectionString });
                // Bracketed tokens are replaced by the install path, the virtual directories and
                // the machine name.
                Assert.Equal("C:\\Prod\\Ship/Proj@" + Environment.MachineName, info.ReplaceVariables("[INSTALLDIR]\\[SHIPPINGVIRTUALDIRECTORY]/[PROJECTSVIRTUALDIRECTORY]@[MACHINENAME]"));
                Assert.Equal(new Uri("http://" + Environment.MachineName + "/Ship/services/config.asmx"), info.ShipmentServerConfigWebServiceUri);
                Assert.Null(info.ReplaceVariables(null));

                info.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=Main";
                info.Save();
                // A connection string of only whitespace does not overwrite the saved one, so a
                // fresh load still sees the first value.
                info.ConnectionString = " ";
                info.Save();
                Assert.Equal("Data Source=127.0.0.1,1;Initial Catalog=Main", new ProductInfo(path).ConnectionString);

                // Without a configuration block the product still counts as installed but has no
                // data, and an unknown directory token is replaced by nothing.
                info = write("");
                Assert.True(info.IsInstalled);
                Assert.False(info.HasData);
                Assert.Null(info.ShippingVirtualDirectory);
                Assert.Equal("http:///x", info.ReplaceVariables("http://[SHIPPINGVIRTUALDIRECTORY]/x"));
                info.ConnectionString = "Data Source=127.0.0.1,1";
                // In this state a saved connection string is not read back by a new instance.
                info.Save();
                Assert.Null(new ProductInfo(path).ConnectionString);

                // When the only application in the file has ID 7, the product is not installed.
                File.WriteAllText(path, "<Applications><Application><ID>7</ID></Application></Applications>");
                Assert.False(new ProductInfo(path).IsInstalled);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
