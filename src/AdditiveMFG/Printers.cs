/*
 * Shows printer definitions grouped by manufacturer in a tree, lets the user stage favourite,
 * default and use-in-current choices, and applies them only when OK is pressed. The staged choices
 * live on the shared PrinterDefinition objects as FavoritePrinterChange and DefaultPrinterChange,
 * next to the saved Favorite and DefaultPrinter flags. Each load copies saved into staged, the
 * check boxes edit staged, and OK commits staged into saved before calling WritePrinters. OK also
 * creates or removes ribbon buttons and switches the active printer. SelectPrinterCmd is the
 * per-printer command behind those buttons, and every instance shares one drop-down control and
 * one set of theme icons.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace AdditiveMFG
{
    /// <summary>
    /// Modal form whose edits sit on the shared PrinterDefinition objects and in two name
    /// properties until OK commits them; Cancel only closes and restores the drop-down button.
    /// </summary>
    public class PrintersDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.TreeView PrinterList;
        private System.Windows.Forms.Panel panelProperties;
        private System.Windows.Forms.Label labelThickThresh;
        private System.Windows.Forms.Label labelDepth;
        private System.Windows.Forms.Label labelWidth;
        private System.Windows.Forms.Label labelHeight;
        private System.Windows.Forms.TextBox textBoxThickThresh;
        private System.Windows.Forms.TextBox textBoxHeight;
        private System.Windows.Forms.TextBox textBoxWidth;
        private System.Windows.Forms.TextBox textBoxDepth;
        private System.Windows.Forms.TextBox textBoxUnits;
        private System.Windows.Forms.TextBox textBoxTech;
        private System.Windows.Forms.TextBox textBoxModel;
        private System.Windows.Forms.TextBox textBoxMFG;
        private System.Windows.Forms.Label labelUnits;
        private System.Windows.Forms.Label labelTechType;
        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.Label labelMFG;
        private System.Windows.Forms.TextBox textBoxOrigin;
        private System.Windows.Forms.Label labelOrigin;
        private System.Windows.Forms.CheckBox checkBoxDefault;
        private System.Windows.Forms.CheckBox checkBoxFavorite;
        private System.Windows.Forms.CheckBox checkBoxUseInCurrent;
        private System.Windows.Forms.Button m_btnHelp;

        private static string sStrHelpNamespace = "AdditiveManufacturing";
        /// <summary>
        /// Holds -1 until SetupHelp registers the help context, and after that holds the button
        /// definition id used to display help.
        /// </summary>
        private int CmdId { get; set; }
        /// <summary>
        /// Baseline horizontal DPI for the Help image: at 120 dpi the magnifier is 1.25, so a 16 by
        /// 16 image becomes 20 by 20.
        /// </summary>
        private static int BASIC_COEFFICIENT = 96;

        /// <summary>
        /// To be saved for canceling
        /// </summary>
        private string Printer3DNameDefault { get; set; }
        /// <summary>
        /// Internal name staged for the current document; seeded from the active printer on load,
        /// changed by the use-in-current box, applied by OK only if it differs.
        /// </summary>
        private string Printer3DNameCurrentDoc { get; set; }
        protected AdditiveMFGAddInServer AdditiveMFGAddInServer { get; set; }

        public PrintersDlg(AdditiveMFGAddInServer additiveMFGAddInServer)
        {
            AdditiveMFGAddInServer = additiveMFGAddInServer;

            // Must run before InitializeDPIMagnifier, which replaces the image on the m_btnHelp
            // that this creates.
            this.InitializeComponent();

            InitializeDPIMagnifier();

            CmdId = -1;
        }

        /// <summary>
        /// Reads the screen DPI through a desktop Graphics and enlarges the Help image by dpi / 96
        /// only on screens above the baseline; otherwise the designer image stays.
        /// </summary>
        private void InitializeDPIMagnifier()
        {
            float dpiX;
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = graphics.DpiX;
            }
            if (dpiX <= BASIC_COEFFICIENT)
            {
                return;
            }

            float magnifier = dpiX / BASIC_COEFFICIENT;

            // Prepare new Help button
            var bitmap = Properties.Resources.Help;
            // Casting to int truncates, so at 1.25 a 15 pixel side gives 18, not 19.
            int buttonBitmapWidth = (int)(bitmap.Size.Width * magnifier);
            int buttonBitmapHeight = (int)(bitmap.Size.Height * magnifier);
            m_btnHelp.Image = new Bitmap(bitmap, new Size(buttonBitmapWidth, buttonBitmapHeight));
        }

        /// <summary>
        /// Called on load and again on each Help click, but registers only once per dialog because
        /// CmdId stops being -1; when HelpManager is null, CmdId is still set and no retry happens.
        /// </summary>
        internal void SetupHelp()
        {
            if (CmdId == -1)
            {
                CmdId = AdditiveMFGAddInServer.CmdOtherPrinters.ButtonDefinition.Id;
                HelpManager helpManager = this.AdditiveMFGAddInServer.InventorApplication.HelpManager;
                helpManager?.RegisterHelpContext(sStrHelpNamespace, CmdId, "ID_OTHER_PRINTERS_DIALOG");
            }
        }

        /// <summary>
        /// Makes the named printer's button the one shown on the shared drop-down; nothing changes
        /// when that printer has no command or the drop-down does not exist.
        /// </summary>
        private void UpdateButton(string strPrinterInternalName)
        {
            var selectCmd = AdditiveMFGAddInServer.SelectPrinterCmds[strPrinterInternalName];
            if (selectCmd != null)
            {
                var mainControl = selectCmd.ButtonDefinition as ControlDefinition;
                if (mainControl != null && SelectPrinterCmd.m_mainButtonControl != null)
                {
                    SelectPrinterCmd.m_mainButtonControl.DisplayedControl = mainControl;
                }
            }
        }

        /// <summary>
        /// Order matters: the document printer is switched first, then favourite and default flags
        /// are committed, then the drop-down is synced and everything is written once before
        /// closing.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            // Only a staged name that differs from the active printer triggers ChangePrinter, so
            // an untouched dialog does not reload the printer.
            if (Printer3DNameCurrentDoc.CompareTo(AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName) != 0)
            {
                var curPrinterCmd = AdditiveMFGAddInServer.SelectPrinterCmds[Printer3DNameCurrentDoc];
                if (curPrinterCmd != null)
                {
                    var curPrinterDef = curPrinterCmd.DefinitionData;
                    if (curPrinterDef != null)
                    {
                        AdditiveMFGAddInServer.ActivePrinterDefinition = curPrinterDef;
                        AdditiveMFGAddInServer.ChangePrinter();
                    }
                }
            }
            foreach (string internalNameKey in AdditiveMFGAddInServer.PrinterDefinitions.Keys)
            {
                var definitionData = AdditiveMFGAddInServer.PrinterDefinitions[internalNameKey];
                // Only printers whose staged favourite flag differs from the saved one get a
                // button created or removed.
                if (definitionData.Favorite != definitionData.FavoritePrinterChange)
                {
                    if (definitionData.FavoritePrinterChange == true)
                    {
                        // An existing command is reused; otherwise the constructor registers the
                        // new one in SelectPrinterCmds under the internal name.
                        var cmd = AdditiveMFGAddInServer.SelectPrinterCmds[definitionData.InternalName];
                        if (cmd == null)
                        {
                            cmd = new SelectPrinterCmd(AdditiveMFGAddInServer, definitionData);
                        }
                        cmd.CreateButton(null);
                        if (SelectPrinterCmd.m_mainButtonControl != null)
                        {
                            // The new button becomes a child of the shared drop-down; with no
                            // drop-down the button is still created but not placed there.
                            SelectPrinterCmd.m_mainButtonControl.ChildControls.AddButton(cmd.ButtonDefinition, true, true, Command.CmdNameOtherPrinters, true);
                        }
                    }
                    else
                    {
                        var cmd = AdditiveMFGAddInServer.SelectPrinterCmds[definitionData.InternalName];
                        if (cmd != null)
                        {
                            // Both the button definition and the command's button are removed, so
                            // re-adding a favourite later goes through CreateButton again.
                            cmd.ButtonDefinition.Delete();
                            cmd.RemoveButton();
                        }
                    }

                    // Committing here makes the next OK see no difference for this printer.
                    definitionData.Favorite = definitionData.FavoritePrinterChange;
                }
                // The application default name is written only for a printer that becomes default
                // now; one that already was default writes nothing.
                if (definitionData.DefaultPrinterChange && !definitionData.DefaultPrinter)
                {
                    AdditiveMFGAddInServer.InventorApplication._DefaultPrinter3DName = definitionData.InternalName;
                }
                // Every printer's saved flag is overwritten, which also clears the flag on a
                // printer unchecked as default.
                definitionData.DefaultPrinter = definitionData.DefaultPrinterChange;
            }

            // This runs even when nothing changed, and after the buttons of new favourites are made,
            // so the drop-down always shows the active printer's button.
            UpdateButton(AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName);

            // Runs after all flags are committed, so what is written matches the state just
            // applied.
            AdditiveMFGAddInServer.WritePrinters();

            this.Close();
        }

        /// <summary>
        /// Staged flags stay on the definitions, but the next load copies saved state back over
        /// them, so they are never applied.
        /// </summary>
        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            UpdateButton(AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName);
            this.Close();
        }

        /// <summary>
        /// Depth-first, first match wins, and the internal name must match whole. Manufacturer
        /// nodes have a null Tag and are only descended. Null is returned when nothing matches,
        /// which clears the selection.
        /// </summary>
        private TreeNode SearchNodes(TreeNodeCollection nodes, string strNameToSearch)
        {
            TreeNode foundNode = null;
            foreach (TreeNode node in nodes)
            {
                if (node.Tag != null && ((PrinterDefinition)node.Tag).InternalName == strNameToSearch)
                {
                    foundNode = node;
                    break;
                }
                foundNode = SearchNodes(node.Nodes, strNameToSearch);
                if (foundNode != null)
                {
                    break;
                }
            }
            return foundNode;
        }

        /// <summary>
        /// Stops a reopened instance of this dialog from adding the manufacturer nodes a second
        /// time.
        /// </summary>
        private bool m_bInitializedDialog = false;

        private void InitializePrinterList()
        {
            // The tree is built on the first load of this dialog. Every load copies the staged
            // flags from saved state, so a cancelled edit is not applied by a later OK, and
            // reselects the active printer.
            if (!m_bInitializedDialog)
            {
                m_bInitializedDialog = true;
                // Sorted by manufacturer name, so groups appear in key order while models keep the
                // order of PrinterDefinitions; definitions A (X), B (Y), C (X) give X: A, C and Y:
                // B.
                var manufacturers = new SortedList<string, List<PrinterDefinition>>();
                foreach (string internalNameKey in AdditiveMFGAddInServer.PrinterDefinitions.Keys)
                {
                    var defData = AdditiveMFGAddInServer.PrinterDefinitions[internalNameKey];
                    List<PrinterDefinition> defDataList = null;
                    if (manufacturers.ContainsKey(defData.ManufacturerName))
                    {
                        defDataList = manufacturers[defData.ManufacturerName];
                    }
                    else
                    {
                        defDataList = new List<PrinterDefinition>();
                        manufacturers.Add(defData.ManufacturerName, defDataList);
                    }
                    defDataList.Add(defData);
                }
                foreach (var manufacturerKVPairs in manufacturers)
                {
                    var strMfg = manufacturerKVPairs.Key;
                    // Model nodes carry their PrinterDefinition in Tag and manufacturer nodes
                    // carry none, which SearchNodes, AfterSelect and the check box handlers rely
                    // on.
                    TreeNode[] printerModelNodes = new TreeNode[manufacturerKVPairs.Value.Count];
                    int i = 0;
                    foreach (var printerDef in manufacturerKVPairs.Value)
                    {
                        TreeNode modelNode = new TreeNode(printerDef.ModelName);
                        modelNode.Tag = printerDef;
                        printerModelNodes[i] = modelNode;
                        i++;
                    }

                    TreeNode mfgNode = new TreeNode(strMfg, printerModelNodes);
                    PrinterList.Nodes.Add(mfgNode);
                    PrinterList.Update();
                }
            }
            foreach (PrinterDefinition defData in AdditiveMFGAddInServer.PrinterDefinitions.Values)
            {
                defData.DefaultPrinterChange = defData.DefaultPrinter;
                defData.FavoritePrinterChange = defData.Favorite;
            }

            string curPrinterName = AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName;
            TreeNode curPrinterNode = SearchNodes(PrinterList.Nodes, curPrinterName);
            // Keeps the selected printer highlighted while focus is on another control.
            PrinterList.HideSelection = false;
            PrinterList.SelectedNode = curPrinterNode;
            // Reselecting the node already selected raises no AfterSelect, so the check boxes are
            // refreshed from the staged flags here.
            PopulateProperties(curPrinterNode?.Tag as PrinterDefinition);
        }

        /// <summary>
        /// The two names are captured before InitializePrinterList because PopulateProperties reads
        /// Printer3DNameCurrentDoc for the use-in-current box.
        /// </summary>
        private void PrintersDlg_Load(object sender, EventArgs e)
        {
            Printer3DNameDefault = AdditiveMFGAddInServer.InventorApplication._DefaultPrinter3DName;
            Printer3DNameCurrentDoc = AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName;
            InitializePrinterList();
            // The dialog font follows the application's text face and size settings.
            Font = new System.Drawing.Font(AdditiveMFGAddInServer.InventorApplication.GeneralOptions.TextAppearance, (float)AdditiveMFGAddInServer.InventorApplication.GeneralOptions.TextSize);
            SetupHelp();
        }

        /// <summary>
        /// Fills the panel from one definition; null leaves the previous values showing. Setting
        /// Checked raises the check box handlers, which act on PrinterList.SelectedNode, so callers
        /// select the matching node first.
        /// </summary>
        private void PopulateProperties(PrinterDefinition printerDef)
        {
            if (printerDef != null)
            {
                textBoxMFG.Text = printerDef.ManufacturerName;
                textBoxModel.Text = printerDef.ModelName;
                textBoxTech.Text = printerDef.PrinterTechnology;
                textBoxOrigin.Text = printerDef.PrinterOrigin;
                textBoxUnits.Text = printerDef.Units;
                textBoxDepth.Text = printerDef.Depth.ToString();
                textBoxHeight.Text = printerDef.Height.ToString();
                textBoxThickThresh.Text = printerDef.ThicknessThreshold.ToString();
                textBoxWidth.Text = printerDef.Width.ToString();
                // The boxes show staged flags, not saved ones, so earlier edits in this session
                // stay visible when moving between printers.
                checkBoxFavorite.Checked = printerDef.FavoritePrinterChange == true;
                checkBoxDefault.Checked = printerDef.DefaultPrinterChange == true;
                // Compared with the staged document printer, not the active one.
                checkBoxUseInCurrent.Checked = printerDef.InternalName == Printer3DNameCurrentDoc;
            }
        }

        /// <summary>
        /// A printer node shows its properties; a manufacturer node, having no Tag, toggles between
        /// expanded and collapsed and leaves the panel as it was.
        /// </summary>
        private void PrinterList_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                PrinterDefinition printerDef = (PrinterDefinition)e.Node.Tag;
                PopulateProperties(printerDef);
            }
            else
            {
                if (e.Node.IsExpanded)
                {
                    e.Node.Collapse();
                }
                else
                {
                    e.Node.Expand();
                }
            }
        }

        /// <summary>
        /// Only stages the choice; buttons are added or removed by OK.
        /// </summary>
        private void checkBoxFavorite_CheckedChanged(object sender, EventArgs e)
        {
            TreeNode printerNode = PrinterList.SelectedNode;
            if (printerNode?.Tag != null)
            {
                PrinterDefinition printerDef = (PrinterDefinition)printerNode.Tag;
                if (printerDef != null)
                {
                    printerDef.FavoritePrinterChange = checkBoxFavorite.Checked == true;
                }
            }
        }

        /// <summary>
        /// Keeps at most one staged default through Printer3DNameDefault: with A as default,
        /// checking B clears A's staged flag, sets B's and names B; unchecking B empties the name,
        /// so checking C later clears nothing.
        /// </summary>
        private void checkBoxDefault_CheckedChanged(object sender, EventArgs e)
        {
            TreeNode printerNode = PrinterList.SelectedNode;
            if (printerNode?.Tag != null)
            {
                PrinterDefinition printerDef = (PrinterDefinition)printerNode.Tag;
                if (printerDef != null)
                {
                    if (checkBoxDefault.Checked == true)
                    {
                        if (!String.IsNullOrEmpty(Printer3DNameDefault))
                        {
                            PrinterDefinition printerDefCur = AdditiveMFGAddInServer.PrinterDefinitions[Printer3DNameDefault];
                            if (printerDefCur != null)
                            {
                                printerDefCur.DefaultPrinterChange = false;
                            }
                        }
                        printerDef.DefaultPrinterChange = true;
                        Printer3DNameDefault = printerDef.InternalName;
                    }
                    else
                    {
                        printerDef.DefaultPrinterChange = false;
                        // Case-insensitive, so a name differing only in letter case still clears
                        // the remembered default.
                        if (String.Compare(printerDef.InternalName, Printer3DNameDefault, true) == 0)
                        {
                            Printer3DNameDefault = String.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wired to CheckStateChanged; unchecking falls back to the active printer's name, so OK
        /// then switches nothing.
        /// </summary>
        private void checkBoxUseInCurrent_CheckedChanged(object sender, EventArgs e)
        {
            TreeNode printerNode = PrinterList.SelectedNode;
            if (printerNode?.Tag != null)
            {
                PrinterDefinition printerDef = (PrinterDefinition)printerNode.Tag;
                if (printerDef != null)
                {
                    Printer3DNameCurrentDoc = checkBoxUseInCurrent.Checked == true ? printerDef.InternalName : AdditiveMFGAddInServer.ActivePrinterDefinition.InternalName;
                }
            }
        }

        /// <summary>
        /// Uses the same namespace and CmdId that SetupHelp registered.
        /// </summary>
        private void DisplayOtherPrintersDialogHelp()
        {
            HelpManager helpManager = this.AdditiveMFGAddInServer.InventorApplication.HelpManager;
            helpManager?.DisplayHelpContext(sStrHelpNamespace, CmdId);
        }

        /// <summary>
        /// SetupHelp runs first so CmdId holds the registered id even before the dialog has loaded.
        /// </summary>
        private void m_btnHelp_Click(object sender, System.EventArgs e)
        {
            SetupHelp();

            // Show Help if Help pressed an not F1 while focus is OtherPrintersDialog
            if (sender is Button)
            {
                DisplayOtherPrintersDialogHelp();
            }
        }

        private void m_F1Help(object sender, HelpEventArgs hlpevent)
        {
            // Only F1 raised on the form itself is taken; Handled stops further help processing of
            // the event.
            if (sender == this)
            {
                DisplayOtherPrintersDialogHelp();
                hlpevent.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Position, size and text of each control come from the form's resources through
        /// ApplyResources; AcceptButton and CancelButton map Enter and Escape to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintersDlg));
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.PrinterList = new System.Windows.Forms.TreeView();
            this.panelProperties = new System.Windows.Forms.Panel();
            this.checkBoxUseInCurrent = new System.Windows.Forms.CheckBox();
            this.checkBoxDefault = new System.Windows.Forms.CheckBox();
            this.checkBoxFavorite = new System.Windows.Forms.CheckBox();
            this.textBoxThickThresh = new System.Windows.Forms.TextBox();
            this.textBoxHeight = new System.Windows.Forms.TextBox();
            this.textBoxWidth = new System.Windows.Forms.TextBox();
            this.textBoxDepth = new System.Windows.Forms.TextBox();
            this.textBoxUnits = new System.Windows.Forms.TextBox();
            this.textBoxOrigin = new System.Windows.Forms.TextBox();
            this.textBoxTech = new System.Windows.Forms.TextBox();
            this.textBoxModel = new System.Windows.Forms.TextBox();
            this.textBoxMFG = new System.Windows.Forms.TextBox();
            this.labelWidth = new System.Windows.Forms.Label();
            this.labelHeight = new System.Windows.Forms.Label();
            this.labelUnits = new System.Windows.Forms.Label();
            this.labelOrigin = new System.Windows.Forms.Label();
            this.labelThickThresh = new System.Windows.Forms.Label();
            this.labelDepth = new System.Windows.Forms.Label();
            this.labelTechType = new System.Windows.Forms.Label();
            this.labelModel = new System.Windows.Forms.Label();
            this.labelMFG = new System.Windows.Forms.Label();
            this.m_btnHelp = new System.Windows.Forms.Button();
            this.panelProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // PrinterList
            // 
            resources.ApplyResources(this.PrinterList, "PrinterList");
            this.PrinterList.Name = "PrinterList";
            this.PrinterList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.PrinterList_AfterSelect);
            // 
            // panelProperties
            // 
            this.panelProperties.Controls.Add(this.checkBoxUseInCurrent);
            this.panelProperties.Controls.Add(this.checkBoxDefault);
            this.panelProperties.Controls.Add(this.checkBoxFavorite);
            this.panelProperties.Controls.Add(this.textBoxThickThresh);
            this.panelProperties.Controls.Add(this.textBoxHeight);
            this.panelProperties.Controls.Add(this.textBoxWidth);
            this.panelProperties.Controls.Add(this.textBoxDepth);
            this.panelProperties.Controls.Add(this.textBoxUnits);
            this.panelProperties.Controls.Add(this.textBoxOrigin);
            this.panelProperties.Controls.Add(this.textBoxTech);
            this.panelProperties.Controls.Add(this.textBoxModel);
            this.panelProperties.Controls.Add(this.textBoxMFG);
            this.panelProperties.Controls.Add(this.labelWidth);
            this.panelProperties.Controls.Add(this.labelHeight);
            this.panelProperties.Controls.Add(this.labelUnits);
            this.panelProperties.Controls.Add(this.labelOrigin);
            this.panelProperties.Controls.Add(this.labelThickThresh);
            this.panelProperties.Controls.Add(this.labelDepth);
            this.panelProperties.Controls.Add(this.labelTechType);
            this.panelProperties.Controls.Add(this.labelModel);
            this.panelProperties.Controls.Add(this.labelMFG);
            resources.ApplyResources(this.panelProperties, "panelProperties");
            this.panelProperties.Name = "panelProperties";
            // 
            // checkBoxUseInCurrent
            // 
            resources.ApplyResources(this.checkBoxUseInCurrent, "checkBoxUseInCurrent");
            this.checkBoxUseInCurrent.Name = "checkBoxUseInCurrent";
            this.checkBoxUseInCurrent.UseVisualStyleBackColor = true;
            this.checkBoxUseInCurrent.CheckStateChanged += new System.EventHandler(this.checkBoxUseInCurrent_CheckedChanged);
            // 
            // checkBoxDefault
            // 
            resources.ApplyResources(this.checkBoxDefault, "checkBoxDefault");
            this.checkBoxDefault.Name = "checkBoxDefault";
            this.checkBoxDefault.UseVisualStyleBackColor = true;
            this.checkBoxDefault.CheckedChanged += new System.EventHandler(this.checkBoxDefault_CheckedChanged);
            // 
            // checkBoxFavorite
            // 
            resources.ApplyResources(this.checkBoxFavorite, "checkBoxFavorite");
            this.checkBoxFavorite.Name = "checkBoxFavorite";
            this.checkBoxFavorite.UseVisualStyleBackColor = true;
            this.checkBoxFavorite.CheckedChanged += new System.EventHandler(this.checkBoxFavorite_CheckedChanged);
            // 
            // textBoxThickThresh
            // 
            resources.ApplyResources(this.textBoxThickThresh, "textBoxThickThresh");
            this.textBoxThickThresh.Name = "textBoxThickThresh";
            // 
            // textBoxHeight
            // 
            resources.ApplyResources(this.textBoxHeight, "textBoxHeight");
            this.textBoxHeight.Name = "textBoxHeight";
            // 
            // textBoxWidth
            // 
            resources.ApplyResources(this.textBoxWidth, "textBoxWidth");
            this.textBoxWidth.Name = "textBoxWidth";
            // 
            // textBoxDepth
            // 
            resources.ApplyResources(this.textBoxDepth, "textBoxDepth");
            this.textBoxDepth.Name = "textBoxDepth";
            // 
            // textBoxUnits
            // 
            resources.ApplyResources(this.textBoxUnits, "textBoxUnits");
            this.textBoxUnits.Name = "textBoxUnits";
            // 
            // textBoxOrigin
            // 
            resources.ApplyResources(this.textBoxOrigin, "textBoxOrigin");
            this.textBoxOrigin.Name = "textBoxOrigin";
            // 
            // textBoxTech
            // 
            resources.ApplyResources(this.textBoxTech, "textBoxTech");
            this.textBoxTech.Name = "textBoxTech";
            // 
            // textBoxModel
            // 
            resources.ApplyResources(this.textBoxModel, "textBoxModel");
            this.textBoxModel.Name = "textBoxModel";
            // 
            // textBoxMFG
            // 
            resources.ApplyResources(this.textBoxMFG, "textBoxMFG");
            this.textBoxMFG.Name = "textBoxMFG";
            // 
            // labelWidth
            // 
            resources.ApplyResources(this.labelWidth, "labelWidth");
            this.labelWidth.Name = "labelWidth";
            // 
            // labelHeight
            // 
            resources.ApplyResources(this.labelHeight, "labelHeight");
            this.labelHeight.Name = "labelHeight";
            // 
            // labelUnits
            // 
            resources.ApplyResources(this.labelUnits, "labelUnits");
            this.labelUnits.Name = "labelUnits";
            // 
            // labelOrigin
            // 
            resources.ApplyResources(this.labelOrigin, "labelOrigin");
            this.labelOrigin.Name = "labelOrigin";
            // 
            // labelThickThresh
            // 
            resources.ApplyResources(this.labelThickThresh, "labelThickThresh");
            this.labelThickThresh.Name = "labelThickThresh";
            // 
            // labelDepth
            // 
            resources.ApplyResources(this.labelDepth, "labelDepth");
            this.labelDepth.Name = "labelDepth";
            // 
            // labelTechType
            // 
            resources.ApplyResources(this.labelTechType, "labelTechType");
            this.labelTechType.Name = "labelTechType";
            // 
            // labelModel
            // 
            resources.ApplyResources(this.labelModel, "labelModel");
            this.labelModel.Name = "labelModel";
            // 
            // labelMFG
            // 
            resources.ApplyResources(this.labelMFG, "labelMFG");
            this.labelMFG.Name = "labelMFG";
            // 
            // m_btnHelp
            // 
            this.m_btnHelp.Image = Properties.Resources.Help;
            resources.ApplyResources(this.m_btnHelp, "m_btnHelp");
            this.m_btnHelp.Name = "m_btnHelp";
            this.m_btnHelp.UseVisualStyleBackColor = true;
            this.m_btnHelp.Click += new System.EventHandler(this.m_btnHelp_Click);
            // 
            // PrintersDlg
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.Controls.Add(this.m_btnHelp);
            this.Controls.Add(this.panelProperties);
            this.Controls.Add(this.PrinterList);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrintersDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.PrintersDlg_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.m_F1Help);
            this.panelProperties.ResumeLayout(false);
            this.panelProperties.PerformLayout();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// One command per printer definition; its button switches the active printer and is shown on a
    /// drop-down shared by all instances.
    /// </summary>
    public class SelectPrinterCmd : Command
    {
        /// <summary>
        /// Shared drop-down that the dialog and every command update; code checks it for null
        /// before use.
        /// </summary>
        public static CommandControl m_mainButtonControl = null;
        /// <summary>
        /// Gives each instance a distinct internal name, AMF3DPrinter0, AMF3DPrinter1 and so on;
        /// the counter is never reset.
        /// </summary>
        private static int m_commandCount = 0;

        private static stdole.IPictureDisp smallSelectPicture;
        private static stdole.IPictureDisp largeSelectPicture;
        internal static bool bInitializedIcons = false;

        /// <summary>
        /// Static, so every instance sees the same theme state when the option-change handlers run.
        /// </summary>
        public static bool IsDarkTheme { get; private set; }
        public static bool WasDarkTheme { get; private set; }

        public PrinterDefinition DefinitionData { get; set; }

        /// <summary>
        /// Registers itself in SelectPrinterCmds under the printer's internal name and subscribes
        /// its own option-change handler, so each instance later refreshes its own icons.
        /// </summary>
        public SelectPrinterCmd(AdditiveMFGAddInServer additiveMFGAddInServer, PrinterDefinition printerDef) : base(additiveMFGAddInServer)
        {
            DefinitionData = printerDef;
            additiveMFGAddInServer.SelectPrinterCmds.Add(DefinitionData.InternalName, this);
            additiveMFGAddInServer.InventorApplication.ApplicationEvents.OnApplicationOptionChange += OnApplicationOptionChange;

            m_displayName = printerDef.ModelName;
            m_internalName = "AMF3DPrinter" + m_commandCount++;
            m_descriptionText = Properties.Resources.SelectThisPrinter;
            m_toolTipText = Properties.Resources.SelectThisPrinter;
        }


        /// <summary>
        /// Refuses with a message outside the PMx3DPrintEnvironment environment; otherwise shows
        /// this button on the drop-down and makes its printer active.
        /// </summary>
        protected override void ButtonDefinition_OnExecute(Inventor.NameValueMap context)
        {
            if (m_application.UserInterfaceManager.ActiveEnvironment.InternalName != "PMx3DPrintEnvironment")
            {
                MessageBox.Show(Properties.Resources.MustBeIn3DPrint);
                return;
            }

            var mainControl = this.ButtonDefinition as ControlDefinition;
            if (mainControl != null && m_mainButtonControl != null)
            {
                m_mainButtonControl.DisplayedControl = mainControl;
            }
            this.AdditiveMFGAddInServer.ActivePrinterDefinition = this.DefinitionData;
            this.AdditiveMFGAddInServer.ChangePrinter();
        }

        // Subclasses need to implement this member.
        public override void ExecuteCommand()
        { }

        /// <summary>
        /// Shows a fixed help file and marks the event handled so the application's own help does
        /// not run.
        /// </summary>
        public override void OnHelp(EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            m_application.HelpManager.DisplayHelpTopic("ADMAPI_20_0.chm", "");

            // Set the return value to kEventHandled
            // to have your code called instead of Inventor's Help.
            handlingCode = HandlingCodeEnum.kEventHandled;
        }
        /// <summary>
        /// The before event records the old theme; the after event recomputes it from whether the
        /// active theme name contains "Dark" and rebuilds icons only when that differs. Because the
        /// shared flags change only in the before event, each instance's after handler sees the
        /// same difference and updates its own button.
        /// </summary>
        private void OnApplicationOptionChange(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventCanceled;
            if (BeforeOrAfter == EventTimingEnum.kBefore)
            {
                WasDarkTheme = IsDarkTheme;
            }
            else if (BeforeOrAfter == EventTimingEnum.kAfter)
            {
                IsDarkTheme = AdditiveMFGAddInServer.InventorApplication.ThemeManager.ActiveTheme.Name.Contains("Dark");
                if (WasDarkTheme == IsDarkTheme)
                {
                    return;
                }

                // A blank 16 by 16 bitmap is the fallback for both sizes when an icon resource has
                // an empty size.
                System.Drawing.Image smallPict = new System.Drawing.Bitmap(16, 16);
                System.Drawing.Image largePict = smallPict;

                System.Drawing.Icon stdIcon = IsDarkTheme ? Properties.Resources.INV_3DPrint_Printers_16x16_amber_cobalt_dark : Properties.Resources.INV_3DPrint_Printers_16x16_amber_cobalt_light;
                if (!stdIcon.Size.IsEmpty)
                {
                    smallPict = stdIcon.ToBitmap();
                }
                System.Drawing.Icon largeIcon = IsDarkTheme ? Properties.Resources.INV_3DPrint_Printers_32x32_amber_cobalt_dark : Properties.Resources.INV_3DPrint_Printers_32x32_amber_cobalt_light;
                if (!largeIcon.Size.IsEmpty)
                {
                    largePict = largeIcon.ToBitmap();
                }

                // Icons are converted to the picture type the button API takes and kept in the
                // shared fields before this command's button is updated.
                smallSelectPicture = AdditiveMFGAddInServer.ImageToPictureConverter.Convert(smallPict);
                largeSelectPicture = AdditiveMFGAddInServer.ImageToPictureConverter.Convert(largePict);

                UpdateButton(smallSelectPicture, largeSelectPicture);
            }
        }
    }
}
