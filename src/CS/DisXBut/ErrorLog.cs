using System.Windows.Forms;

namespace DisXBut
{
    public static class ErrorLog
    {
        // message about wrong params
        public static string Message { get; set; }
        // show error message in the method call
        public static void ShowErrorMessage(string message)
        {
            // Shows a modal box and returns only after the user closes it.
            MessageBox.Show("Chyba:\n" + message, "Chyba při spouštění Účta",
            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
