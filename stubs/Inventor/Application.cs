// Stand-in for the CAD host's API (namespace Inventor). The host is a whole CAD program and is not
// here: this holds only the types and members that the add-in, the example host and the tests call,
// and does the host's work for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Inventor
{
    public enum DocumentTypeEnum { kPartDocumentObject }
    public enum EventTimingEnum { kBefore, kAfter }
    public enum EnvironmentStateEnum { kActivateEnvironmentState }
    public enum HandlingCodeEnum { kEventNotHandled, kEventHandled, kEventCanceled }
    public enum CommandTypesEnum { kQueryOnlyCmdType }

    // Named by the add-in only in signatures.
    public enum SelectionDeviceEnum { }
    public enum MouseButtonEnum { }
    public enum ShiftStateEnum { }
    public enum TriadSegmentEnum { }
    public class NameValueMap { }
    public class SelectEvents { }
    public class MouseEvents { }
    public class TriadEvents { }
    public class UserInputEvents { }
    public class ObjectsEnumerator { }
    public class Point { }
    public class Point2d { }
    public class Matrix { }
    public class View { }

    public delegate void ApplicationEventsSink_OnApplicationOptionChangeEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime);
        void Deactivate();
        void ExecuteCommand(int CommandID);
        object Automation { get; }
    }

    public class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application) { Application = application; }
        public Application Application { get; }
    }

    public class ApplicationAddIn
    {
        public ApplicationAddIn(string classIdString) { ClassIdString = classIdString; }
        public string ClassIdString { get; }
        public bool UserUnloadable { get; set; } = true;
    }

    public class Application
    {
        public Application()
        {
            ThemeManager = new ThemeManager(ApplicationEvents);
            UserInterfaceManager = new UserInterfaceManager(CommandManager.ControlDefinitions);
            // The host makes its per-version application-data folder when it starts.
            string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            Directory.CreateDirectory(Path.Combine(appData, "Autodesk", SoftwareVersion.ProductName + " " + SoftwareVersion.DisplayVersion));
        }

        public SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion();
        public ApplicationEvents ApplicationEvents { get; } = new ApplicationEvents();
        public ThemeManager ThemeManager { get; }
        public CommandManager CommandManager { get; } = new CommandManager();
        public UserInterfaceManager UserInterfaceManager { get; }
        public List<ApplicationAddIn> ApplicationAddIns { get; } = new List<ApplicationAddIn>();
        public TransientObjects TransientObjects { get; } = new TransientObjects();
        public HelpManager HelpManager { get; } = new HelpManager();
        public GeneralOptions GeneralOptions { get; } = new GeneralOptions();
        public Document ActiveDocument { get; set; }
        public string _DefaultPrinter3DName { get; set; } = "";
    }

    public class SoftwareVersion
    {
        public string ProductName { get; } = "CAD Host";
        public string DisplayVersion { get; } = "2025";
    }

    public class GeneralOptions
    {
        /// <summary>
        /// Fixed values here; in the host these are the user's general options and can change.
        /// </summary>
        public string TextAppearance { get; } = "Tahoma";
        public double TextSize { get; } = 9;
    }

    public class TransientObjects
    {
        public ObjectCollection CreateObjectCollection() { return new ObjectCollection(); }
    }

    /// <summary>
    /// Indexes from 0, as a List does, unlike the host's ObjectCollection, whose Item property
    /// indexes from 1.
    /// </summary>
    public class ObjectCollection : List<object> { }

    public abstract class Document
    {
        public DocumentTypeEnum DocumentType { get; protected set; }
    }

    public class PartDocument : Document
    {
        private readonly Application m_application;
        private string m_printer3DName;

        public PartDocument(Application application)
        {
            m_application = application;
            DocumentType = DocumentTypeEnum.kPartDocumentObject;
        }

        /// <summary>The application's default printer until the part has one of its own.</summary>
        public string _Printer3DName
        {
            get { return m_printer3DName ?? m_application._DefaultPrinter3DName; }
            set { m_printer3DName = value; }
        }
    }

    public class ApplicationEvents
    {
        public event ApplicationEventsSink_OnApplicationOptionChangeEventHandler OnApplicationOptionChange;

        internal void ApplicationOptionChange(EventTimingEnum beforeOrAfter)
        {
            Events.Raise(OnApplicationOptionChange, beforeOrAfter, null, HandlingCodeEnum.kEventNotHandled);
        }
    }

    public class Theme
    {
        internal Theme(string name) { Name = name; }
        public string Name { get; }
    }

    public class ThemeManager
    {
        private readonly ApplicationEvents m_events;

        internal ThemeManager(ApplicationEvents events) { m_events = events; }

        public Theme ActiveTheme { get; private set; } = new Theme("LightTheme");

        /// <summary>The user picks another theme in the application options.</summary>
        public void ActivateTheme(string name)
        {
            m_events.ApplicationOptionChange(EventTimingEnum.kBefore);
            ActiveTheme = new Theme(name);
            m_events.ApplicationOptionChange(EventTimingEnum.kAfter);
        }
    }

    /// <summary>Prints the help it would show.</summary>
    public class HelpManager
    {
        private readonly Dictionary<string, string> m_contexts = new Dictionary<string, string>();

        public void RegisterHelpContext(string HelpNamespace, int ContextId, string Topic)
        {
            m_contexts[HelpNamespace + "/" + ContextId] = Topic;
        }

        public void DisplayHelpContext(string HelpNamespace, int ContextId)
        {
            string topic;
            m_contexts.TryGetValue(HelpNamespace + "/" + ContextId, out topic);
            Console.WriteLine("help: " + HelpNamespace + " " + (topic ?? "context " + ContextId));
        }

        public void DisplayHelpTopic(string HelpFile, string Topic)
        {
            Console.WriteLine("help: " + HelpFile + " " + Topic);
        }
    }

    internal static class Events
    {
        /// <summary>
        /// Calls each add-in handler in turn; like the host, it reports a handler that fails and goes
        /// on. Returns the arguments, with what the handlers gave back through out parameters.
        /// </summary>
        internal static object[] Raise(Delegate handlers, params object[] args)
        {
            if (handlers != null)
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.Error.WriteLine("host: add-in handler failed: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
                    }
                }
            }
            return args;
        }
    }
}
