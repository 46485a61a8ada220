using System;

namespace AdditiveMFG
{
    /// <summary>
    /// Internal definition of a 3d printer
    /// </summary>
    public class PrinterDefinition
    {
        /// <summary>
        /// The threshold starts at 1.0, so an entry without a thicknessThreshold attribute is read
        /// with this value and saved with it.
        /// </summary>
        public PrinterDefinition()
        {
            Favorite = false;
            FavoritePrinterChange = false;
            DefaultPrinter = false;
            DefaultPrinterChange = false;
            ThicknessThreshold = 1.0;
        }

        // Properties

        /// <summary>
        /// Flags whether or not the printer is the default printer.
        /// </summary>
        public bool DefaultPrinter { get; set; }

        /// <summary>
        /// Flags whether or not the printer has been changed to be the default printer.
        /// </summary>
        public bool DefaultPrinterChange { get; set; }

        /// <summary>
        /// Flags whether or not the printer is a favorite printer.
        /// </summary>
        public bool Favorite { get; set; }

        /// <summary>
        /// Flags whether or not the printer has been changed to be a favorite printer.
        /// </summary>
        public bool FavoritePrinterChange { get; set; }

        /// <summary>
        /// String encoding for the printer for use with 3DPrintEnvironment setter/getter functions.  Format: Make Model
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// The model name of the printer.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The name of the manufacturer of the printer.
        /// </summary>
        public string ManufacturerName { get; set; }

        /// <summary>
        /// The name of the printer technology.
        /// </summary>
        public string PrinterTechnology { get; set; }

        /// <summary>
        /// The printer origin.
        /// </summary>
        public string PrinterOrigin { get; set; }

        /// <summary>
        /// The printer units.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// The printer depth.
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// The printer width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The printer height.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The printer thickness threshold.
        /// </summary>
        public double ThicknessThreshold { get; set; }
    }
}
