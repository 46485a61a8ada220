/*
 * Loads the 3D printer list from an XML file in the user's application data folder, first seeding
 * that file from a default copy, and writes the list back in the same attribute layout. The parsed
 * printers live in PrinterDefinitions, keyed by internal name, and ChangePrinter stamps the
 * internal name of ActivePrinterDefinition onto the active part. InitializeUI runs once per
 * instance: it calls InitializePrinters and then builds a split button in the Part ribbon, whose
 * control is kept in the static SelectPrinterCmd.m_mainButtonControl. The event handlers re-add
 * that button after a ribbon reset, show a part's printer when the 3D print environment activates,
 * and swap the other-printers icons when the theme turns dark or light.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Inventor;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Globalization;

namespace AdditiveMFG
{
    /// <summary>
    /// This is the primary AddIn Server class that implements the ApplicationAddInServer interface
    /// that all Inventor AddIns are required to implement. The communication between Inventor and
    /// the AddIn is via the methods on this interface.
    /// </summary>
    [GuidAttribute("4e2d52fb-8288-4427-b912-20ef97f073c9")]
    public partial class AdditiveMFGAddInServer : ApplicationAddInServer
    {
        // Fields
        private ApplicationAddIn m_MFGAppAddIn;
        /// <summary>
        /// Only the user copy's name comes from this field; both default paths in
        /// GetPrintersFilePath spell the file name out themselves.
        /// </summary>
        private static string PrinterDefinitionsFileName = "3DPrinterDescriptions.xml";
        /// <summary>
        /// Null means not yet computed; IsInDevelopment fills it once, and because it is static the
        /// answer then holds for every instance for the life of the process.
        /// </summary>
        private static bool? _isInDevelopment;

        /// <summary>
        /// Filled by InitializePrinters; each SelectPrinterCmd adds itself under its printer's
        /// internal name.
        /// </summary>
        Dictionary<string, SelectPrinterCmd> m_selectPrinterCmds;
        /// <summary>
        /// The button definitions handed to AddSplitButtonMRU; AddButtonsToTheRibbon adds nothing
        /// while this is null or empty.
        /// </summary>
        ObjectCollection m_buttonDefinitionsPrinters;

        // Events
        UserInterfaceEvents m_userInterfaceEvents;
        UserInputEvents     m_userInputEvents;

        /// <summary>
        /// Set by InitializePrinters, so the printers are read only once.
        /// </summary>
        private bool m_bInitializedPrinters = false;
        /// <summary>
        /// Guards InitializeUI; it is set before the work starts, so a later call returns early
        /// even if the first one failed part way.
        /// </summary>
        private bool m_bInitializedUI = false;
        // Event handlers
        UserInterfaceEventsSink_OnEnvironmentChangeEventHandler UserInterfaceEventsSink_OnEnvironmentChangeEventDelegate;
        UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler UserInterfaceEventsSink_OnResetRibbonInterfaceEventDelegate;

        // Properties
        static public bool IsDarkTheme { get; private set; }
        /// <summary>
        /// WasDarkTheme keeps the IsDarkTheme value seen in the kBefore half of an option change,
        /// and the kAfter half compares it with the new value. Both are static, so all instances
        /// share them.
        /// </summary>
        static public bool WasDarkTheme { get; private set; }

        /// <summary>
        /// Gets the current instance of the Inventor application object.
        /// </summary>
        public Inventor.Application InventorApplication { get; set; }

        /// <summary>
        /// Gets the current instance of the CLSID as a string, with curly braces around it.
        /// </summary>
        public string AddInCLSIDString { get; set; }

        /// <summary>
        /// The printer selection commands, keyed by printer internal name.
        /// </summary>
        public Dictionary<string, SelectPrinterCmd> SelectPrinterCmds
        {
            get { return m_selectPrinterCmds; }
            set { m_selectPrinterCmds = value; }
        }
        /// <summary>
        /// Gets fresh icons from OnApplicationOptionChange when the theme changes; while it is null
        /// that update is skipped.
        /// </summary>
        internal OtherPrintersCmd CmdOtherPrinters { get; set; }

        /// <summary>
        /// Hash of the printers: key = printer.InternalName and 
        /// value = PrinterDefinition.
        /// </summary>
        public Dictionary<string, PrinterDefinition> PrinterDefinitions { get; set; }

        /// <summary>
        /// Gets or sets the active printer definition.
        /// </summary>
        /// <value>
        /// The active printer.
        /// </value>
        public PrinterDefinition ActivePrinterDefinition { get; set; }

        /// <summary>
        /// Empty means the path is not resolved yet; GetPrintersFilePath fills it once and
        /// afterwards returns it without checking the disk again.
        /// </summary>
        private string m_strPrinterFilePath = "";
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public AdditiveMFGAddInServer()
        {
            // Every method that reads InventorApplication needs it set first; the constructor only
            // clears it.
            InventorApplication = null;
            // Get the CLSID as a string, with curly braces around it.
            GuidAttribute aGuidAttr = (GuidAttribute)System.Attribute.GetCustomAttribute(typeof(AdditiveMFGAddInServer),
                                                                                  typeof(GuidAttribute));
            // GuidAttribute.Value has no braces, so "4e2d52fb-…" becomes "{4e2d52fb-…}".
            // SetUserUnloadable compares ClassIdString against this form, and Command.CreateButton
            // passes it as the client id of each button.
            AddInCLSIDString = "{" + aGuidAttr.Value + "}";
        }

        /// <summary>
        /// Flags whether or not the current instance is in development environment.
        /// </summary>
        public static bool IsInDevelopment()
        {
            // Computed on the first call only. The executable path is lower-cased and its first
            // six characters are compared with r:\lib, so "R:\Lib\app.exe" and "R:\Library\x.exe"
            // both count as development.
            if (_isInDevelopment == null)
            {
                _isInDevelopment = false;
                if (System.Windows.Forms.Application.ExecutablePath.ToLower().Substring(0,6).CompareTo( "r:\\lib") == 0)
                    _isInDevelopment = true;
            }
            return _isInDevelopment.Value;
        }

        /// <summary>
        /// Gets the current Inventor version number as a string.
        /// </summary>
        public string GetInventorVersion()
        {
            // Only the text before the first dot is kept. For example, "7.5" has its dot at index
            // 1, so Remove(1, 2) leaves "7". A string without a dot is returned unchanged.
            string strInvVersion = InventorApplication.SoftwareVersion.DisplayVersion;
            int index = strInvVersion.IndexOf(".");
            if (index >= 0)
                strInvVersion = strInvVersion.Remove(index, strInvVersion.Length - index);

            return strInvVersion;
        }

        /// <summary>
        /// Returns the path to the user printers file.
        /// </summary>
        private string GetPrintersFilePath()
        {
            // The whole lookup, including any copy, happens only while the cache is still empty.
            if (m_strPrinterFilePath.Length <= 0)
            {
                string strDefaultConfigFilePath = "";

                if (IsInDevelopment())
                {
                    // check hardcoded path (SQE/development)   
                    strDefaultConfigFilePath = "R:\\Server\\CoreApps\\UcSrv\\Main\\3DPrint\\3DPrinterDescriptions.xml";
                }
                else
                {
                    // check in the addin (isolated/production) such as:
                    //...\AdditiveMFG\Application\AdditiveMFG.dll =>
                    //...\AdditiveMFG\Application\Configuration\3DPrinterDescriptions.xml
                    strDefaultConfigFilePath = Assembly.GetExecutingAssembly().Location;
                    // In production the default file is found next to the assembly folder. For
                    // C:\X\Application\AdditiveMFG.dll the directory is C:\X\Application, and
                    // adding \..\Configuration\… resolves to
                    // C:\X\Configuration\3DPrinterDescriptions.xml.
                    FileInfo fi = new FileInfo(strDefaultConfigFilePath);
                    strDefaultConfigFilePath = fi.DirectoryName;
                    strDefaultConfigFilePath += "\\..\\Configuration\\3DPrinterDescriptions.xml";
                }

                // get user settings: %appdata%\product_name\vx\3DPrinterDescriptions.xml
                string inventorVersion = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                       @"Autodesk\{0} {1}",
                                                       InventorApplication.SoftwareVersion.ProductName,
                                                       this.GetInventorVersion());
                // The user copy sits under the roaming application data folder at
                // Autodesk\<ProductName> <version>\3DPrinterDescriptions.xml. For product name P
                // and version "7" that is %AppData%\Autodesk\P 7\3DPrinterDescriptions.xml.
                string strAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string strUserFilePath
                    = System.IO.Path.Combine(System.IO.Path.Combine(strAppDataPath,
                                                inventorVersion),
                                   PrinterDefinitionsFileName);

                // The default is copied only when no user copy exists, so user edits survive later
                // loads. File.Copy throws when the default file or the target folder is missing.
                // Nothing here catches that, and ReadPrinters and WritePrinters call this method
                // before their try blocks, so the exception reaches their callers.
                if (!System.IO.File.Exists(strUserFilePath))
                {
                    System.IO.File.Copy(strDefaultConfigFilePath, strUserFilePath);
                    // Clears attributes carried over from the default file, such as read-only, so
                    // that WritePrinters can later delete and rewrite the user copy.
                    System.IO.File.SetAttributes(strUserFilePath, FileAttributes.Normal);
                }

                // The path is cached only after the copy step succeeds, so a failed call is
                // retried in full on the next call.
                m_strPrinterFilePath = strUserFilePath;
            }

            return m_strPrinterFilePath;
        }
        

        /// <summary>
        /// Reads printers from the user printers file.
        /// </summary>
        private void ReadPrinters()
        {
            // The map is replaced before anything is read. A missing root or a failed load
            // therefore leaves an empty map rather than the printers from an earlier read.
            this.PrinterDefinitions = new Dictionary<string, PrinterDefinition>();
            
            string strFilePath = GetPrintersFilePath();
            if (strFilePath.Length <= 0)
            {
                return;
            }

            try
            {

                XmlDocument xmlDocument = new XmlDocument();
                // Load throws on a missing or malformed file; the outer catch shows the text and
                // the map stays empty.
                xmlDocument.Load(strFilePath);

                // The path is evaluated from the document node, so this matches only a root
                // element named Printers3D. Any other root returns with no printers.
                XmlNode node = xmlDocument.SelectSingleNode("Printers3D");
                if (node == null)
                {
                    return;
                }

                // Only direct children named Printer are read; any other child elements are
                // ignored.
                foreach (XmlElement xmlPrinterE in node.SelectNodes("Printer"))
                {
                    // Each entry has its own try, so one bad entry is reported and skipped while
                    // the loop goes on.
                    try
                    {
                        // create a new inventor printer instance
                        PrinterDefinition printer = new PrinterDefinition();

                        printer.InternalName = xmlPrinterE.GetAttribute("internalName");

                        printer.ModelName = xmlPrinterE.GetAttribute("modelName");

                        printer.ManufacturerName = xmlPrinterE.GetAttribute("manufacturer");

                        // Attributes that are absent keep the constructor defaults: null strings,
                        // 0 for the sizes and 1.0 for ThicknessThreshold.
                        if (xmlPrinterE.HasAttribute("technology")) 
                            printer.PrinterTechnology = xmlPrinterE.GetAttribute("technology");

                        if (xmlPrinterE.HasAttribute("origin")) 
                            printer.PrinterOrigin = xmlPrinterE.GetAttribute("origin");

                        if (xmlPrinterE.HasAttribute("units")) 
                            printer.Units = xmlPrinterE.GetAttribute("units");

                        if (xmlPrinterE.HasAttribute("depth")) 
                        {
                            // The invariant culture makes "150.5" parse the same under a locale
                            // that uses a decimal comma. Text that cannot be parsed throws
                            // FormatException, which the inner catch turns into a skipped entry.
                            printer.Depth = double.Parse(xmlPrinterE.GetAttribute("depth"), CultureInfo.InvariantCulture);
                        }

                        if (xmlPrinterE.HasAttribute("width")) 
                        {
                            printer.Width = double.Parse(xmlPrinterE.GetAttribute("width"), CultureInfo.InvariantCulture);
                        }

                        if (xmlPrinterE.HasAttribute("height")) 
                        {
                            printer.Height = double.Parse(xmlPrinterE.GetAttribute("height"), CultureInfo.InvariantCulture);
                        }

                        if (xmlPrinterE.HasAttribute("thicknessThreshold"))
                        {
                            printer.ThicknessThreshold = double.Parse(xmlPrinterE.GetAttribute("thicknessThreshold"), CultureInfo.InvariantCulture);
                        }

                        // The "1" is compared case-insensitively, but only "1" passes; "true" does
                        // not. If several entries carry the flag, each keeps DefaultPrinter set,
                        // and the last one read names the application default. The name is set
                        // before Add, so an entry dropped for a duplicate key still changes it.
                        if (xmlPrinterE.HasAttribute("defaultprinter") &&
                            (string.Compare(xmlPrinterE.GetAttribute("defaultprinter"), "1", true) == 0))
                        {
                            printer.DefaultPrinter = true; 
                            InventorApplication._DefaultPrinter3DName = printer.InternalName;
                        }

                        // Same rule as defaultprinter: only the value "1" marks a favorite.
                        if (xmlPrinterE.HasAttribute("favorite") &&
                            (string.Compare(xmlPrinterE.GetAttribute("favorite"), "1", true) == 0))
                            printer.Favorite = true;

                        // Add throws when two entries share an internal name. Like an unreadable
                        // number, the inner catch then skips only this entry, so the rest are kept.
                        PrinterDefinitions.Add(printer.InternalName, printer);
                    }
                    catch (Exception ex)
                    {
                        // Shows the full exception text, including the stack, and then continues
                        // with the next Printer element.
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the printers to the user printers file.
        /// </summary>
        public void WritePrinters()
        {
            // Writes to the same user copy that ReadPrinters loads, creating it from the default
            // first if needed.
            string strFilePath = GetPrintersFilePath();
            if (strFilePath.Length <= 0)
            {
                return;
            }

            try
            {
                // create a new xml document
                XmlDocument newDoc = new XmlDocument();
                XmlElement newPrintersE = newDoc.CreateElement("Printers3D");
                if (newPrintersE == null)
                {
                    return;
                }

                // add printers list
                try
                {
                    // Every entry in PrinterDefinitions becomes one Printer element, and each
                    // element always gets all twelve attributes.
                    foreach (string strKey in PrinterDefinitions.Keys)
                    {
                        // add a    new printer node to the printers list
                        PrinterDefinition printer = PrinterDefinitions[strKey];

                        XmlElement printerE = newDoc.CreateElement("Printer");

                        XmlAttribute attr_internalName = newDoc.CreateAttribute("internalName");
                        attr_internalName.Value = printer.InternalName;
                        printerE.Attributes.Append(attr_internalName);

                        XmlAttribute attr_modelName = newDoc.CreateAttribute("modelName");
                        attr_modelName.Value = printer.ModelName;
                        printerE.Attributes.Append(attr_modelName);

                        XmlAttribute attr_manufacturer = newDoc.CreateAttribute("manufacturer");
                        attr_manufacturer.Value = printer.ManufacturerName;
                        printerE.Attributes.Append(attr_manufacturer);

                        XmlAttribute attr_technology = newDoc.CreateAttribute("technology");
                        attr_technology.Value = printer.PrinterTechnology;
                        printerE.Attributes.Append(attr_technology);

                        XmlAttribute attr_origin = newDoc.CreateAttribute("origin");
                        attr_origin.Value = printer.PrinterOrigin;
                        printerE.Attributes.Append(attr_origin);

                        XmlAttribute attr_units = newDoc.CreateAttribute("units");
                        attr_units.Value = printer.Units;
                        printerE.Attributes.Append(attr_units);

                        XmlAttribute attr_depth = newDoc.CreateAttribute("depth");
                        // The numbers are written with the invariant culture to match the parse in
                        // ReadPrinters, so the file reads back the same under any locale.
                        attr_depth.Value = printer.Depth.ToString(CultureInfo.InvariantCulture);
                        printerE.Attributes.Append(attr_depth);

                        XmlAttribute attr_width = newDoc.CreateAttribute("width");
                        attr_width.Value = printer.Width.ToString(CultureInfo.InvariantCulture);
                        printerE.Attributes.Append(attr_width);

                        XmlAttribute attr_height = newDoc.CreateAttribute("height");
                        attr_height.Value = printer.Height.ToString(CultureInfo.InvariantCulture);
                        printerE.Attributes.Append(attr_height);

                        XmlAttribute attr_thicknessThreshold = newDoc.CreateAttribute("thicknessThreshold");
                        attr_thicknessThreshold.Value = printer.ThicknessThreshold.ToString(CultureInfo.InvariantCulture);
                        printerE.Attributes.Append(attr_thicknessThreshold);

                        XmlAttribute attr_defaultprinter = newDoc.CreateAttribute("defaultprinter");
                        // Writes "1" or "0", the forms ReadPrinters accepts, so the flags survive
                        // a write and re-read.
                        attr_defaultprinter.Value = printer.DefaultPrinter == true ? "1" : "0";
                        printerE.Attributes.Append(attr_defaultprinter);

                        XmlAttribute attr_favorite = newDoc.CreateAttribute("favorite");
                        attr_favorite.Value = printer.Favorite == true ? "1" : "0";
                        printerE.Attributes.Append(attr_favorite);

                        // The root is attached to the document only after the loop finishes. If
                        // any printer throws, the inner catch reports it and the document goes on
                        // to the save with no root.
                        newPrintersE.AppendChild(printerE);
                    }

                    // append printers list to xml document
                    newDoc.AppendChild(newPrintersE);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }

                // save the xml document
                if (System.IO.File.Exists(strFilePath))
                    System.IO.File.Delete(strFilePath);

                // Save replaces the old file with the rebuilt document. Anything in the old file
                // that this method does not write, such as extra attributes or elements, is lost.
                newDoc.Save(strFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        
        /// <summary>
        /// Converts System.Drawing.Image to stdole.IPictureDisp
        /// </summary>
        public sealed class ImageToPictureConverter : AxHost
        {
            /// <summary>
            /// Deriving from AxHost gives access to its protected static
            /// GetIPictureDispFromPicture. The private constructor means the class is used only
            /// through the static Convert.
            /// </summary>
            private ImageToPictureConverter() : base(null)
            {

            }

            /// <summary>
            /// Converts System.Drawing.Image to stdole.IPictureDisp
            /// </summary>
            public static stdole.IPictureDisp Convert(Image image)
            {
                // Turns a managed Image into the OLE picture that Inventor icon properties take,
                // such as those set by Command.UpdateButton.
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }
        }

        internal void AddButtonsToTheRibbon()
        {
            // Without at least one printer button definition, no split button is built and
            // m_mainButtonControl keeps its previous value.
            if (m_buttonDefinitionsPrinters != null && 
                m_buttonDefinitionsPrinters.Count > 0)
            {
                // The indexers walk the Part ribbon to tab id_TabPrint3D and panel
                // id_PanelC_3DPrintPosition; a missing name throws. The split button shows its
                // most recently used entry and is inserted before the control
                // App3DPrintOptionsCmd. Its control is stored statically for the
                // environment-change handler.
                SelectPrinterCmd.m_mainButtonControl
                    = InventorApplication.UserInterfaceManager
                                         .Ribbons["Part"]
                                         .RibbonTabs["id_TabPrint3D"]
                                         .RibbonPanels["id_PanelC_3DPrintPosition"]
                                         .CommandControls.AddSplitButtonMRU(m_buttonDefinitionsPrinters,
                                                                            true,
                                                                            true,
                                                                            "App3DPrintOptionsCmd",
                                                                            true);
            }
        }

        /// <summary>
        /// Runs its work once per instance, the first time the 3D print environment is entered with
        /// a part active.
        /// </summary>
        internal void InitializeUI()
        {
            if (m_bInitializedUI)
            {
                return;
            }
            m_bInitializedUI = true;

            // The printers are set up before the ribbon is touched, because AddButtonsToTheRibbon
            // adds nothing until m_buttonDefinitionsPrinters holds definitions.
            InitializePrinters();

            AddButtonsToTheRibbon();
        }
        #region ApplicationAddInServer Members
        public void ExecuteCommand(int commandID)
        {
        }

        public object Automation
        {
            // This property is provided to allow the AddIn to expose an API of its own
            // to other programs. Typically this only gets used by 3rd party Inventor
            // plug-in modules. In this case we have nothing to expose.
            get { return null; }
        }

        /// <summary>
        /// Inventor calls this before and after an option change. The kBefore call snapshots the
        /// theme, and the kAfter call rebuilds icons only if the dark/light state flipped.
        /// </summary>
        private void OnApplicationOptionChange(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;

            if (BeforeOrAfter == EventTimingEnum.kBefore)
            {
                WasDarkTheme = IsDarkTheme;
                return;
            }

            if (BeforeOrAfter == EventTimingEnum.kAfter)
            {
                // Any active theme whose name contains "Dark", compared case-sensitively, counts
                // as dark.
                IsDarkTheme = InventorApplication.ThemeManager.ActiveTheme.Name.Contains("Dark");
                // early out if there is no change
                if (WasDarkTheme == IsDarkTheme)
                {
                    return;
                }


                // A blank 16x16 bitmap is the fallback. The large icon starts as this same object,
                // so a resource with an empty size leaves a blank icon in that slot.
                Image standardIcon = new Bitmap(16, 16);

                Image largeIcon = standardIcon;

                Icon standardOtherPrintersIcon = IsDarkTheme ? Properties.Resources.INV_3DPrint_OtherPrinters_16x16_amber_cobalt_dark :
                                                               Properties.Resources.INV_3DPrint_OtherPrinters_16x16_amber_cobalt_light;
                if (!standardOtherPrintersIcon.Size.IsEmpty)
                {
                    standardIcon = standardOtherPrintersIcon.ToBitmap();
                }
                Icon largeOtherPrintersIcon = IsDarkTheme ? Properties.Resources.INV_3DPrint_OtherPrinters_32x32_amber_cobalt_dark :
                                                            Properties.Resources.INV_3DPrint_OtherPrinters_32x32_amber_cobalt_light;
                if (!largeOtherPrintersIcon.Size.IsEmpty)
                {
                    largeIcon = largeOtherPrintersIcon.ToBitmap();
                }

                // Both icons are converted before the null check, so the conversion runs even when
                // there is no other-printers command.
                stdole.IPictureDisp standardIconPic = ImageToPictureConverter.Convert(standardIcon);
                stdole.IPictureDisp largeIconPic = ImageToPictureConverter.Convert(largeIcon);

                if (CmdOtherPrinters != null)
                {
                    CmdOtherPrinters.UpdateButton(standardIconPic, largeIconPic);
                }
            }
        }

        /// <summary>
        /// Writes the internal name of ActivePrinterDefinition onto the active document, but only
        /// when that document is a part; other document types and no document do nothing.
        /// </summary>
        public void ChangePrinter()
        {
            Document doc = InventorApplication.ActiveDocument;
            if(doc != null && doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                PartDocument part = (PartDocument)doc;
                if (part != null)
                {
                    part._Printer3DName = this.ActivePrinterDefinition.InternalName;
                }
            }
        }
        #endregion
        /// <summary>
        /// Finds this add-in's own ApplicationAddIn by a case-insensitive CLSID match and caches
        /// it. Once it is found, later calls skip the search; if it is not found, nothing changes
        /// and the next call searches again.
        /// </summary>
        private void SetUserUnloadable(bool bUnloadable)
        {
            if (m_MFGAppAddIn == null)
            {
                foreach (ApplicationAddIn addIn in InventorApplication.ApplicationAddIns)
                {
                    // Identify our add-in. We assume the same CLSID is used for 32-bit and 64-bit versions.
                    if (string.Equals(addIn.ClassIdString, AddInCLSIDString, StringComparison.OrdinalIgnoreCase))
                    {
                        m_MFGAppAddIn = addIn;
                        break;
                    }
                }
            }

            if (m_MFGAppAddIn != null)
            {
                m_MFGAppAddIn.UserUnloadable = bUnloadable;
            }
        }
        /// <summary>
        /// Acts only on the kBefore activation of the environment whose internal name is
        /// PMx3DPrintEnvironment, while a part is active. Every other event passes straight
        /// through.
        /// </summary>
        private void UserInterfaceEvents_OnEnvironmentChange(Inventor.Environment environment, EnvironmentStateEnum environmentState, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            try
            {
                if (environment.InternalName == "PMx3DPrintEnvironment" &&
                    environmentState == EnvironmentStateEnum.kActivateEnvironmentState &&
                    beforeOrAfter == EventTimingEnum.kBefore)
                {

                    Document doc = InventorApplication.ActiveDocument;
                    if (doc != null && doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                    {
                        PartDocument part = (PartDocument)doc;
                        if (part != null)
                        {
                            // The UI is built lazily here, so the printer buttons exist before the
                            // part's printer is looked up.
                            this.InitializeUI();

                            // An empty printer name on the part leaves the split button and
                            // ActivePrinterDefinition unchanged.
                            string strInternalName = part._Printer3DName;
                            if (strInternalName.Length > 0)
                            {
                                // check if this printer is in the list
                                if (!m_selectPrinterCmds.ContainsKey(strInternalName))
                                    strInternalName = InventorApplication._DefaultPrinter3DName;
                                
                                // A default that is not in the list either leaves cmd null.
                                m_selectPrinterCmds.TryGetValue(strInternalName, out SelectPrinterCmd cmd);
                                // With no split button built, for example when no printer
                                // definitions existed, there is nothing to display.
                                if (cmd != null &&
                                    SelectPrinterCmd.m_mainButtonControl != null)
                                {
                                    ButtonDefinition buttonDef = cmd.ButtonDefinition;
                                    if (buttonDef == null)
                                    {
                                        // A command without a button gets one now.
                                        // CreateButton(null) adds it to no collection, so it is
                                        // attached by hand as a child of the split button, before
                                        // the control named by CmdNameOtherPrinters.
                                        cmd.CreateButton(null);
                                        SelectPrinterCmd.m_mainButtonControl.ChildControls.AddButton(cmd.ButtonDefinition,
                                                                                                     true,
                                                                                                     true,
                                                                                                     Command.CmdNameOtherPrinters,
                                                                                                     true);
                                        buttonDef = cmd.ButtonDefinition;
                                    }
                                    if (buttonDef != null)
                                    {
                                        // Sets the split button's face to this printer and makes
                                        // it the active printer that ChangePrinter writes to the
                                        // part.
                                        SelectPrinterCmd.m_mainButtonControl.DisplayedControl = buttonDef;
                                        this.ActivePrinterDefinition = cmd.DefinitionData;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as text; handlingCode is still set after the catch.
                MessageBox.Show(ex.ToString());
            }

            // Always reports the event as not handled, so Inventor goes on with its own
            // activation.
            handlingCode = HandlingCodeEnum.kEventNotHandled;
        }
        /// <summary>
        /// Rebuilds the split button after Inventor resets the ribbon, using the same stored
        /// definitions, so no printers are read again.
        /// </summary>
        private void UserInterfaceEvents_OnResetRibbonInterface(NameValueMap context)
        {
            try
            {
                // after the UI is reset we need to add the ribbon controls again.
                AddButtonsToTheRibbon();
            }
            catch (Exception ex)
            {
                // Failures are shown as text rather than passed back to Inventor.
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
