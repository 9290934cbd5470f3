/*
 * Holds a static catalog that maps an integer board ID to a ModuleInfo record for that board:
 * family, display name, image, USB identifiers, channel count, port string, and how software and
 * hardware communicate with it. The table is built once by a collection initializer when the class
 * is first used. SerialModel and USBModel read it by indexing SupportedDevices[BoardID]. They pass
 * commType into their communication wrapper, and let hwComType decide which revision strings
 * become "N/A" or are copied from the firmware revision. The two enums exist to type ModuleInfo
 * fields.
 */
using System.Collections.Generic;

namespace IOManager
{
    /// <summary>
    /// Nothing here depends on an instance: the constructor is empty and every lookup goes through
    /// the static SupportedDevices field.
    /// </summary>
    public class ModuleDictionary
    {
        /// <summary>
        /// A mutable value type, so a record read from SupportedDevices is a copy, and writing
        /// SupportedDevices[k].field directly does not compile. Fields left out of an initializer
        /// keep their defaults: null for strings, 0 for nbOfChannels, and the zero-valued members
        /// USB and FPGA for the enums.
        /// </summary>
        public struct ModuleInfo
        {
            /// <summary>
            /// Free-text group name shared by several entries; for example keys 4035, 4075, 4175,
            /// 1075 and 1175 all carry "TDR". Compare it as exact text.
            /// </summary>
            public string Family                     ;
            /// <summary>
            /// Display name; it is not tied one-to-one to an image, since keys 4075 and 1075 have
            /// different names but the same ImagePath.
            /// </summary>
            public string Name                       ;
            public string Link                       ;
            /// <summary>
            /// WPF pack URI of an image resource under Images in the application assembly. A file
            /// name with no matching resource fails to load when the image is bound.
            /// </summary>
            public string ImagePath                  ;
            /// <summary>
            /// Vendor ID as a hexadecimal string without prefix, such as "04d8". Entries with no
            /// USB identity hold "-", which is not valid hex, so parsing it base 16 throws.
            /// </summary>
            public string VID                        ;
            /// <summary>
            /// Product ID in the same hex string form. It is not unique: many keys share "0033",
            /// "0016" or "0200", so a VID/PID pair alone does not pick a single entry.
            /// </summary>
            public string PID                        ;
            /// <summary>
            /// Port number kept as a string. It is "7" or "6653" for the listed boards and "" for
            /// the Custom keys 0 and 9999, so any numeric conversion must handle the empty case.
            /// </summary>
            public string PortNB                     ;
            /// <summary>
            /// Channel count. The table uses 1, 4, 16 and 64, with 4 the most common value,
            /// including for both Custom keys.
            /// </summary>
            public int    nbOfChannels               ;
            /// <summary>
            /// Protocol variant that SerialModel and USBModel hand to the CommunicationWrapper
            /// constructor. The table uses CNXNAPI_RTOS_FPGA, CNXNAPI_RTOS_MICRO and
            /// CNXNAPI_LEG_MICRO. It is set independently of hwComType; the Custom keys pair
            /// RTOS_MICRO with BOTH.
            /// </summary>
            public         CNXNAPI_COMMUNICATIONTYPE commType;
            /// <summary>
            /// Connection kinds offered for the board. It is ETHERNET for the instrument entries up
            /// to the DSO group, USB for the Interconnect keys (9992, 9993 and 9994, and 9996 to
            /// 9998), and ALL for the Custom keys and for 4034, 4555, 1000, 7202, 4864 and 4444.
            /// </summary>
            public connType connType;
            /// <summary>
            /// Connection kinds the hardware itself has, which can differ from connType. Key 4035
            /// has connType ETHERNET but hwConnType USB_ETHERNET, and key 4444 has connType ALL but
            /// hwConnType ETHERNET.
            /// </summary>
            public connType hwConnType;
            /// <summary>
            /// Which processing parts the board has; the device models branch on it. When not
            /// connected, MICRO sets FPGARev to "N/A", FPGA sets FWRev to "N/A", and BOTH changes
            /// neither. After a successful board-info read, only BOTH keeps separate FPGA and
            /// firmware revisions; MICRO and FPGA copy the firmware revision into both.
            /// </summary>
            public hwComType hwComType;
        }
        /// <summary>
        /// Implicit values run from USB = 0 to ALL = 5. Inserting a member shifts every later
        /// value, which changes the meaning of any value already stored as an integer.
        /// </summary>
        public enum connType
        {
            /// <summary>
            /// Being zero, this is also what an unset connType or hwConnType field holds.
            /// </summary>
            USB = 0,
            ETHERNET,
            /// <summary>
            /// Used as hwConnType for boards reachable both ways; it is a separate value from ALL,
            /// and the table uses both.
            /// </summary>
            USB_ETHERNET,
            SERIAL,
            VISA,
            /// <summary>
            /// Used for both connection fields by the Custom keys 0 and 9999, and only as connType
            /// by keys 4034, 4555, 1000, 7202, 4864 and 4444.
            /// </summary>
            ALL
        }
        /// <summary>
        /// FPGA = 0 is the default, so a ModuleInfo built without hwComType counts as FPGA-only and
        /// gets FWRev shown as "N/A" when not connected.
        /// </summary>
        public enum hwComType
        {
            FPGA = 0,
            MICRO,
            /// <summary>
            /// The only value for which a board-info read keeps FPGARev and FWRev apart.
            /// </summary>
            BOTH
        }

        public ModuleDictionary()
        {
        }

        /// <summary>
        /// Keys are board IDs; USBModel adopts an ID reported by the board only when it is a key
        /// here. The initializer calls Add for each entry, so a duplicate key throws during static
        /// initialization and the first use of ModuleDictionary fails with a
        /// TypeInitializationException. An absent key makes the indexer throw KeyNotFoundException.
        /// Key 0 is a Custom entry, so a BoardID left at 0 still resolves. Example: key 4644 gives
        /// commType CNXNAPI_RTOS_MICRO and hwComType MICRO, so a disconnected model for it shows
        /// FPGARev "N/A". The field is public and not read-only.
        /// </summary>
        public static Dictionary<int ,ModuleInfo> SupportedDevices = new Dictionary<int, ModuleInfo>()
        {
        { 4035, new ModuleInfo() { Family = "TDR",                Name = "ML4035",              ImagePath = "pack://application:,,,/Images/ML4035.png"                   , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4075, new ModuleInfo() { Family = "TDR",                Name = "ML8004-35-PLS",       ImagePath = "pack://application:,,,/Images/ML8004-35-PLS - Front View.png" , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4175, new ModuleInfo() { Family = "TDR",                Name = "ML8004-70-PLS",       ImagePath = "pack://application:,,,/Images/ML8004-70-PLS - Front View.png" , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 1075, new ModuleInfo() { Family = "TDR",                Name = "MW8004-35-PLS",       ImagePath = "pack://application:,,,/Images/ML8004-35-PLS - Front View.png" , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 1175, new ModuleInfo() { Family = "TDR",                Name = "MW8004-70-PLS",       ImagePath = "pack://application:,,,/Images/ML8004-70-PLS - Front View.png" , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4644, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4039B",             ImagePath = "pack://application:,,,/Images/ML4039B.png"                  , VID = "04d8", PID = "0016", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4145, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4039D",             ImagePath = "pack://application:,,,/Images/ML4039D.png"                  , VID = "04d8", PID = "0016", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4244, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4039E",             ImagePath = "pack://application:,,,/Images/ML4039E.png"                  , VID = "04d8", PID = "0016", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4124, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4039E-ATE",         ImagePath = "pack://application:,,,/Images/ML4039E-ATE.png"              , VID = "04d8", PID = "0016", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4279, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4079EN",            ImagePath = "pack://application:,,,/Images/ML4079EN.png"                 , VID = "04d8", PID = "0016", nbOfChannels = 16, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4179, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4079E",             ImagePath = "pack://application:,,,/Images/ML4079E.png"                  , VID = "04d8", PID = "0016", nbOfChannels = 16, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4079, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4079D",             ImagePath = "pack://application:,,,/Images/ML4079D.png"                  , VID = "04d8", PID = "0016", nbOfChannels = 16, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4739, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML4079ELN",           ImagePath = "pack://application:,,,/Images/ML4079ELN_2.png"              , VID = "04d8", PID = "0016", nbOfChannels = 16, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4839, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML7064E-L-UMT",       ImagePath = "pack://application:,,,/Images/ML7064E-L-UMT.png"            , VID = "04d8", PID = "0016", nbOfChannels = 16, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4749, new ModuleInfo() { Family = "ThunderBERT",        Name = "ML7004F-L",           ImagePath = "pack://application:,,,/Images/ML7004F-L.png"                , VID = "04d8", PID = "0016", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4100, new ModuleInfo() { Family = "AWG",                Name = "ML4100L",             ImagePath = "pack://application:,,,/Images/ML4100L-AWG.png"              , VID = "-"   , PID = "-"   , nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.FPGA,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.ETHERNET } },
        { 4180, new ModuleInfo() { Family = "AWG",                Name = "ML9004E",             ImagePath = "pack://application:,,,/Images/ML4100L-AWG-V2.png"           , VID = "-"   , PID = "-"   , nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.FPGA,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.ETHERNET } },
        { 4081, new ModuleInfo() { Family = "Noise_Board",        Name = "ML4081",              ImagePath = "pack://application:,,,/Images/ML4081.png"                   , VID = "04d8", PID = "0021", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4890, new ModuleInfo() { Family = "DSO",                Name = "ML4015E",             ImagePath = "pack://application:,,,/Images/ML4015E.png"                  , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4889, new ModuleInfo() { Family = "DSO",                Name = "ML406B",              ImagePath = "pack://application:,,,/Images/ML406B.png"                   , VID = "04d8", PID = "0033", nbOfChannels = 1, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4125, new ModuleInfo() { Family = "DSO",                Name = "ML6004-35-E",         ImagePath = "pack://application:,,,/Images/ML6004-35-E Front View.png"   , VID = "04d8", PID = "0033", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4225, new ModuleInfo() { Family = "DSO",                Name = "ML6004-70-E",         ImagePath = "pack://application:,,,/Images/ML6004-70-E Front View.png"   , VID = "04d8", PID = "0033", nbOfChannels = 1, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4025, new ModuleInfo() { Family = "DSO",                Name = "TM4025-RevA",         ImagePath = "pack://application:,,,/Images/ML6004-70-E Front View.png"   , VID = "04d8", PID = "0033", nbOfChannels = 1, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ETHERNET, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },    
        { 9994, new ModuleInfo() { Family = "Interconnect",       Name = "SFP_DD",              ImagePath = "pack://application:,,,/Images/ML4022-SFP-DD.png"            , VID = "04d8", PID = "4022", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },
        { 9993, new ModuleInfo() { Family = "Interconnect",       Name = "QSFP",                ImagePath = "pack://application:,,,/Images/ML4041-QSFP.png"              , VID = "04d8", PID = "00B1", nbOfChannels = 4, PortNB = "7"   ,   commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },     
        { 9998, new ModuleInfo() { Family = "Interconnect",       Name = "QDD",                 ImagePath = "pack://application:,,,/Images/ML4062-QDD.png"               , VID = "04d8", PID = "4062", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },
        { 9997, new ModuleInfo() { Family = "Interconnect",       Name = "OSFP",                ImagePath = "pack://application:,,,/Images/ML4064-OSFP.png"              , VID = "04d8", PID = "4064", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },
        { 9996, new ModuleInfo() { Family = "Interconnect",       Name = "ML4064_TR",           ImagePath = "pack://application:,,,/Images/ML4064-OSFP.png"              , VID = "04d8", PID = "4164", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },
        { 9992, new ModuleInfo() { Family = "Interconnect",       Name = "ML4062_TR",           ImagePath = "pack://application:,,,/Images/ML4062-QDD.png"               , VID = "04d8", PID = "4162", nbOfChannels = 4, PortNB = "7"   , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA,  hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.USB,      hwConnType = IOManager.ModuleDictionary.connType.USB } },
        { 0,    new ModuleInfo() { Family = "Custom",             Name = "Custom",              ImagePath = "pack://application:,,,/Images/no-image-custom.png"                       , VID = "-"   , PID = "-"   , nbOfChannels = 4, PortNB = ""    , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.ALL } },
        { 9999, new ModuleInfo() { Family = "Custom",             Name = "ML-Custom",           ImagePath = "pack://application:,,,/Images/no-image.png"                   , VID = "-"   , PID = "-"   , nbOfChannels = 4, PortNB = ""    , commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO, hwComType = hwComType.BOTH,      connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.ALL } },
        { 4034, new ModuleInfo() { Family = "OpticalBox",         Name = "MLO4034",             ImagePath = "pack://application:,,,/Images/opticalBox.png"               , VID = "04d8", PID = "4034", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4555, new ModuleInfo() { Family = "OpticalCDR",         Name = "ML1016E",             ImagePath = "pack://application:,,,/Images/ML1016E.png"                   , VID = "04d8", PID = "4555", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 1000, new ModuleInfo() { Family = "MWTP",               Name = "MW2000",              ImagePath = "pack://application:,,,/Images/MW1000.png"                   , VID = "04d8", PID = "0200", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 7202, new ModuleInfo() { Family = "Special_Instruments",Name = "ML8008FX-SIA",        ImagePath = "pack://application:,,,/Images/ML_8008FX-SIA.png"            , VID = "04d8", PID = "0200", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4864, new ModuleInfo() { Family = "ProductionBERT",     Name = "ML7064E-LX",          ImagePath = "pack://application:,,,/Images/elx.png"                      , VID = "04d8", PID = "0200", nbOfChannels = 4, PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.USB_ETHERNET } },
        { 4444, new ModuleInfo() { Family = "Custom_Solutions",   Name = "Cartridge",           ImagePath = "pack://application:,,,/Images/CustumSolution.png"           , VID = "04d8", PID = "0200", nbOfChannels = 64,PortNB = "6653", commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO,  hwComType = hwComType.MICRO,     connType = IOManager.ModuleDictionary.connType.ALL, hwConnType = IOManager.ModuleDictionary.connType.ETHERNET } }
        };

    }
}
