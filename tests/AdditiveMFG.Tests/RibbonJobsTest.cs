/*
 * Tests the ribbon behaviour driven by the add-in in a simulated host session. Activation locks
 * the add-in against user unloading, and entering the 3D print environment builds a split button.
 * That button holds favorite printers, then the part's printer if it is not a favorite, then
 * "Other Printers". Buttons show display names, such as "Original Prusa MK4", while the part and
 * ActivePrinterDefinition hold internal names, such as "Prusa MK4". The remaining tests cover
 * picking a printer inside and outside 3D print, help, theme switches and ribbon reset.
 */
using System.IO;
using Xunit;

namespace AdditiveMFG.Tests
{
    public class RibbonJobsTest
    {
        [Fact]
        public void ActivateSubscribesAndLocksTheAddInDeactivateReleases()
        {
            HostSession host = new HostSession();
            // No split button exists yet, because it is built only on entering 3D print.
            Assert.False(host.Application.ApplicationAddIns[0].UserUnloadable);
            Assert.Null(host.SplitButton);

            // After Deactivate, entering 3D print must build nothing.
            host.AddIn.Deactivate();
            host.Enter3DPrint();
            Assert.Null(host.SplitButton);
        }

        [Fact]
        public void Entering3DPrintBuildsTheSplitButtonWithThePartsPrinter()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Other Printers" }, host.Buttons);
            Assert.Equal("AMF3DPrinterOtherPrinters", host.SplitButton.ChildControls[2].ControlDefinition.InternalName);
            // The split button comes first on the panel, ahead of the existing options command.
            Assert.Same(host.SplitButton, host.Panel[0]);
            Assert.Equal("App3DPrintOptionsCmd", host.Panel[1].ControlDefinition.InternalName);
            Assert.Equal("Original Prusa MK4", host.Displayed);
            Assert.Equal("Prusa MK4", host.AddIn.ActivePrinterDefinition.InternalName);
        }

        [Fact]
        public void APartPrinterThatIsNoFavouriteGetsItsButtonOnDemand()
        {
            HostSession host = new HostSession();
            // A non-favorite part printer gets a button inserted just before "Other Printers".
            host.Part._Printer3DName = "Formlabs Form 3+";
            host.Enter3DPrint();

            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Form 3+", "Other Printers" }, host.Buttons);
            Assert.Equal("Form 3+", host.Displayed);
            Assert.Equal("Formlabs Form 3+", host.AddIn.ActivePrinterDefinition.InternalName);
        }

        [Fact]
        public void APartPrinterNotInTheListFallsBackToTheDefault()
        {
            HostSession host = new HostSession();
            // A name missing from the list falls back to "Prusa MK4", the same printer a new part
            // shows.
            host.Part._Printer3DName = "Unknown Printer";
            host.Enter3DPrint();

            Assert.Equal("Original Prusa MK4", host.Displayed);
            Assert.Equal("Prusa MK4", host.AddIn.ActivePrinterDefinition.InternalName);
        }

        [Fact]
        public void PickingAPrinterIn3DPrintMakesItThePartsPrinter()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();
            host.Button("Ultimaker S5").Execute();

            Assert.Equal("Ultimaker S5", host.Displayed);
            Assert.Equal("Ultimaker S5", host.AddIn.ActivePrinterDefinition.InternalName);
            Assert.Equal("Ultimaker S5", host.Part._Printer3DName);
        }

        [Fact]
        public void PickingAPrinterOutside3DPrintShowsTheMessageAndChangesNothing()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();
            // Leaving 3D print makes the button show a modal box instead of changing the printer;
            // the part keeps "Prusa MK4".
            host.Enter("PMxPartEnvironment");

            HostSession.WhileModal(() => host.Button("Ultimaker S5").Execute(), box => box.Close());

            Assert.Equal("Original Prusa MK4", host.Displayed);
            Assert.Equal("Prusa MK4", host.Part._Printer3DName);
        }

        [Fact]
        public void F1OnAPrinterButtonShowsThePrinterHelpTopic()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            string output = HostSession.Capture(() => host.Button("Ultimaker S5").Help());

            // Capture returns console output, so the help topic is checked as printed text,
            // including the trailing space and newline.
            Assert.Equal("help: ADMAPI_20_0.chm " + System.Environment.NewLine, output);
        }

        [Fact]
        public void ThemeSwitchRunsBothHandlersUpToTheIconConversion()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            // Theme events set the static IsDarkTheme flags on both the server and the command,
            // each of which is checked.
            host.Application.ThemeManager.ActivateTheme("DarkTheme");
            Assert.True(AdditiveMFGAddInServer.IsDarkTheme);
            Assert.True(SelectPrinterCmd.IsDarkTheme);

            host.Application.ThemeManager.ActivateTheme("LightTheme");
            Assert.False(AdditiveMFGAddInServer.IsDarkTheme);
            Assert.False(SelectPrinterCmd.IsDarkTheme);
        }

        [Fact]
        public void RibbonResetAddsTheSplitButtonAgain()
        {
            HostSession host = new HostSession();
            host.Enter3DPrint();

            host.Application.UserInterfaceManager.ResetRibbonInterface();

            Assert.Equal(new[] { "Ultimaker S5", "Original Prusa MK4", "Other Printers" }, host.Buttons);
            // After a reset, the rebuilt split button must also be the one held in the static
            // m_mainButtonControl.
            Assert.Same(SelectPrinterCmd.m_mainButtonControl, host.SplitButton);
        }
    }
}
