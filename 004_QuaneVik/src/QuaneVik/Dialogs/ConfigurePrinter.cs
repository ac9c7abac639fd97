using System.Windows;
using QuaneVik.Dialogs.UserControls;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs
{
    /// <summary>Lets the technician choose the local printer for remote printing; closes once configured.</summary>
    public class ConfigurePrinter : DialogWindow
    {
        public ConfigurePrinter(CommandBase ConfigurePrinterCommmand, RemotePrintDetails RemotePrintDetails)
        {
            ConfigurePrinterContent ConfigurePrinterContent = new ConfigurePrinterContent(ConfigurePrinterCommmand, RemotePrintDetails);
            ConfigurePrinterContent.CloseDialog += Close;
            SetDialogContent(Application.Current.Resources["RemotePrintHeader"]?.ToString(), ConfigurePrinterContent);
        }
    }
}
