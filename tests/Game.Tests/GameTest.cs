using System;
using System.IO;

// What every test class shares: a fresh data folder for its run, and the run's end: the server stopped, the folder removed
// and the billing stand-in as a new process finds it (unpaid, nothing asked or confirmed).
public abstract class GameTest : IDisposable
{
    protected readonly string m_folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        GameStart.End();
        ValladorPlatformBinding.PaymentSupportedForTest = false;
        ValladorPlatformBinding.RequestedPurchases.Clear();
        ValladorPlatformBinding.ConfirmedPurchases.Clear();
        if (Directory.Exists(m_folder))
        {
            Directory.Delete(m_folder, true);
        }
    }
}
