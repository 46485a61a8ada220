using System;
using Inventor;
using System.Windows.Forms;

namespace AdditiveMFG
{
    /// <summary>
    /// Bass class for an AdditiveMFG command
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// This name is passed as the target when printer buttons are added to the split button, so
        /// they are placed relative to the Other Printers control.
        /// </summary>
        public static string CmdNameOtherPrinters = "AMF3DPrinterOtherPrinters";

        // Fields
        protected Inventor.Application m_application;
        AdditiveMFGAddInServer m_additiveMFGAddInServer;
        protected Inventor.ButtonDefinition m_buttonDefinition;
        private ButtonDefinitionSink_OnExecuteEventHandler m_buttonDefinition_OnExecute_Delegate;
        protected SelectEvents m_selectEvents;
        protected MouseEvents m_mouseEvents;
        protected TriadEvents m_triadEvents;
        protected bool m_commandIsRunning;
        // The button's names and texts, given by each command
        protected string m_displayName;
        protected string m_internalName;
        protected string m_descriptionText;
        protected string m_toolTipText;

        // Properties
        protected AdditiveMFGAddInServer AdditiveMFGAddInServer
        {
            get { return m_additiveMFGAddInServer; }
            set { m_additiveMFGAddInServer = value; }
        }
        public ButtonDefinition ButtonDefinition
        {
            get { return m_buttonDefinition; }
        }

        // Methods
        public Command(AdditiveMFGAddInServer additiveMFGAddInServer = null)
        {
            // Can be null; the default argument allows a command that has no server.
            this.AdditiveMFGAddInServer = additiveMFGAddInServer;

            m_application = null;
            m_buttonDefinition = null;
            m_selectEvents = null;
            m_mouseEvents = null;
            m_triadEvents = null;
            m_commandIsRunning = false;
        }
        /// <summary>
        /// Makes the command's button through the host's control definitions and adds it to
        /// buttonDefinitions, unless that is null.
        /// </summary>
        public void CreateButton(ObjectCollection buttonDefinitions)
        {
            m_application = AdditiveMFGAddInServer.InventorApplication;
            m_buttonDefinition = m_application.CommandManager.ControlDefinitions.AddButtonDefinition(m_displayName,
                                                                                                    m_internalName,
                                                                                                    CommandTypesEnum.kQueryOnlyCmdType,
                                                                                                    AdditiveMFGAddInServer.AddInCLSIDString,
                                                                                                    m_descriptionText,
                                                                                                    m_toolTipText);
            m_buttonDefinition_OnExecute_Delegate = new ButtonDefinitionSink_OnExecuteEventHandler(ButtonDefinition_OnExecute);
            m_buttonDefinition.OnExecute += m_buttonDefinition_OnExecute_Delegate;
            m_buttonDefinition.OnHelp += OnHelp;
            buttonDefinitions?.Add(m_buttonDefinition);
        }

        /// <summary>
        /// Does nothing until a button definition exists, so a theme change before the UI is built
        /// is ignored.
        /// </summary>
        public void UpdateButton(stdole.IPictureDisp standardIcon,
                                 stdole.IPictureDisp largeIcon)
        {
            if (m_buttonDefinition == null)
            {
                return;
            }
            m_buttonDefinition.LargeIcon = largeIcon;
            m_buttonDefinition.StandardIcon = standardIcon;
        }

        /// <summary>This function is called when the command's button is executed.</summary>
        /// <param name="context">Command context.</param>
        protected virtual void ButtonDefinition_OnExecute(NameValueMap context)
        {
            // If the command is already running, we'll terminate it and then start again.
            // Eg- a paint brush is considered already running. Clicking it again might
            // pop up a color picker and we'll terminate the paint brush while the color
            // picker is showing.
            if (m_commandIsRunning)
            {
                StopCommand();
            }

            // Now start the command.
            StartCommand();
        }

        public virtual void RemoveButton()
        {
            if (m_buttonDefinition != null)
            {
                // Release the event this button is subscribed to.
                m_buttonDefinition.OnExecute -= m_buttonDefinition_OnExecute_Delegate;
                m_buttonDefinition = null;
            }
        }

        /// <summary>This function called when the command is started.</summary>
        public virtual void StartCommand()
        {
            // Set the Pressed state of our button.
            m_buttonDefinition.Pressed = true;

            // Set our command running flag.
            m_commandIsRunning = true;
        }

        /// <summary>This function called when the command is stopped.</summary>
        public virtual void StopCommand()
        {
            try
            {
                // Set the Pressed state of our button.
                this.ButtonDefinition.Pressed = false;

                // Set our command running flag.
                m_commandIsRunning = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        // Abstract methods

        public abstract void ExecuteCommand();

        #region "Event Handler Support Functions"

        // The following methods provide support for the corresponding events. You can handle
        // events in this add-in by overriding these methods. If you don't handle an event you
        // don't need to make any changes to the virtual function corresponding to that event.
        public virtual void OnHelp(EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        #region "Select Functions"

        public virtual void OnPreSelect(object preSelectEntity, out bool doHighlight, ObjectCollection morePreSelectEntities, SelectionDeviceEnum selectionDevice, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
            doHighlight = false;
        }
        public void OnPreSelectMouseMove(object preSelectEntity, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public void OnStopPreSelect(Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnSelect(ObjectsEnumerator justSelectedEntities, SelectionDeviceEnum selectionDevice, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public void OnUnSelect(ObjectsEnumerator unSelectedEntities, SelectionDeviceEnum selectionDevice, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        #endregion "Select Functions"
        #region "Mouse Functions"

        public virtual void OnMouseUp(MouseButtonEnum button, ShiftStateEnum shiftKeys, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnMouseDown(MouseButtonEnum button, ShiftStateEnum shiftKeys, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnMouseClick(MouseButtonEnum button, ShiftStateEnum shiftKeys, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnMouseDoubleClick(MouseButtonEnum button, ShiftStateEnum shiftKeys, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnMouseMove(MouseButtonEnum button, ShiftStateEnum shiftKeys, Point modelPosition, Point2d viewPosition, Inventor.View view)
        {
        }

        public virtual void OnMouseLeave(MouseButtonEnum button, ShiftStateEnum shiftKeys, Inventor.View view)
        {
        }

        #endregion "Mouse Functions"
        #region "Triad Functions"

        public virtual void OnActivate(NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnEndMove(TriadSegmentEnum selectedTriadSegment, ShiftStateEnum shiftKeys, Matrix coordinateSystem, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnMove(TriadSegmentEnum selectedTriadSegment, ShiftStateEnum shiftKeys, Matrix coordinateSystem, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnEndSequence(bool cancelled, Matrix coordinateSystem, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnStartSequence(Matrix coordinateSystem, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnMoveTriadOnlyToggle(bool moveTriadOnly, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnStartMove(TriadSegmentEnum selectedTriadSegment, ShiftStateEnum shiftKeys, Matrix coordinateSystem, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnTerminate(bool cancelled, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public virtual void OnSegmentSelectionChange(TriadSegmentEnum selectedTriadSegment, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        #endregion "Triad Functions"

        #endregion "Event Handler Support Functions"
    }
}
