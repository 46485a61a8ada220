using Inventor;

namespace AdditiveMFG
{
    /// <summary>
    /// This class implements the command associated with the 'Other Printers' button.
    /// Executing the button shows the printers dialog.
    /// </summary>
    class OtherPrintersCmd : Command
    {
        private PrintersDlg m_selectPrintersDlg;

        public OtherPrintersCmd(AdditiveMFGAddInServer additiveMFGAddInServer):base (additiveMFGAddInServer)
        {
            // One dialog is created with the command and reused every time the button is clicked.
            m_selectPrintersDlg = new PrintersDlg(additiveMFGAddInServer);

            m_displayName = Properties.Resources.OtherPrinters;
            m_internalName = CmdNameOtherPrinters;
            m_descriptionText = Properties.Resources.OtherPrintersTooltip;
            m_toolTipText = Properties.Resources.SelectPrinterTooltipExpanded;

        }

        /// <summary>This function is called when the command's button is executed.</summary>
        /// <param name="context">Command context.</param>
        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            // Shows the dialog modally; it does not touch the running flag or the pressed state.
            m_selectPrintersDlg.ShowDialog();
        }

        public override void ExecuteCommand()
        {

        }


    }
}
