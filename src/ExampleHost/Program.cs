/*
 * Runs the add-in in the host API of stubs/ from the command line, with no tests around it. Main
 * lists and activates the add-in, makes a new part the active document and enters the 3D print
 * environment. Each argument then becomes one host action. "env:" switches environment, "theme:"
 * changes the theme, "reset" resets the ribbon and "help:" presses F1 on a button. Any other
 * argument clicks the button with that display name. After the start and after each action, Print
 * writes the printer split button, the part's printer and the default printer.
 */
using System;
using System.Linq;
using AdditiveMFG;
using Inventor;

namespace ExampleHost
{
    /// <summary>
    /// Example host: does the CAD host's part on the stand-in host API (stubs/) and no more. It loads
    /// the add-in, opens a new part in 3D Print, then performs one host action per argument.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Inventor.Application application = new Inventor.Application();
            // The add-in is listed in the host's add-ins under its class GUID in braces before
            // Activate runs. Nothing in this host calls Activate by itself, so Main calls it
            // directly.
            application.ApplicationAddIns.Add(new ApplicationAddIn("{" + typeof(AdditiveMFGAddInServer).GUID + "}"));
            AdditiveMFGAddInServer addIn = new AdditiveMFGAddInServer();
            addIn.Activate(new ApplicationAddInSite(application), true);

            // The part must be active before the environment switch, because Activate's comment
            // says the add-in builds its UI when the 3D print environment is first used on a part.
            application.ActiveDocument = new PartDocument(application);
            application.UserInterfaceManager.ActivateEnvironment("PMx3DPrintEnvironment");
            Print(application, "start");

            foreach (string arg in args)
            {
                // The prefix is cut off before the call: "env:PMxPartEnvironment" gives
                // Substring(4) = "PMxPartEnvironment", and "theme:DarkTheme" gives Substring(6) =
                // "DarkTheme".
                if (arg.StartsWith("env:"))
                    application.UserInterfaceManager.ActivateEnvironment(arg.Substring(4));
                else if (arg.StartsWith("theme:"))
                    application.ThemeManager.ActivateTheme(arg.Substring(6));
                else if (arg == "reset")
                    application.UserInterfaceManager.ResetRibbonInterface();
                else if (arg.StartsWith("help:"))
                    FindButton(application, arg.Substring(5))?.Help();
                else
                    FindButton(application, arg)?.Execute();
                // Print runs even when the button was not found and nothing was done, so every
                // argument gets one report.
                Print(application, arg);
            }

            addIn.Deactivate();
        }

        private static ButtonDefinition FindButton(Inventor.Application application, string displayName)
        {
            // Matches DisplayName exactly and takes the first match. With no match it returns null
            // after a message, and the caller's ?. then skips the click or help.
            ButtonDefinition button = application.CommandManager.ControlDefinitions.OfType<ButtonDefinition>().FirstOrDefault(b => b.DisplayName == displayName);
            if (button == null)
                Console.WriteLine("no button named " + displayName);
            return button;
        }

        /// <summary>The split button's buttons, the displayed one in brackets, and the printers.</summary>
        private static void Print(Inventor.Application application, string action)
        {
            // These keys always exist, because UserInterfaceManager.BuildRibbons creates them at
            // construction and on every ribbon reset.
            CommandControls panel = application.UserInterfaceManager.Ribbons["Part"].RibbonTabs["id_TabPrint3D"].RibbonPanels["id_PanelC_3DPrintPosition"].CommandControls;
            // Only a split button is made with a null ControlDefinition. "(none)" therefore means
            // the add-in has not placed its printer buttons on this ribbon yet.
            CommandControl splitButton = panel.FirstOrDefault(c => c.ControlDefinition == null);
            // The displayed button is found by comparing references. With Ultimaker S5 displayed,
            // the line reads "[Ultimaker S5] | Original Prusa MK4 | Other Printers".
            string buttons = splitButton == null ? "(none)" : string.Join(" | ", splitButton.ChildControls.Select(c =>
                c.ControlDefinition == splitButton.DisplayedControl ? "[" + c.ControlDefinition.DisplayName + "]" : c.ControlDefinition.DisplayName));
            Console.WriteLine("> " + action + " (environment " + application.UserInterfaceManager.ActiveEnvironment.InternalName + ")");
            Console.WriteLine("  printer buttons: " + buttons);
            // The cast holds because Main made the active document a PartDocument. A part with no
            // printer of its own shows the application default here.
            Console.WriteLine("  part printer:    " + ((PartDocument)application.ActiveDocument)._Printer3DName);
            Console.WriteLine("  default printer: " + application._DefaultPrinter3DName);
        }
    }
}
