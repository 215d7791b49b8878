/*
 * Status results as unsigned bit flags, where OK is zero and each error has its own bit.
 */
namespace Utility {
    public static class StatusCodes {

        #region Public Properties

        public static uint OK { get { return 0; } }
        /// <summary>
        /// Bits 0 through 4 give 1, 2, 4, 8 and 16, so errors can be OR-ed together and tested
        /// separately.
        /// </summary>
        public static uint Error_General { get { return 1 << 0; } }
        public static uint Error_IncompatibleClient { get { return 1 << 1; } }
        public static uint Error_ClientInitialization { get { return 1 << 2; } }
        public static uint Error_InvalidServer { get { return 1 << 3; } }
        public static uint Error_NotInitialized { get { return 1 << 4; } }

        #endregion

    }
}
