/*
 * Holds the configured response to one button: whether it is enabled, an app-specific action, a
 * key to send, or a program to start. CopyFrom overwrites every field from another instance.
 */
namespace Utility {
    public class ButtonSettings {

        public void CopyFrom(ButtonSettings src) {

            // A null source is replaced by a fresh instance, which resets every field to its
            // initializer default; for example, Enabled becomes true and StartProgramPath becomes
            // empty.
            if (src == null) { src = new ButtonSettings(); }

            Enabled = src.Enabled;
            AppSpecificAction = src.AppSpecificAction;
            SendInput = src.SendInput;
            SendInputValue = src.SendInputValue;
            StartProgram = src.StartProgram;
            StartProgramPath = src.StartProgramPath;

        }

        public bool Enabled = true;
        public bool AppSpecificAction = false;
        public bool SendInput = false;
        public VirtualKey SendInputValue;
        public bool StartProgram = false;
        public string StartProgramPath = "";
        
    }
}
