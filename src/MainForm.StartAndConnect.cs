/*
 * Runs startup initialization, then connects once it completes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private async Task StartAndConnectAsync()
    {
        await startupService.InitializeAsync();
        // An initialization exception propagates and skips connecting.
        await ConnectAsync(true);
    }
}
