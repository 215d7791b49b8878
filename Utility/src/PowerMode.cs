/*
 * Chooses which value index ConfigureSetting writes: AC or DC.
 */
namespace Utility {
    public enum PowerMode {
        AC = 0,
        DC = 1
    }
}
