/*
 * Immutable value pairing a switch number with whether it was pressed; both are set only by the
 * constructor.
 */
namespace Utility {
    public struct SwitchEvent {

        public SwitchEvent(uint switchNumber, bool isPressed) {
            IsPressed = isPressed;
            SwitchNumber = switchNumber;
        }

        #region Public Properties

        public bool IsPressed {
            get;
            private set;
        }

        public uint SwitchNumber {
            get;
            private set;
        }

        #endregion
    }

}
