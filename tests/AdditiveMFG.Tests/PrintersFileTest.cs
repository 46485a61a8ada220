/*
 * Tests how the add-in loads and saves the user's printer list. On the first run, the shipped
 * description file is copied to the user's location; on later runs, the user's edited copy is read
 * instead. Widths are parsed and written the same way under a German culture. A repeated internal
 * name drops only its own entry. The helpers write a minimal XML list to the session's user file
 * before entering 3D print, so the add-in reads that list and not the default.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AdditiveMFG.Tests
{
    public class PrintersFileTest
    {
        /// <summary>
        /// Uses the same text for internal and model name; favorite "1" or "0" decides whether the
        /// entry gets its own ribbon button.
        /// </summary>
        private static string Printer(string internalName, string favorite, string width = "100") =>
            "<Printer internalName=\"" + internalName + "\" modelName=\"" + internalName + "\" manufacturer=\"Maker\" width=\"" + width + "\" favorite=\"" + favorite + "\" />";

        private static void WriteUserFile(HostSession host, params string[] printers) =>
            File.WriteAllText(host.UserFile, "<Printers3D>" + string.Join("", printers) + "</Printers3D>");

        [Fact]
        public void TheFirstRunCopiesTheDefaultAndLaterRunsKeepTheUserCopy()
        {
            HostSession first = new HostSession();
            first.Enter3DPrint();
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(AdditiveMFGAddInServer).Assembly.Location), "..", "Configuration", "3DPrinterDescriptions.xml");
            Assert.Equal(File.ReadAllText(shipped), File.ReadAllText(first.UserFile));

            WriteUserFile(first, Printer("Own A", "1"), Printer("Own B", "0"));
            // Sharing first.AppData makes this session find the edited user file, so nothing is
            // copied over it again.
            HostSession later = new HostSession(first.AppData);
            later.Enter3DPrint();

            // Only the favorite gets a button, while both entries stay loaded in file order.
            Assert.Equal(new[] { "Own A", "Other Printers" }, later.Buttons);
            Assert.Equal(new[] { "Own A", "Own B" }, later.AddIn.PrinterDefinitions.Keys);
        }

        [Fact]
        public void NumbersAreReadAndWrittenInTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so culture-dependent parsing would
            // misread "145.5"; the finally block restores the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                HostSession host = new HostSession();
                WriteUserFile(host, Printer("Own A", "1", "145.5"));
                host.Enter3DPrint();
                Assert.Equal(145.5, host.AddIn.PrinterDefinitions["Own A"].Width);

                host.AddIn.WritePrinters();
                Assert.Contains("width=\"145.5\"", File.ReadAllText(host.UserFile));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ADuplicateInternalNameSkipsOnlyThatEntry()
        {
            HostSession host = new HostSession();
            WriteUserFile(host, Printer("Own A", "1"), Printer("Own B", "1"), Printer("Own A", "0"), Printer("Own C", "1"));

            // The duplicate brings up a modal box, and the callback closes it so Enter3DPrint can
            // return.
            HostSession.WhileModal(host.Enter3DPrint, box => box.Close());

            // The first "Own A" is kept and the later one with favorite "0" is skipped, and
            // loading goes on to "Own C".
            Assert.Equal(new[] { "Own A", "Own B", "Own C" }, host.AddIn.PrinterDefinitions.Keys);
            Assert.Equal(new[] { "Own A", "Own B", "Own C", "Other Printers" }, host.Buttons);
        }
    }
}
