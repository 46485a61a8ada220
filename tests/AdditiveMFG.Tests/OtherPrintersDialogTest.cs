/*
 * Tests the Other Printers dialog by driving it as a user would, through HostSession.WhileModal.
 * Helpers find controls by name and select a model in the two-level printer tree. They tick check
 * boxes the way a click does, and press OK, Cancel or Help. The tests then check the effects of
 * each button. After OK, they check the split button, the part's printer, the application default
 * and the saved user file, and also what a second session on the same folder reads back. After
 * Cancel, they check that nothing changed. After Help and F1, they check the help output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AdditiveMFG.Tests
{
    public class OtherPrintersDialogTest
    {
        /// <summary>
        /// Searches nested controls too; Single fails unless exactly one control has that name.
        /// </summary>
        private static T Find<T>(Form dialog, string name) where T : Control => (T)dialog.Controls.Find(name, true).Single();

        private static void Select(Form dialog, string model)
        {
            TreeView tree = Find<TreeView>(dialog, "PrinterList");
            // Top-level nodes are manufacturers and model nodes sit one level down. The text is
            // the display name, such as "Form 3+", not the internal name "Formlabs Form 3+".
            // Single fails if a model name appears under two manufacturers.
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(m => m.Nodes.Cast<TreeNode>()).Single(n => n.Text == model);
        }

        /// <summary>As a click does: Mono's Checked setter raises CheckedChanged alone.</summary>
        private static void Tick(Form dialog, string checkBox, bool ticked) =>
            Find<CheckBox>(dialog, checkBox).CheckState = ticked ? CheckState.Checked : CheckState.Unchecked;

        /// <summary>Clicks Other Printers and hands the open dialog to drive.</summary>
        private static string OpenDialog(HostSession host, Action<Form> drive) =>
            HostSession.WhileModal(() => host.Button("Other Printers").Execute(), drive);

        [Fact]
        public void OkAppliesTheFavouriteTheDefaultAndUseInCurrentAndANewStartReadsThemBack()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            OpenDialog(host, dialog =>
            {
                // The dialog opens on the active printer, shown by display name; its key in
                // PrinterDefinitions is "Prusa MK4".
                Assert.Equal("Original Prusa MK4", Find<TreeView>(dialog, "PrinterList").SelectedNode.Text);
                Assert.Equal("Prusa Research", Find<TextBox>(dialog, "textBoxMFG").Text);
                Select(dialog, "Form 3+");
                Tick(dialog, "checkBoxFavorite", true);
                Tick(dialog, "checkBoxDefault", true);
                // Checked while the dialog is still open. Ticking Default on another printer must
                // not yet mark a change on the current default before OK is pressed.
                Assert.False(host.AddIn.PrinterDefinitions["Prusa MK4"].DefaultPrinterChange);
                Tick(dialog, "checkBoxUseInCurrent", true);
                Find<Button>(dialog, "m_btnOK").PerformClick();
            });

            // The new favourite joins the split button before Other Printers, which stays last.
            // Because Use in current was ticked, it also becomes the displayed button and the
            // part's printer.
            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Form 3+", "Other Printers" }, host.Buttons);
            Assert.Equal("Form 3+", host.Displayed);
            Assert.Equal("Formlabs Form 3+", host.Part._Printer3DName);
            Assert.Equal("Formlabs Form 3+", host.Application._DefaultPrinter3DName);

            // The second session reuses the first one's folder, so this checks what OK wrote to
            // the user file, not state held in memory.
            HostSession next = new HostSession(host.AppData);
            next.Enter3DPrint();
            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Form 3+", "Other Printers" }, next.Buttons);
            Assert.Equal("Formlabs Form 3+", next.Application._DefaultPrinter3DName);
            // Exactly one definition is marked default after the reload, so the old default was
            // cleared in the saved file.
            Assert.Equal(new[] { "Formlabs Form 3+" }, next.AddIn.PrinterDefinitions.Values.Where(p => p.DefaultPrinter).Select(p => p.InternalName));
            // The new session's dialog builds its own tree.
            OpenDialog(next, dialog =>
            {
                // The new part has no printer of its own, so _Printer3DName falls back to the
                // saved default. The dialog opens on that printer.
                Assert.Equal("Form 3+", Find<TreeView>(dialog, "PrinterList").SelectedNode?.Text);
                Find<Button>(dialog, "m_btnCancel").PerformClick();
            });
        }

        [Fact]
        public void CancelKeepsTheFlagsTheFileAndThePartsPrinter()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();
            // The file has been written by the time the 3D print environment is entered, or
            // ReadAllText would throw. The snapshot lets the test require Cancel to leave the file
            // identical.
            string file = File.ReadAllText(host.UserFile);

            OpenDialog(host, dialog =>
            {
                Select(dialog, "Form 3+");
                Tick(dialog, "checkBoxFavorite", true);
                Tick(dialog, "checkBoxDefault", true);
                Tick(dialog, "checkBoxUseInCurrent", true);
                Find<Button>(dialog, "m_btnCancel").PerformClick();
            });

            Assert.Equal(file, File.ReadAllText(host.UserFile));
            // PrinterDefinitions is keyed by internal name, for example "Formlabs Form 3+", which
            // is shown as "Form 3+".
            Assert.False(host.AddIn.PrinterDefinitions["Formlabs Form 3+"].Favorite);
            Assert.True(host.AddIn.PrinterDefinitions["Prusa MK4"].DefaultPrinter);
            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Other Printers" }, host.Buttons);
            Assert.Equal("Prusa MK4", host.Part._Printer3DName);
            Assert.Equal("Prusa MK4", host.Application._DefaultPrinter3DName);

            // Reopened after a Cancel on the active printer, the dialog shows and OK applies the saved flags.
            OpenDialog(host, dialog =>
            {
                Tick(dialog, "checkBoxFavorite", false);
                Find<Button>(dialog, "m_btnCancel").PerformClick();
            });
            OpenDialog(host, dialog =>
            {
                // The favourite tick removed before the earlier Cancel is back, so the dialog
                // rereads the saved flags each time it opens. Pressing OK with them unchanged
                // keeps the buttons as they were.
                Assert.True(Find<CheckBox>(dialog, "checkBoxFavorite").Checked);
                Find<Button>(dialog, "m_btnOK").PerformClick();
            });
            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Other Printers" }, host.Buttons);
        }

        [Fact]
        public void UntickingUseInCurrentKeepsTheActivePrinter()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            OpenDialog(host, dialog =>
            {
                Select(dialog, "Ultimaker S5");
                Tick(dialog, "checkBoxUseInCurrent", true);
                // Ticking and then unticking ends where it started, so OK must leave the part's
                // printer and the displayed button alone.
                Tick(dialog, "checkBoxUseInCurrent", false);
                Find<Button>(dialog, "m_btnOK").PerformClick();
            });

            Assert.Equal("Prusa MK4", host.Part._Printer3DName);
            Assert.Equal("Prusa MK4", host.AddIn.ActivePrinterDefinition.InternalName);
            Assert.Equal("Original Prusa MK4", host.Displayed);
        }

        [Fact]
        public void TheHelpButtonAndF1ShowTheDialogsHelpContext()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            // Both the Help button and F1 must produce the same help line. The exact comparison of
            // the whole output also proves that nothing else was written to the console while the
            // dialog was open.
            string output = OpenDialog(host, dialog =>
            {
                Find<Button>(dialog, "m_btnHelp").PerformClick();
                // F1, as Windows raises it on the dialog; Mono does not route the key itself.
                typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance)
                               .Invoke(dialog, new object[] { new HelpEventArgs(System.Drawing.Point.Empty) });
                // Cancel closes the dialog so that the Execute call inside WhileModal can return.
                Find<Button>(dialog, "m_btnCancel").PerformClick();
            });

            string help = "help: AdditiveManufacturing ID_OTHER_PRINTERS_DIALOG" + System.Environment.NewLine;
            Assert.Equal(help + help, output);
        }
    }
}
