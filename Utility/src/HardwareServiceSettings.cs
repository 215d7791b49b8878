/*
 * Keeps the hardware service's switch, button and swipe options in memory and persists them in a
 * custom section of the executable's .NET configuration file. LoadFromConfig fills the public
 * fields from that section, and when the section is missing it first writes the current fields
 * through SaveToConfig and reads them back. Private nested section and element types map each
 * setting to an XML element or attribute named by the string constants.
 */
using System.Configuration;

namespace Utility
{
	public class HardwareServiceSettings
	{
		/// <summary>
		/// Nested settings objects are created once here, and CopyFrom and LoadFromConfig write
		/// into them rather than replacing them, so a caller holding Switch1 or HomeButton sees
		/// later updates.
		/// </summary>
		public SwitchSettings Switch1 = new SwitchSettings();
		public SwitchSettings Switch2 = new SwitchSettings();
		/// <summary>
		/// In-memory default is true, but it is stored on the home button element whose attribute
		/// default is false, so a file without that attribute loads false.
		/// </summary>
		public bool WindowsHomeKeyEnabled = true;
		public ButtonSettings HomeButton = new ButtonSettings();
		public bool PowerButtonSleep = true;
		public ButtonSettings PowerButton = new ButtonSettings();
		public bool SidewaysSwipeEnabled = false;

		/// <summary>
		/// Name under which the section is registered, saved and looked up; the constants below
		/// name its child elements and their attributes.
		/// </summary>
		private const string CUSTOMSECTIONNAME = "HardwareServiceSettings";
		private const string SWITCH1PROPERTYNAME = "switch1Settings";
		private const string SWITCH2PROPERTYNAME = "switch2Settings";
		private const string POWERBUTTONPROPERTYNAME = "powerButtonSettings";
		private const string HOMEBUTTONPROPERTYNAME = "homeButtonSettings";
		private const string SIDEWAYSSWIPEPROPERTYNAME = "enableSideswipe";
		
		private const string PROPERTYNAME_ENABLED = "enabled";
		private const string PROPERTYNAME_INPUT = "sendInput";
		private const string PROPERTYNAME_INPUTVALUE = "inputToSend";
		private const string SWITCHPROPERTYNAME_SCAN = "switchScanning";
		private const string SWITCHPROPERTYNAME_POWER = "powerOn";
		private const string BUTTONPROPERTYNAME_APPACTION = "useAppAction";
		private const string BUTTONPROPERTYNAME_STARTPROGRAM = "startProgram";
		private const string BUTTONPROPERTYNAME_STARTPROGRAMPATH = "startProgramPath";
		private const string POWERBUTTONPROPERTYNAME_SLEEP = "putDeviceToSleep";
		private const string HOMEBUTTONPROPERTYNAME_WINDOWSKEY = "sendWindowsKey";

		/// <summary>
		/// A null src is replaced by a new instance, so the nested objects copy from freshly
		/// constructed ones and the flags take their initializer values.
		/// </summary>
		public void CopyFrom(HardwareServiceSettings src)
		{
			if(src == null)
			{
				src = new HardwareServiceSettings();
			}
			Switch1.CopyFrom(src.Switch1);
			Switch2.CopyFrom(src.Switch2);
			WindowsHomeKeyEnabled = src.WindowsHomeKeyEnabled;
			HomeButton.CopyFrom(src.HomeButton);
			PowerButtonSleep = src.PowerButtonSleep;
			PowerButton.CopyFrom(src.PowerButton);
			SidewaysSwipeEnabled = src.SidewaysSwipeEnabled;
		}

		public void LoadFromConfig()
		{
			// ConfigurationUserLevel.None opens the executable's own file, not a per-user one, so
			// every user reads the same settings.
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			HardwareServiceSettingsSection mySection;

			if (config.Sections[CUSTOMSECTIONNAME] == null)
			{
				// First run: the current field values, e.g. a fresh instance's enabled switches
				// and sideswipe off, are written as the stored section.
				SaveToConfig();
				// The Configuration object opened above was read before the save, so the file is
				// reopened to see the newly added section.
				config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

				mySection = (HardwareServiceSettingsSection)config.Sections[CUSTOMSECTIONNAME];
				// If the section still cannot be read, the error is logged and the fields keep
				// their current values.
				if (mySection == null)
				{
					Logging.Logger.Error("Could not load configuration or save default configuration.");
					return;
				}
			}
			else
			{
				mySection = (HardwareServiceSettingsSection)config.Sections[CUSTOMSECTIONNAME];
			}

			// Attributes absent from the file take the element defaults, so a missing powerOn
			// loads Power as false although SwitchSettings starts it as true.
			Switch1.Enabled = mySection.Switch1.Enabled;
			Switch1.Scan = mySection.Switch1.Scan;
			Switch1.Power = mySection.Switch1.Power;
			Switch1.SendInput = mySection.Switch1.Input;
			// The stored ushort is cast to VirtualKey with no range check; the default 0 loads as
			// the VirtualKey whose value is 0.
			Switch1.SendInputValue = (VirtualKey)mySection.Switch1.InputToSend;
			
			Switch2.Enabled = mySection.Switch2.Enabled;
			Switch2.Scan = mySection.Switch2.Scan;
			Switch2.Power = mySection.Switch2.Power;
			Switch2.SendInput = mySection.Switch2.Input;
			Switch2.SendInputValue = (VirtualKey)mySection.Switch2.InputToSend;

			PowerButtonSleep = mySection.PowerButton.Sleep;

			HomeButton.Enabled = mySection.HomeButton.Enabled;
			HomeButton.AppSpecificAction = mySection.HomeButton.AppAction;
			HomeButton.StartProgram = mySection.HomeButton.StartProgram;
			HomeButton.StartProgramPath = mySection.HomeButton.ProgramPath;
			HomeButton.SendInput = mySection.HomeButton.Input;
			HomeButton.SendInputValue = (VirtualKey)mySection.HomeButton.InputToSend;
			WindowsHomeKeyEnabled = mySection.HomeButton.WindowsKey;

			SidewaysSwipeEnabled = mySection.SideSwipeEnabled;
		}

		/// <summary>
		/// Creates and registers the section on first use, copies every field into it, then saves
		/// the whole executable configuration file.
		/// </summary>
		public void SaveToConfig()
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			HardwareServiceSettingsSection mySection;

			if (config.Sections[CUSTOMSECTIONNAME] == null)
			{
				mySection = new HardwareServiceSettingsSection();
				config.Sections.Add(CUSTOMSECTIONNAME, mySection);
			}
			else
			{
				mySection = (HardwareServiceSettingsSection)config.Sections[CUSTOMSECTIONNAME];
			}

			// Switch and home button elements copy through their Load methods; the power button
			// element receives only the sleep flag.
			mySection.Switch1.Load(Switch1);
			mySection.Switch2.Load(Switch2);
			mySection.PowerButton.Sleep = PowerButtonSleep;
			mySection.HomeButton.Load(HomeButton);
			mySection.HomeButton.WindowsKey = WindowsHomeKeyEnabled;
			mySection.SideSwipeEnabled = SidewaysSwipeEnabled;

			// Forcing the declaration and the save writes the section even when nothing changed,
			// and Full mode writes every property, including ones equal to their defaults.
			mySection.SectionInformation.ForceDeclaration(true);
			mySection.SectionInformation.ForceSave = true;
			config.Save(ConfigurationSaveMode.Full);
		}
		
		/// <summary>
		/// Child element properties are created by the configuration system when absent from the
		/// file, so reading one yields an element holding defaults.
		/// </summary>
		private class HardwareServiceSettingsSection : ConfigurationSection
		{
			[ConfigurationProperty(SWITCH1PROPERTYNAME)]
			public HardwareServiceSettingsSwitchElement Switch1
			{
				get { return (HardwareServiceSettingsSwitchElement)this[SWITCH1PROPERTYNAME]; }
				set { this[SWITCH1PROPERTYNAME] = value; }
			}

			[ConfigurationProperty(SWITCH2PROPERTYNAME)]
			public HardwareServiceSettingsSwitchElement Switch2
			{
				get { return (HardwareServiceSettingsSwitchElement)this[SWITCH2PROPERTYNAME]; }
				set { this[SWITCH2PROPERTYNAME] = value; }
			}

			[ConfigurationProperty(POWERBUTTONPROPERTYNAME)]
			public HardwareSettingsPowerButtonElement PowerButton
			{
				get { return (HardwareSettingsPowerButtonElement)this[POWERBUTTONPROPERTYNAME]; }
				set { this[POWERBUTTONPROPERTYNAME] = value; }
			}

			[ConfigurationProperty(HOMEBUTTONPROPERTYNAME)]
			public HardwareServiceSettingsHomeButtonElement HomeButton
			{
				get { return (HardwareServiceSettingsHomeButtonElement)this[HOMEBUTTONPROPERTYNAME]; }
				set { this[HOMEBUTTONPROPERTYNAME] = value; }
			}

			/// <summary>
			/// DefaultValue strings such as "false" or "0" are converted by the configuration
			/// system to the property's type.
			/// </summary>
			[ConfigurationProperty(SIDEWAYSSWIPEPROPERTYNAME, DefaultValue = "false", IsRequired = false)]
			public bool SideSwipeEnabled
			{
				get { return (bool)this[SIDEWAYSSWIPEPROPERTYNAME]; }
				set { this[SIDEWAYSSWIPEPROPERTYNAME] = value; }
			}
		}

		private class HardwareServiceSettingsSwitchElement : ConfigurationElement
		{
			[ConfigurationProperty(PROPERTYNAME_ENABLED, DefaultValue = "true", IsRequired = false)]
			public bool Enabled
			{
				get { return (bool)this[PROPERTYNAME_ENABLED]; }
				set { this[PROPERTYNAME_ENABLED] = value; }
			}

			[ConfigurationProperty(SWITCHPROPERTYNAME_SCAN, DefaultValue = "true", IsRequired = false)]
			public bool Scan
			{
				get { return (bool)this[SWITCHPROPERTYNAME_SCAN]; }
				set { this[SWITCHPROPERTYNAME_SCAN] = value; }
			}

			[ConfigurationProperty(SWITCHPROPERTYNAME_POWER, DefaultValue = "false", IsRequired = false)]
			public bool Power
			{
				get { return (bool)this[SWITCHPROPERTYNAME_POWER]; }
				set { this[SWITCHPROPERTYNAME_POWER] = value; }
			}

			[ConfigurationProperty(PROPERTYNAME_INPUT, DefaultValue = "false", IsRequired = false)]
			public bool Input
			{
				get { return (bool)this[PROPERTYNAME_INPUT]; }
				set { this[PROPERTYNAME_INPUT] = value; }
			}

			[ConfigurationProperty(PROPERTYNAME_INPUTVALUE, DefaultValue = "0", IsRequired = false)]
			public ushort InputToSend
			{
				get { return (ushort)this[PROPERTYNAME_INPUTVALUE]; }
				set { this[PROPERTYNAME_INPUTVALUE] = value; }
			}

			/// <summary>
			/// SendInputValue is narrowed to ushort for storage, the reverse of the VirtualKey cast
			/// in LoadFromConfig.
			/// </summary>
			public void Load(SwitchSettings src)
			{
				Enabled = src.Enabled;
				Scan = src.Scan;
				Power = src.Power;
				Input = src.SendInput;
				InputToSend = (ushort)src.SendInputValue;
			}
		}

		/// <summary>
		/// Base for the power and home button elements, which inherit these attributes and each add
		/// one flag.
		/// </summary>
		private class HardwareServiceSettingsButtonElement : ConfigurationElement
		{
			[ConfigurationProperty(PROPERTYNAME_ENABLED, DefaultValue = "true", IsRequired = false)]
			public bool Enabled
			{
				get { return (bool)this[PROPERTYNAME_ENABLED]; }
				set { this[PROPERTYNAME_ENABLED] = value; }
			}

			[ConfigurationProperty(PROPERTYNAME_INPUT, DefaultValue = "false", IsRequired = false)]
			public bool Input
			{
				get { return (bool)this[PROPERTYNAME_INPUT]; }
				set { this[PROPERTYNAME_INPUT] = value; }
			}

			[ConfigurationProperty(PROPERTYNAME_INPUTVALUE, DefaultValue = "0", IsRequired = false)]
			public ushort InputToSend
			{
				get { return (ushort)this[PROPERTYNAME_INPUTVALUE]; }
				set { this[PROPERTYNAME_INPUTVALUE] = value; }
			}

			[ConfigurationProperty(BUTTONPROPERTYNAME_APPACTION, DefaultValue = "false", IsRequired = false)]
			public bool AppAction
			{
				get { return (bool)this[BUTTONPROPERTYNAME_APPACTION]; }
				set { this[BUTTONPROPERTYNAME_APPACTION] = value; }
			}

			[ConfigurationProperty(BUTTONPROPERTYNAME_STARTPROGRAM, DefaultValue = "false", IsRequired = false)]
			public bool StartProgram
			{
				get { return (bool)this[BUTTONPROPERTYNAME_STARTPROGRAM]; }
				set { this[BUTTONPROPERTYNAME_STARTPROGRAM] = value; }
			}

			/// <summary>
			/// A button with no stored path loads an empty StartProgramPath rather than null.
			/// </summary>
			[ConfigurationProperty(BUTTONPROPERTYNAME_STARTPROGRAMPATH, DefaultValue = "", IsRequired = false)]
			public string ProgramPath
			{
				get { return (string)this[BUTTONPROPERTYNAME_STARTPROGRAMPATH]; }
				set { this[BUTTONPROPERTYNAME_STARTPROGRAMPATH] = value; }
			}

			public void Load(ButtonSettings src)
			{
				Enabled = src.Enabled;
				Input = src.SendInput;
				InputToSend = (ushort)src.SendInputValue;
				AppAction = src.AppSpecificAction;
				StartProgram = src.StartProgram;
				ProgramPath = src.StartProgramPath;
			}
		}

		private class HardwareSettingsPowerButtonElement : HardwareServiceSettingsButtonElement
		{
			[ConfigurationProperty(POWERBUTTONPROPERTYNAME_SLEEP, DefaultValue = "false", IsRequired = false)]
			public bool Sleep
			{
				get { return (bool)this[POWERBUTTONPROPERTYNAME_SLEEP]; }
				set { this[POWERBUTTONPROPERTYNAME_SLEEP] = value; }
			}
		}

		private class HardwareServiceSettingsHomeButtonElement : HardwareServiceSettingsButtonElement
		{
			[ConfigurationProperty(HOMEBUTTONPROPERTYNAME_WINDOWSKEY, DefaultValue = "false", IsRequired = false)]
			public bool WindowsKey
			{
				get { return (bool)this[HOMEBUTTONPROPERTYNAME_WINDOWSKEY]; }
				set { this[HOMEBUTTONPROPERTYNAME_WINDOWSKEY] = value; }
			}
		}
	}
}
