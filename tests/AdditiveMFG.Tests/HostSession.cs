/*
 * Sets up the host session the tests need, the same way the example host starts one. The session
 * gets its own config folder, a listed and activated add-in, and a new part as the active
 * document. Properties reach into the stub ribbon to find the printer split button, its buttons
 * and the displayed one. WhileModal drives code that opens a modal dialog, and Capture collects
 * what that code writes to the console. Together they let a test click a button, operate the
 * dialog it opens and check the console output.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AdditiveMFG;
using Inventor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdditiveMFG.Tests
{
    /// <summary>
    /// A host session as the example host starts it: its own application-data folder, the add-in
    /// listed and activated, and a new part.
    /// </summary>
    internal sealed class HostSession
    {
        public HostSession(string appData = null)
        {
            // Each session gets a new folder named with a 32-digit hex GUID. Passing an earlier
            // session's AppData instead reads the files it saved, the same as a host restart.
            AppData = appData ?? Path.Combine(Path.GetTempPath(), "amfg-" + Guid.NewGuid().ToString("N"));
            // On Unix .NET and Mono, SpecialFolder.ApplicationData comes from XDG_CONFIG_HOME.
            // This must be set before new Application, whose constructor creates the folder. The
            // variable is process-wide, which is why tests are not run in parallel.
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);

            Application = new Inventor.Application();
            Application.ApplicationAddIns.Add(new ApplicationAddIn("{" + typeof(AdditiveMFGAddInServer).GUID + "}"));
            AddIn = new AdditiveMFGAddInServer();
            AddIn.Activate(new ApplicationAddInSite(Application), true);
            Application.ActiveDocument = new PartDocument(Application);
        }

        public string AppData { get; }
        public Inventor.Application Application { get; }
        public AdditiveMFGAddInServer AddIn { get; }
        /// <summary>
        /// "CAD Host 2025" is the ProductName and DisplayVersion of SoftwareVersion, joined with a
        /// space, as in the Application constructor.
        /// </summary>
        public string UserFile => Path.Combine(AppData, "Autodesk", "CAD Host 2025", "3DPrinterDescriptions.xml");
        public PartDocument Part => (PartDocument)Application.ActiveDocument;

        public void Enter(string environment) => Application.UserInterfaceManager.ActivateEnvironment(environment);
        public void Enter3DPrint() => Enter("PMx3DPrintEnvironment");

        public CommandControls Panel => Application.UserInterfaceManager.Ribbons["Part"].RibbonTabs["id_TabPrint3D"].RibbonPanels["id_PanelC_3DPrintPosition"].CommandControls;
        /// <summary>
        /// Null before the add-in has placed its split button. SingleOrDefault throws if the panel
        /// holds more than one control without a definition.
        /// </summary>
        public CommandControl SplitButton => Panel.SingleOrDefault(c => c.ControlDefinition == null);
        /// <summary>
        /// Throws NullReferenceException when there is no split button, so call only after
        /// Enter3DPrint.
        /// </summary>
        public string[] Buttons => SplitButton.ChildControls.Select(c => c.ControlDefinition.DisplayName).ToArray();
        public string Displayed => SplitButton.DisplayedControl.DisplayName;
        public ButtonDefinition Button(string displayName) =>
            Application.CommandManager.ControlDefinitions.OfType<ButtonDefinition>().Single(b => b.DisplayName == displayName);

        /// <summary>
        /// Runs the action; the first modal window it opens is handed to onModal, which must close it.
        /// Returns what was written to the console meanwhile.
        /// </summary>
        public static string WhileModal(Action action, Action<Form> onModal)
        {
            Exception failure = null;
            bool seen = false;
            string output;
            // A WinForms Timer ticks on the thread that runs the action. The modal dialog's
            // message loop keeps pumping while the action is blocked, so the tick still arrives
            // and can reach the dialog.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form modal = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (modal == null)
                        return;
                    // Stopped before onModal runs, so that a tick during onModal's own message
                    // pumping cannot hand the dialog over a second time.
                    timer.Stop();
                    seen = true;
                    try { onModal(modal); }
                    catch (Exception ex) { failure = ex; modal.Close(); }
                };
                timer.Start();
                output = Capture(action);
            }
            if (failure != null)
                throw new Exception("in the modal window", failure);
            Assert.True(seen, "no modal window opened");
            return output;
        }

        public static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Console.Out is restored even when the action throws, so later tests and the runner
            // write to the real console.
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
