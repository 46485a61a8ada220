using System.Collections.Generic;
using Inventor;

namespace AdditiveMFG
{
    public partial class AdditiveMFGAddInServer
    {
        #region ApplicationAddInServer Members
        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            // The UI is made when the 3D print environment is first used on a part.
            InventorApplication = addInSiteObject.Application;

            m_userInterfaceEvents = InventorApplication.UserInterfaceManager.UserInterfaceEvents;
            UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate = new UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(UserInterfaceEvents_OnEnvironmentChange);
            m_userInterfaceEvents.OnEnvironmentChange += UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
            UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate = new UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(UserInterfaceEvents_OnResetRibbonInterface);
            m_userInterfaceEvents.OnResetRibbonInterface += UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;
            InventorApplication.ApplicationEvents.OnApplicationOptionChange += OnApplicationOptionChange;

            SetUserUnloadable(false);
        }

        public void Deactivate()
        {
            // Release the events this add-in is subscribed to.
            m_userInterfaceEvents.OnEnvironmentChange -= UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
            m_userInterfaceEvents.OnResetRibbonInterface -= UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;
            InventorApplication.ApplicationEvents.OnApplicationOptionChange -= OnApplicationOptionChange;
            m_userInterfaceEvents = null;
            InventorApplication = null;
        }
        #endregion

        /// <summary>
        /// Reads the printers and makes a command for each of them, a button for each favourite and
        /// the Other Printers button last.
        /// </summary>
        private void InitializePrinters()
        {
            if (m_bInitializedPrinters)
            {
                return;
            }
            m_bInitializedPrinters = true;

            ReadPrinters();

            m_selectPrinterCmds = new Dictionary<string, SelectPrinterCmd>();
            m_buttonDefinitionsPrinters = InventorApplication.TransientObjects.CreateObjectCollection();
            foreach (PrinterDefinition printer in PrinterDefinitions.Values)
            {
                // The constructor registers the command in SelectPrinterCmds.
                SelectPrinterCmd cmd = new SelectPrinterCmd(this, printer);
                if (printer.Favorite)
                {
                    cmd.CreateButton(m_buttonDefinitionsPrinters);
                }
            }

            CmdOtherPrinters = new OtherPrintersCmd(this);
            CmdOtherPrinters.CreateButton(m_buttonDefinitionsPrinters);
        }
    }
}
