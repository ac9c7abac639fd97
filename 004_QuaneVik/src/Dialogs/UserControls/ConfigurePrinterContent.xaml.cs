/*
 * Code-behind for a printer-selection dialog that works on the command and RemotePrintDetails
 * passed into its constructor. On first load it fills the drop-down from the available printers
 * and preselects the current one. A Configure click with a non-empty choice writes that choice
 * back, runs the command with the printer name and raises CloseDialog. Each handler passes
 * exceptions to the crash handler instead of letting them escape.
 */
using System;
using CSharpUtils.CrashHandlerUtil;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for ConfigurePrinterContent.xaml
    /// </summary>
    public partial class ConfigurePrinterContent
    {
        public CommandBase ConfigurePrinterCommmand { get; set; }
        public RemotePrintDetails RemotePrintDetails { get; set; }

        public event Action CloseDialog;

        public ConfigurePrinterContent(CommandBase ConfigurePrinterCommmand, RemotePrintDetails RemotePrintDetails)
        {
            try
            {
                InitializeComponent();
                this.ConfigurePrinterCommmand = ConfigurePrinterCommmand;
                this.RemotePrintDetails = RemotePrintDetails;

                Loaded += ConfigurePrinterContent_Loaded;
                Unloaded += ConfigurePrinterContent_Unloaded;
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }

        private void ConfigurePrinterContent_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded again if the control re-enters the visual tree, so
                // detaching here populates the drop-down only once.
                Loaded -= ConfigurePrinterContent_Loaded;

                PrinterListDropDown.PopulateDropDown(RemotePrintDetails.AvailablePrintersList, RemotePrintDetails.SelectedPrinter);
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }

        private void ConfigurePrinterContent_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Unloaded -= ConfigurePrinterContent_Unloaded;

                Configure.Click -= Configure_Click;
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }

        private void Configure_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null or empty selection leaves the handler attached and the dialog open, so
                // the user can pick a printer and click again.
                if (string.IsNullOrEmpty(PrinterListDropDown.SelectedItem))
                    return;

                // Detaching before the command runs keeps a second click from executing it twice
                // before the dialog closes.
                Configure.Click -= Configure_Click;

                // The choice is stored first, so the command argument and
                // RemotePrintDetails.SelectedPrinter hold the same name.
                RemotePrintDetails.SelectedPrinter = PrinterListDropDown.SelectedItem;

                ConfigurePrinterCommmand?.Execute(RemotePrintDetails.SelectedPrinter);

                CloseDialog?.Invoke();
            }
            catch (Exception exc)
            {
                CrashHandlerUtil.Instance?.HandleCrash(exc, true);
            }
        }
    }
}
