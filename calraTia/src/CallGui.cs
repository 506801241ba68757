/*
 * Holds one flag, regGUI, which is true unless the second constructor sets it otherwise.
 */
namespace calraTia
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable")]
    internal class CallGui
    {
        private bool regGUI  = true;

        public CallGui()
        {}

        public CallGui(bool regGui)
        {
            this.regGUI = regGui;
        }
    }
}
