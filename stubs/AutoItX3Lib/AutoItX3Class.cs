// Stand-in for AutoItX3, the Windows desktop-automation COM component that ServerWrapper drives
// when it types into a server window. No registry serves it, so this holds only the members
// ServerWrapper calls and automates nothing: WinActive answers from the title last given to WinActivate.
namespace AutoItX3Lib
{
    public class AutoItX3Class
    {
        string activeTitle;

        public int SW_SHOWMAXIMIZED { get { return 3; } }
        public int SW_SHOWNORMAL { get { return 1; } }

        public void WinActivate(string title, string text)
        {
            activeTitle = title;
        }

        public int WinActive(string title, string text)
        {
            return title == activeTitle ? 1 : 0;
        }

        public void WinSetState(string title, string text, int flags)
        {
        }

        public void MouseClick(string button, int x, int y)
        {
        }

        /// <summary>
        /// Types nothing here, unlike AutoItX3, which sends keystrokes.
        /// </summary>
        public void Send(string keys)
        {
        }
    }
}
