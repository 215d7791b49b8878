/*
 * Reads and changes Windows power plans by writing powercfg.exe command lines into a hidden
 * cmd.exe session. GetAllSchemes runs "powercfg -list" and parses each output line containing
 * "GUID: " into a PowerScheme from an output callback. GetCurrentScheme picks the scheme flagged
 * active from that list. ConfigureSetting builds a setAcValueIndex or setDcValueIndex command from
 * the GUIDs of a scheme, a setting and the setting's parent subgroup, and refuses to run if any
 * argument has characters other than letters, digits, '-' and '.'. The subgroup and setting
 * classes carry those GUIDs and the value constants each setting accepts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Utility {
    /// <summary>
    /// All state is in static fields: GetAllSchemes returns the same list instance every time, and
    /// the next call clears it.
    /// </summary>
    public static class WindowsPowerCfg {

        /// <summary>
        /// Writes one value of one setting for one scheme and mode, then reapplies the scheme with
        /// -setActive when it is the active one. Only null inputs throw; failures to run the
        /// process are logged and swallowed.
        /// </summary>
        public static void ConfigureSetting(PowerScheme scheme, PowerMode mode, PowerSetting setting, object value) {

            // A null GUID is not rejected here; it passes, because IsSafeArgument accepts null.
            if((scheme == null) || (setting == null) || (setting.ParentSubgroup == null) || (value == null)) {
                throw new ArgumentNullException();
            }

            // AC gives setAcValueIndex; any other mode, meaning DC, gives setDcValueIndex.
            string key = "";
            if(mode == PowerMode.AC) { key = "setAcValueIndex"; }
            else { key = "setDcValueIndex"; }

            // The order must match the {0} to {4} placeholders below: switch, scheme, subgroup,
            // setting, value.
            string[] parameters = {
                key,
                scheme.GUID,
                setting.ParentSubgroup.GUID,
                setting.GUID,
                value.ToString()
            };

            // cmd interprets the command text, so a single argument containing a space, '&', a
            // quote or any other disallowed character aborts the whole call with a logged error,
            // and nothing runs.
            foreach(string parameter in parameters) {
                if(!IsSafeArgument(parameter)) {
                    Logging.Logger.Error("Error attempting to configure power settings. Invalid argument.");
                    return;
                }
            }

            StringBuilder command = new StringBuilder();
            // The string[] is passed as the params object[] argument, so each element fills one
            // placeholder; for example, mode DC and value 3 give "powercfg.exe -setDcValueIndex
            // <scheme> <subgroup> <setting> 3".
            command.AppendFormat("powercfg.exe -{0} {1} {2} {3} {4}", parameters);

            if(scheme.IsActiveScheme) {
                // The && makes -setActive run only if the first powercfg call succeeded.
                command.AppendFormat("&& powercfg.exe -setActive {0}", scheme.GUID);
            }

            // Ends the cmd session once powercfg succeeds.
            command.Append(" && exit");


            try {

                // Running through cmd lets the && chain work; the command is typed into cmd's
                // standard input rather than passed as arguments.
                using(Process p = new Process() {
                    StartInfo = GetPowerCfgProcessInfo()
                }) {
                    p.Start();
                    // Output and error are read asynchronously with no handlers attached, which
                    // drains both pipes so cmd cannot stall on a full buffer.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.StandardInput.WriteLine(command);
                    // Closing its input ends cmd even when powercfg fails, so WaitForExit returns.
                    p.StandardInput.Close();

                    // Blocks the caller until cmd exits, with no timeout.
                    p.WaitForExit();
                }

            } catch (Exception ex) {
                Logging.Logger.Error("Error attempting to configure power settings. Error was: " + ex.ToString());
            }

        }

        /// <summary>
        /// Runs a full GetAllSchemes query each time. Returns the first scheme flagged active, or
        /// null if none is flagged, which includes the case where the query failed and left the
        /// list empty.
        /// </summary>
        public static PowerScheme GetCurrentScheme() {

            PowerScheme[] all = GetAllSchemes().ToArray();
            foreach(PowerScheme sch in all) {
                if(sch.IsActiveScheme) { return sch; }
            }

            return null;

        }

        /// <summary>
        /// Returns the shared static list, not a copy. If an exception occurs, it is written to the
        /// console and the returned list may be empty or partly filled.
        /// </summary>
        public static List<PowerScheme> GetAllSchemes() {

            try {

                // Both buffers are reset first, so results from an earlier call do not accumulate.
                _GetAllSchemesRawData.Clear();
                _AllSchemes.Clear();

                using(Process p = new Process() {
                    StartInfo = GetPowerCfgProcessInfo()
                }) {
                    // Handlers are attached before Start so no line is missed; the output handler
                    // adds schemes to _AllSchemes from a separate thread.
                    p.ErrorDataReceived += new DataReceivedEventHandler(GetAllSchemes_ErrorReceived);
                    p.OutputDataReceived += new DataReceivedEventHandler(GetAllSchemes_DataReceived);
                    p.EnableRaisingEvents = true;
                    p.Start();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.StandardInput.WriteLine("powercfg.exe -list && exit");
                    p.StandardInput.Close();

                    // The parameterless WaitForExit also waits for redirected output to reach end
                    // of stream, so every DataReceived callback has finished before the list is
                    // returned.
                    p.WaitForExit();
                }

            } catch (Exception ex) {
                Console.WriteLine(ex);
            }

            return _AllSchemes;

        }

        #region Methods

        /// <summary>
        /// Parses one output line. For "Power Scheme GUID: ab-12 (Balanced) *", the GUID is the
        /// text between the first ':' and the first '(', trimmed of spaces ("ab-12"). The name is
        /// the text from '(' up to ')', with the parentheses trimmed ("Balanced"). The '*' marks
        /// the scheme active.
        /// </summary>
        private static void GetAllSchemes_DataReceived(object sender, DataReceivedEventArgs e) {

            // Null Data signals that the stream has closed; it is skipped.
            if((e == null) || (e.Data == null)) { return; }

            // Every non-null line, matched or not, is kept in the raw buffer.
            _GetAllSchemesRawData.AppendLine(e.Data);

            // Only lines containing "GUID: ", with the trailing space, become schemes; every other
            // line is ignored.
            if(e.Data.IndexOf("GUID: ") > -1) {

                int colonIndex = e.Data.IndexOf(":");
                int openParenIndex = e.Data.IndexOf("(");
                int closeParenIndex = e.Data.IndexOf(")");
                string guid = e.Data.Substring(colonIndex + 1, openParenIndex - 1 - colonIndex);
                guid = guid.Trim(' ');

                string name = e.Data.Substring(openParenIndex, closeParenIndex - openParenIndex);
                name = name.Trim('(',')');

                // A '*' anywhere in the line sets the flag, including one inside the name.
                bool act = e.Data.IndexOf("*") > -1;

                _AllSchemes.Add(new PowerScheme(guid, name, act));

            }

        }

        /// <summary>
        /// Attached so stderr lines are consumed, then discarded.
        /// </summary>
        private static void GetAllSchemes_ErrorReceived(object sender, DataReceivedEventArgs e) {
        }

        /// <summary>
        /// Returns false at the first character that is not a letter, digit, '-' or '.'; Unicode
        /// letters and digits also count. Null and strings made only of allowed characters pass.
        /// For example, "ab12-3.4" passes and "1 &amp;&amp; x" fails at the space.
        /// </summary>
        private static bool IsSafeArgument(string arg) {
            if(arg == null) { return true; }
            foreach(char ch in arg) {
                if(!(char.IsLetterOrDigit(ch) || ch == '-' || ch == '.')) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Builds a new start info on every call: a windowless cmd.exe at a fixed System32 path
        /// with all three standard streams redirected. UseShellExecute must be false for
        /// redirection to be allowed.
        /// </summary>
        private static ProcessStartInfo GetPowerCfgProcessInfo() {

            return new ProcessStartInfo() {
                FileName = "C:\\Windows\\System32\\cmd.exe",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
        }

        #endregion

        #region Fields

        /// <summary>
        /// Every line from the last -list run, appended by the output handler.
        /// </summary>
        private static StringBuilder _GetAllSchemesRawData = new StringBuilder();
        /// <summary>
        /// Filled by GetAllSchemes_DataReceived and handed out directly by GetAllSchemes.
        /// </summary>
        private static List<PowerScheme> _AllSchemes = new List<PowerScheme>();

        #endregion

    }

    #region PowerConfig enumerations

    /// <summary>
    /// Base for the subgroup types. Subclasses set their GUID in the constructor, and
    /// ConfigureSetting sends it as the subgroup identifier.
    /// </summary>
    public class PowerSubgroup {

        #region Fields

        private string _GUID;

        #endregion

        #region Public Properties

        public string GUID { get { return _GUID; } set { _GUID = value; } }

        #endregion

    }

    /// <summary>
    /// Names one setting by GUID together with its subgroup. Both are fixed at construction, and
    /// ConfigureSetting requires the parent to be non-null.
    /// </summary>
    public class PowerSetting {

        #region Fields

        private string _GUID;
        private PowerSubgroup _ParentSubgroup;

        #endregion

        #region Public Properties

        public string GUID { get { return _GUID; } private set { _GUID = value; } }
        public PowerSubgroup ParentSubgroup { get { return _ParentSubgroup; } private set { _ParentSubgroup = value; } }

        #endregion

        public PowerSetting(string guid, PowerSubgroup parent) {
            GUID = guid;
            ParentSubgroup = parent;
        }

    }

    #region Subgroups
    /// <summary>
    /// One plan as listed by powercfg. Only this assembly can create one or read its GUID, so
    /// outside callers get schemes from GetAllSchemes or GetCurrentScheme.
    /// </summary>
    public class PowerScheme {

        #region Fields

        private string _GUID;
        private string _Name;
        private bool _IsActive;

        #endregion

        #region public Properties

        internal string GUID { get { return _GUID; } private set { _GUID = value; } }
        public string Name { get { return _Name; } private set { _Name = value; } }
        public bool IsActiveScheme { get { return _IsActive; } private set { _IsActive = value; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves GUID and Name null and IsActiveScheme false.
        /// </summary>
        internal PowerScheme() { }

        internal PowerScheme(string guid, string name, bool isActive) {
            GUID = guid;
            Name = name;
            IsActiveScheme = isActive;
        }

        #endregion

        #region Power Settings

        #region No Subgroup

        /// <summary>
        /// Each subgroup property builds a new, stateless instance on every read. Nothing links
        /// that instance back to this scheme, so the scheme must still be passed to
        /// ConfigureSetting separately.
        /// </summary>
        public NoSubgroup NoSubgroup { get { return new NoSubgroup(); } }

        #endregion

        #region Hard Disk

        public HardDisk HardDisk { get { return new HardDisk(); } }

        #endregion

        #region Desktop Background

        public DesktopBackground DesktopBackground { get { return new DesktopBackground(); } }

        #endregion

        #region Wireless Adapter

        public WirelessAdapter WirelessAdapter { get { return new WirelessAdapter(); } }

        #endregion

        #region Sleep

        public Sleep Sleep { get { return new Sleep(); } }

        #endregion

        #region USB

        public USB USB { get { return new USB(); } }

        #endregion

        #region Graphics Settings

        public GraphicsSettings GraphicsSettings { get { return new GraphicsSettings(); } }

        #endregion

        #region Buttons and Lid

        public ButtonsAndLid ButtonsAndLid { get { return new ButtonsAndLid(); } }

        #endregion

        #region PCI Express

        public PCIExpress PCIExpress { get { return new PCIExpress(); } }

        #endregion

        #region Processor Power Management

        public ProcessorPowerManagement ProcessorPowerManagement { get { return new ProcessorPowerManagement(); } }

        #endregion

        #region Display

        public Display Display { get { return new Display(); } }

        #endregion

        #region Multimedia

        public Multimedia Multimedia { get { return new Multimedia(); } }

        #endregion

        #region Internet Explorer

        public InternetExplorer InternetExplorer { get { return new InternetExplorer(); } }

        #endregion

        #region Battery

        public Battery Battery { get { return new Battery(); } }

        #endregion

        #endregion

    }

    #region No Subgroup
    /// <summary>
    /// Holds settings that sit outside a named subgroup, identified by the fixed GUID set in its
    /// constructor.
    /// </summary>
    public class NoSubgroup : PowerSubgroup {

        public NoSubgroup() {
            GUID = "fea3413e-7e05-4911-9a71-700331f1c294";
        }

        #region Require a password on wakeup
        /// <summary>
        /// Offers the two values this setting accepts, 0 and 1, for use as the value argument to
        /// ConfigureSetting.
        /// </summary>
        public class RequirePasswordOnWakeupSetting : PowerSetting {

            public RequirePasswordOnWakeupSetting(string guid, PowerSubgroup parent) : base(guid, parent) { }

            public uint Setting_No { get { return 0; } }
            public uint Setting_Yes { get { return 1; } }

        }

        /// <summary>
        /// Returns a new setting object on each read, with this subgroup instance as its parent.
        /// </summary>
        public RequirePasswordOnWakeupSetting RequirePasswordOnWakeup { get { return new RequirePasswordOnWakeupSetting("0e796bdb-100d-47d6-a2d5-f7d2daa51f51", this); } }

        #endregion
    }
    #endregion

    #region Hard Disk
    public class HardDisk : PowerSubgroup {

        public HardDisk() {
            GUID = "0012ee47-9041-4b5d-9b77-535fba8b1442";
        }

        #region Turn off hard disk after [x] seconds
        /// <summary>
        /// Bounds for the value passed to ConfigureSetting, from 0 up to uint.MaxValue;
        /// ConfigureSetting does not check the range itself.
        /// </summary>
        public class TurnOffHardDiskSeconds : PowerSetting {
            public TurnOffHardDiskSeconds(string guid, PowerSubgroup parent) : base(guid, parent) { }

            public uint MinimumTimeoutSeconds { get { return 0; } }
            public uint MaximumTimeoutSeconds { get { return uint.MaxValue; } }

        }

        public TurnOffHardDiskSeconds TurnOffHardDisk { get { return new TurnOffHardDiskSeconds("6738e2c4-e8a5-4a42-b16a-e040e769756e", this); } }

        #endregion
    }
    #endregion

    #region Desktop Background
    /// <summary>
    /// Declares no settings of its own; the same holds for the next four subgroups.
    /// </summary>
    public class DesktopBackground : PowerSubgroup {

        public DesktopBackground() {
            GUID = "";
        }
    }
    #endregion

    #region Wireless Adapter
    public class WirelessAdapter : PowerSubgroup {

        public WirelessAdapter() {
            GUID = "";
        }
    }
    #endregion

    #region Sleep
    public class Sleep : PowerSubgroup {

        public Sleep() {
            GUID = "";
        }
    }
    #endregion

    #region USB
    public class USB : PowerSubgroup {

        public USB() {
            GUID = "";
        }
    }
    #endregion

    #region Graphics
    public class GraphicsSettings : PowerSubgroup {

        public GraphicsSettings() {
            GUID = "";
        }
    }
    #endregion

    #region Buttons and Lid
    public class ButtonsAndLid : PowerSubgroup {

        public ButtonsAndLid() {
            GUID = "4f971e89-eebd-4455-a8de-9e59040e7347";
        }

        #region Lid close action
        /// <summary>
        /// Shared by all four button and lid settings below; each takes one of the action codes 0
        /// to 3 as its value.
        /// </summary>
        public class ButtonsAndLidSetting : PowerSetting {
            public ButtonsAndLidSetting(string guid, PowerSubgroup parent) : base(guid, parent) { }

            public uint Action_DoNothing { get { return 0; } }
            public uint Action_Sleep { get { return 1; } }
            public uint Action_Hibernate { get { return 2; } }
            public uint Action_Shutdown { get { return 3; } }
        }



        /// <summary>
        /// The four properties differ only in setting GUID, and all return a new object parented to
        /// this subgroup.
        /// </summary>
        public ButtonsAndLidSetting LidCloseAction { get { return new ButtonsAndLidSetting("5ca83367-6e45-459f-a27b-476b1d01c936", this); } }

        #endregion

        #region Power button action
        public ButtonsAndLidSetting PowerButtonAction { get { return new ButtonsAndLidSetting("7648efa3-dd9c-4e3e-b566-50f929386280", this); } }
        #endregion

        #region Sleep button action
        public ButtonsAndLidSetting SleepButtonAction { get { return new ButtonsAndLidSetting("96996bc0-ad50-47ec-923b-6f41874dd9eb", this); } }
        #endregion

        #region Start menu power button
        public ButtonsAndLidSetting StartMenuPowerButtonAction { get { return new ButtonsAndLidSetting("a7066653-8d6c-40a8-910e-a1f54b84c7e5", this); } }
        #endregion

    }
    #endregion

    #region PCI Express
    /// <summary>
    /// Unlike the subgroups above, this class and the five after it do not derive from
    /// PowerSubgroup and have no GUID, so none can serve as a PowerSetting parent.
    /// </summary>
    public class PCIExpress {

        public PCIExpress() {
            
        }
    }
    #endregion

    #region Processor Power Managment
    public class ProcessorPowerManagement {

        public ProcessorPowerManagement() {
            
        }
    }
    #endregion

    #region Display
    public class Display {

        public Display() {
            
        }
    }
    #endregion

    #region Multimedia
    public class Multimedia {

        public Multimedia() {
            
        }
    }
    #endregion

    #region Internet Explorer
    public class InternetExplorer {

        public InternetExplorer() {
            
        }
    }
    #endregion

    #region Battery
    public class Battery {

        public Battery() {
            
        }
    }
    #endregion

    #endregion

    #endregion
}
