// Stand-in for the CAD host's API (namespace Inventor): the user interface part, that is the
// environments, the ribbons and their command controls, and the button definitions.
using System.Collections.Generic;

namespace Inventor
{
    public delegate void UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(Environment Environment, EnvironmentStateEnum EnvironmentState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(NameValueMap Context);
    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);
    public delegate void ButtonDefinitionSink_OnHelpEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public class Environment
    {
        internal Environment(string internalName) { InternalName = internalName; }
        public string InternalName { get; }
    }

    public class UserInterfaceEvents
    {
        public event UserInterfaceEventsSink_OnEnvironmentChangeEventHandler OnEnvironmentChange;
        public event UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterface;

        internal void EnvironmentChange(Environment environment, EventTimingEnum beforeOrAfter)
        {
            // Only kActivateEnvironmentState is raised, and only for the environment being
            // entered, with a null Context. The host also raises kTerminateEnvironmentState for
            // the environment being left, and it passes a NameValueMap.
            Events.Raise(OnEnvironmentChange, environment, EnvironmentStateEnum.kActivateEnvironmentState, beforeOrAfter, null, HandlingCodeEnum.kEventNotHandled);
        }

        internal void ResetRibbonInterface()
        {
            Events.Raise(OnResetRibbonInterface, new object[] { null });
        }
    }

    public class UserInterfaceManager
    {
        private readonly ButtonDefinition m_printOptions;

        internal UserInterfaceManager(ControlDefinitions controlDefinitions)
        {
            m_printOptions = controlDefinitions.AddButtonDefinition("3D Print Options", "App3DPrintOptionsCmd", CommandTypesEnum.kQueryOnlyCmdType, null, "", "");
            BuildRibbons();
        }

        public UserInterfaceEvents UserInterfaceEvents { get; } = new UserInterfaceEvents();
        public Environment ActiveEnvironment { get; private set; } = new Environment("PMxPartEnvironment");
        public Dictionary<string, Ribbon> Ribbons { get; private set; }

        /// <summary>The user switches to another environment.</summary>
        public void ActivateEnvironment(string internalName)
        {
            Environment environment = new Environment(internalName);
            UserInterfaceEvents.EnvironmentChange(environment, EventTimingEnum.kBefore);
            ActiveEnvironment = environment;
            UserInterfaceEvents.EnvironmentChange(environment, EventTimingEnum.kAfter);
        }

        /// <summary>The user resets the ribbon: the host's own layout comes back, then add-ins are told.</summary>
        public void ResetRibbonInterface()
        {
            BuildRibbons();
            UserInterfaceEvents.ResetRibbonInterface();
        }

        private void BuildRibbons()
        {
            RibbonPanel panel = new RibbonPanel();
            panel.CommandControls.AddButton(m_printOptions, true, true, "", false);
            RibbonTab tab = new RibbonTab();
            tab.RibbonPanels.Add("id_PanelC_3DPrintPosition", panel);
            Ribbon ribbon = new Ribbon();
            ribbon.RibbonTabs.Add("id_TabPrint3D", tab);
            Ribbons = new Dictionary<string, Ribbon> { { "Part", ribbon } };
        }
    }

    public class Ribbon
    {
        public Dictionary<string, RibbonTab> RibbonTabs { get; } = new Dictionary<string, RibbonTab>();
    }

    public class RibbonTab
    {
        public Dictionary<string, RibbonPanel> RibbonPanels { get; } = new Dictionary<string, RibbonPanel>();
    }

    public class RibbonPanel
    {
        public CommandControls CommandControls { get; } = new CommandControls();
    }

    public class CommandControls : List<CommandControl>
    {
        public CommandControl AddButton(ButtonDefinition ButtonDefinition, bool UseLargeIcon, bool ShowText, string TargetControlInternalName, bool InsertBeforeTargetControl)
        {
            // UseLargeIcon and ShowText are ignored here; in the host they set the icon size and
            // whether the label is shown.
            return Place(new CommandControl(this, ButtonDefinition), TargetControlInternalName, InsertBeforeTargetControl);
        }

        /// <summary>A split button of the buttons given, showing the first of them.</summary>
        public CommandControl AddSplitButtonMRU(ObjectCollection ButtonDefinitions, bool UseLargeIcon, bool ShowText, string TargetControlInternalName, bool InsertBeforeTargetControl)
        {
            CommandControl splitButton = new CommandControl(this, null);
            foreach (ButtonDefinition buttonDefinition in ButtonDefinitions)
            {
                splitButton.ChildControls.AddButton(buttonDefinition, UseLargeIcon, ShowText, "", false);
            }
            // The displayed button is set once and is not changed when a child button executes,
            // unlike the host's MRU split button, which shows the last button used.
            splitButton.DisplayedControl = (ControlDefinition)ButtonDefinitions[0];
            return Place(splitButton, TargetControlInternalName, InsertBeforeTargetControl);
        }

        /// <summary>Before or after the named control; at the end when there is none of that name.</summary>
        private CommandControl Place(CommandControl control, string target, bool before)
        {
            int index = FindIndex(c => c.ControlDefinition != null && c.ControlDefinition.InternalName == target);
            Insert(index < 0 ? Count : (before ? index : index + 1), control);
            return control;
        }
    }

    public class CommandControl
    {
        internal CommandControl(CommandControls parent, ControlDefinition controlDefinition)
        {
            Parent = parent;
            ControlDefinition = controlDefinition;
            controlDefinition?.Controls.Add(this);
        }

        internal CommandControls Parent { get; }
        public ControlDefinition ControlDefinition { get; }
        public CommandControls ChildControls { get; } = new CommandControls();
        public ControlDefinition DisplayedControl { get; set; }
    }

    public class CommandManager
    {
        public ControlDefinitions ControlDefinitions { get; } = new ControlDefinitions();
    }

    public class ControlDefinitions : List<ControlDefinition>
    {
        private int m_lastId;

        public ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName, CommandTypesEnum Classification, object ClientId, string DescriptionText, string ToolTipText)
        {
            // Classification, ClientId, DescriptionText and ToolTipText are ignored here. A second
            // definition with an InternalName already in use is also accepted here, where the host
            // refuses it.
            ButtonDefinition buttonDefinition = new ButtonDefinition(this, ++m_lastId, DisplayName, InternalName);
            Add(buttonDefinition);
            return buttonDefinition;
        }
    }

    public class ControlDefinition
    {
        private readonly ControlDefinitions m_owner;
        internal readonly List<CommandControl> Controls = new List<CommandControl>();

        internal ControlDefinition(ControlDefinitions owner, int id, string displayName, string internalName)
        {
            m_owner = owner;
            Id = id;
            DisplayName = displayName;
            InternalName = internalName;
        }

        public int Id { get; }
        public string DisplayName { get; }
        public string InternalName { get; }
        public stdole.IPictureDisp StandardIcon { get; set; }
        public stdole.IPictureDisp LargeIcon { get; set; }

        /// <summary>Removes the definition and every control that shows it.</summary>
        public void Delete()
        {
            foreach (CommandControl control in Controls)
            {
                control.Parent.Remove(control);
            }
            m_owner.Remove(this);
        }
    }

    public class ButtonDefinition : ControlDefinition
    {
        internal ButtonDefinition(ControlDefinitions owner, int id, string displayName, string internalName)
            : base(owner, id, displayName, internalName) { }

        public bool Pressed { get; set; }
        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;
        public event ButtonDefinitionSink_OnHelpEventHandler OnHelp;

        /// <summary>The user clicks the button.</summary>
        public void Execute()
        {
            Events.Raise(OnExecute, new object[] { null });
        }

        /// <summary>The user presses F1 on the button; the host shows its own help unless an add-in handles it.</summary>
        public void Help()
        {
            object[] args = Events.Raise(OnHelp, EventTimingEnum.kBefore, null, HandlingCodeEnum.kEventNotHandled);
            if ((HandlingCodeEnum)args[2] != HandlingCodeEnum.kEventHandled)
            {
                System.Console.WriteLine("help: " + DisplayName);
            }
        }
    }
}
