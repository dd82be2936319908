using System.Windows.Forms;

namespace Hidlib
{
    internal delegate void WinProcHandler(ref Message m);

    /// <summary>
    /// Hidden window that receives WM_DEVICECHANGE and hands every message to OnWinProc.
    /// </summary>
    internal sealed class HidWindow : NativeWindow
    {
        public event WinProcHandler OnWinProc;

        public HidWindow()
        {
            CreateHandle(new CreateParams());
        }

        public void Close()
        {
            DestroyHandle();
        }

        protected override void WndProc(ref Message m)
        {
            OnWinProc?.Invoke(ref m);
            base.WndProc(ref m);
        }
    }
}
